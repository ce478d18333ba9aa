/*
 * Builds and measures the grid of cells. It holds one Column per shift, filled from that shift's
 * assignment list, plus an optional wide column that has only a new-shift header. AddColumn picks
 * a cell type for each control node, optionally limited to one control Hid, and sets ShiftState
 * before adding cells so that each column's OrderedCells is filled. The size members then read the
 * columns: row height comes from the tallest cell across the columns, header height from the
 * tallest header, and body width from each column's width plus one.
 */
using System.Collections.Generic;
using System.Drawing;
using Zalvazo.DeviceSeeds;
using BraveRia;
using BraveRia.Schema.SD;

namespace Zalvazo.ViewData
{
    public class Grid
    {
        private List<Column> m_columns = null;
        private Column m_newShiftColumn = null;
        public const int InitialColumnWidth = 160;
        public const int InitialAddShiftColumnWidth = 400;

        public List<Column> Columns
        {
            get { return m_columns; }
        }

        public Column NewShiftColumn
        {
            get { return m_newShiftColumn; }
            set { m_newShiftColumn = value; }
        }
        
        private bool showHeaders = true;

        public Grid()
        {
            m_columns = new List<Column>();
        }
        /// <summary>
        /// Row unit height comes straight from CellBase, so every unit-count calculation here
        /// scales by that one value.
        /// </summary>
        static public int CellHeight
        {
            get { return CellBase.CellHeight; }
        }

        /// <summary>
        /// Returns the largest NCellUnitsHigh2 among the axis and hat cells at this ordered index
        /// across all columns, and never less than 1. For example, if one column has an axis 3
        /// units high and another has a hat 2 units high at the same index, the result is 3.
        /// Columns with no more than index ordered cells are skipped.
        /// </summary>
        public int AxisNCellUnitsHigh(int index)
        {
            int nHigh = 1;
            int nCurrentHigh = 0;
            if (m_columns != null)
            {
                foreach (Column column in m_columns)
                {
                    if (column.OrderedCells.Count > index)
                    {
                        CellAxis axis = column.OrderedCells[index] as CellAxis;
                        if (axis != null)
                        {
                            nCurrentHigh = axis.NCellUnitsHigh2;
                        }
                        else
                        {
                            Hat hat = column.OrderedCells[index] as Hat;
                            if (hat != null)
                            {
                                nCurrentHigh = hat.NCellUnitsHigh2;
                            }
                        }

                        if (nCurrentHigh > nHigh)
                        {
                            nHigh = nCurrentHigh;
                        }
                    }
                }
            }

            return nHigh;
        }

        public bool ShowHeaders
        {
            get { return showHeaders; }
            set { showHeaders = value; }
        }


        public int MaxHeaderCellHeight
        {
            get
            {
                // A result of -1 means the headers are hidden; it is not a height.
                if (!ShowHeaders) return -1;

                int maxHeaderHeight = 0;
                int headerHeight = 0;
                bool fHaveCommandEditButton = false;
                bool fHaveGear = false;

                if (m_columns != null)
                {
                    foreach (Column column in m_columns)
                    {
                        headerHeight = column.Header.NCellUnitsHigh;
                        HeaderCellBase hcb = column.Header as HeaderCellBase;
                        if (hcb != null)
                        {
                            // A HeaderCellBase that neither allows delete nor shows the shift name
                            // counts as having the command edit button. Any header that is not a
                            // HeaderCellBase counts as having the gear.
                            if (!hcb.AllowDelete && !hcb.ShowShiftName)
                            {
                                fHaveCommandEditButton = true;
                            }
                        }
                        else
                        {
                            fHaveGear = true;
                        }
                        if (headerHeight > maxHeaderHeight)
                        {
                            maxHeaderHeight = headerHeight;
                        }
                    }
                }
                if (m_newShiftColumn != null)
                {
                    if (m_newShiftColumn.Header != null)
                    {
                        headerHeight = m_newShiftColumn.Header.NCellUnitsHigh;
                        if (headerHeight > maxHeaderHeight)
                        {
                            maxHeaderHeight = headerHeight;
                        }
                    }
                }


                // EditHeight is taken off only when some header has the edit button and no header
                // has the gear. For example, with a tallest header of 3 units the result is 3 *
                // CellHeight - EditHeight, and otherwise it is 3 * CellHeight.
                if (fHaveCommandEditButton && !fHaveGear)
                {
                    return maxHeaderHeight * CellHeight - CellBase.EditHeight;
                }
                return maxHeaderHeight * CellHeight;
            }
        }

        /// <summary>
        /// Returns the tallest Height among the cells at position row of each column's Cells, in
        /// insertion order. Every column must have more than row cells, or the indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int MaxRowHeight(int row)
        {
            int maxRowHeight = 0;
            foreach (Column column in m_columns)
            {
                if (column.Cells[row].Height > maxRowHeight)
                {
                    maxRowHeight = column.Cells[row].Height;
                }
            }

            return maxRowHeight;
        }

        public Size BodySize
        {
            get
            {
                int bodyWidth = 0;
                int bodyHeight = 0;
                if (m_columns != null && m_columns.Count > 0)
                {
                    foreach (Column column in m_columns)
                    {
                        // Each column adds its width plus one, so two columns of
                        // InitialColumnWidth give 160 + 1 + 160 + 1 = 322.
                        bodyWidth += column.Width + 1;
                    }

                    // The row count comes from the first column alone, and MaxRowHeight then reads
                    // that many rows from every column.
                    int numRows = m_columns[0].CellCount;
                    for (int i = 0; i < numRows; i++)
                    {
                        bodyHeight += MaxRowHeight(i);
                    }
                }
                if (m_newShiftColumn != null)
                {
                    if (m_newShiftColumn.Header != null)
                    {
                        bodyWidth += m_newShiftColumn.Width + 1;
                        if (bodyHeight == 0) // If bodyHeight is 0, that means there is no shift columns...
                        {
                            int y = m_newShiftColumn.Header.NCellUnitsHigh;
                            // With no shift rows, the height is the new-shift header's unit count
                            // times CellHeight, plus one per unit. For example, 2 units give 2 *
                            // CellHeight + 2.
                            bodyHeight = y * CellHeight + y;
                        }
                    }
                }
                return new Size(bodyWidth, bodyHeight);
            }
        }


        // add a shift column
        public void AddShiftColumn(Shift shift, Profile profile, CommandList commandList, ControlList controlList, ShiftList shiftList, Notifications notifications)
        {
            // A cellHid of 0 turns off the Hid filter, so every supported control in the shift
            // gets a cell.
            AddColumn(0, shift, profile, commandList, controlList, shiftList, notifications);
        }

        /// <summary>
        /// A null shift adds nothing. With cellHid above 0, only controls with that Hid produce
        /// cells. A control that does not match is set to null, falls through the remaining type
        /// checks and matches none of them.
        /// </summary>
        public void AddColumn(uint cellHid, Shift shift, Profile profile, CommandList commandList, ControlList controlList, ShiftList shiftList, Notifications notifications)
        {
            if (shift != null)
            {
                AssignmentList assignmentList = shift.FindChild(AssignmentList.StaticTag) as AssignmentList;
                Column column = new Column();
                column.Width = InitialColumnWidth;

                // add shift header cell
                column.Header = new HeaderCell();
                column.Header.SetReferences(profile, controlList, commandList, shiftList, shift, null, null, notifications);
                // ShiftState must be set before any AddCell call, because it sizes the
                // OrderedCells array that AddCell fills by each cell's Index.
                column.ShiftState = shift;
                
                foreach (Base b in assignmentList)
                {
                    // Only show the specified control

                    // ControlButton
                    ControlButton button = b as ControlButton;
                    if (cellHid > 0 && button != null &&  cellHid != button.Hid)
                    {
                        button = null;
                    }
                    if (button != null)
                    {
                        CellButton buttonCell = new CellButton();
                        buttonCell.Data = button;
                        buttonCell.SetReferences(profile, controlList, commandList, shiftList, shift, button.Template, button, notifications);
                        column.AddCell(buttonCell);
                    }
                    else
                    {

                        // ControlSlider
                        ControlSlider slider = b as ControlSlider;
                        if (cellHid > 0 && slider != null && cellHid != slider.Hid)
                        {
                            slider = null;
                        }
                        if (slider != null)
                        {
                            // Slider buttons are added as separate cells in this column and are
                            // not grouped under a slider cell.
                            AddSliderButtons(profile, controlList, commandList, shiftList, shift, slider, column, notifications);
                        }
                        else
                        {

                            // ControlHat
                            ControlHat hat = b as ControlHat;
                            if (cellHid > 0 && hat != null && cellHid != hat.Hid)
                            {
                                hat = null;
                            }
                            if (hat != null)
                            {
                                Hat hatCell = new Hat(hat);
                                hatCell.SetReferences(profile, controlList, commandList, shiftList, shift, hat.Template, hat, notifications);
                                hatCell.SetExternalHeightReference(this);
                                column.AddCell(hatCell);
                            }
                            else
                            {

                                // ControlAxis
                                ControlAxis axis = b as ControlAxis;
                                if (cellHid > 0 && axis != null && cellHid != axis.Hid)
                                {
                                    axis = null;
                                }
                                if (axis != null)
                                {
                                    CellAxis axisCell = new CellAxis();
                                    axisCell.SetReferences(profile, controlList, commandList, shiftList, shift, axis.Template, axis, notifications);
                                    axisCell.SetExternalHeightReference(this);
                                    column.AddCell(axisCell);
                                }
                                else
                                {

                                    // ControlMousePointer
                                    ControlMousePointer pointer = b as ControlMousePointer;
                                    if (cellHid > 0 && pointer != null && cellHid != pointer.Hid)
                                    {
                                        pointer = null;
                                    }
                                    if (pointer != null)
                                    {
                                        // A mouse pointer without a template gets no cell, and for
                                        // one with a template the control argument is passed as
                                        // null.
                                        if(pointer.Template != null)
                                        {
                                            CellMousePointer pointerCell = new CellMousePointer(pointer);
                                            pointerCell.SetReferences(profile, controlList, commandList, shiftList, shift, pointer.Template, null, notifications);
                                            column.AddCell(pointerCell);
                                        }
                                    }
                                    else
                                    {

                                        // ControlMiniStick
                                        ControlMiniStick ministick = b as ControlMiniStick;
                                        if (cellHid > 0 && ministick != null && cellHid != ministick.Hid)
                                        {
                                            ministick = null;
                                        }
                                        if (ministick != null)
                                        {
                                            AddMinistick(profile, controlList, commandList, shiftList, shift, ministick, column, notifications);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The column is appended even when no control produced a cell.
                m_columns.Add(column);
            }
        }

        /// <summary>
        /// Replaces any earlier new-shift column. It has a header and a width but no cells and no
        /// ShiftState, and it stays out of Columns and is measured separately.
        /// </summary>
        public void AddNewShiftColumn()
        {
            Column column = new Column();
            column.Header = new NewHeaderCell();
            column.Width = InitialAddShiftColumnWidth;
            NewShiftColumn = column;
        }

        private void AddMinistick(Profile profile, ControlList controllist, CommandList commandList, ShiftList shiftList, Shift shift, ControlMiniStick ministick, Column column, Notifications Notifications)
        {
            CellMiniStick ministickcell = new CellMiniStick();
            // The mini-stick gets its own header cell plus a stick cell that holds the stick's
            // axis and button cells as children. Only the outer stick cell is added to the column.
            CellControlCollectionHeader ministickheadercell = new CellControlCollectionHeader();
            ministickheadercell.SetReferences(profile, controllist, commandList, shiftList, shift, ministick.Template, null, Notifications);
            ministickcell.SetReferences(profile, controllist, commandList, shiftList, shift, ministick.Template, null, Notifications);
            ministickcell.SetHeaderCell(ministickheadercell);
            foreach (Base b in ministick)
            {
                // check for an axis
                ControlAxis axis = b as ControlAxis;
                // An axis without a template is skipped, and because it is not a button either, it
                // gets no cell.
                if (axis != null && axis.Template != null)
                {
                    CellAxis miniaxiscell = new CellAxis();
                    // if we are the template, then we need to change the template for the miniaxiscell to be one of our children

                    if (axis.Template.Hid == axis.Hid)
                    {
                        foreach (Base bb in axis.Template)
                        {
                            BraveRia.Schema.SD.NodeControl control = bb as BraveRia.Schema.SD.NodeControl;
                            if(control != null)
                            {
                                axis.Template = control;
                                break;
                            }
                        }
                    }

                    miniaxiscell.SetReferences(profile, controllist, commandList, shiftList, shift, axis.Template, axis, Notifications);
                    miniaxiscell.SetExternalHeightReference(this);
                    ministickcell.AddChild(miniaxiscell);
                }
                else
                {
                    // check for child buttons
                    ControlButton button = b as ControlButton;
                    if (button != null)
                    {
                        CellButton miniButtonCell = new CellButton();
                        miniButtonCell.Data = button;
                        miniButtonCell.SetReferences(profile, controllist, commandList, shiftList, shift, button.Template, button, Notifications);
                        ministickcell.AddChild(miniButtonCell);
                    }
                }
            }
            column.AddCell(ministickcell);
        }


        /// <summary>
        /// Only ControlButton children of the slider become cells, and other children are ignored.
        /// </summary>
        private static void AddSliderButtons(Profile profile, ControlList controllist, CommandList commandList, ShiftList shiftList, Shift shift, ControlSlider slider, Column column, Notifications Notifications)
        {
            // Sub controls on the slider mimic those on the ministicks,
            // we just need to add ControlButtons
            foreach (Base b in slider)
            {
                ControlButton sliderButton = b as ControlButton;
                if (sliderButton != null)
                {
                    CellButton sliderButtonCell = new CellButton();
                    sliderButtonCell.Data = sliderButton;
                    sliderButtonCell.SetReferences(profile, controllist, commandList, shiftList, shift, sliderButton.Template, sliderButton, Notifications);
                    column.AddCell(sliderButtonCell);
                }
            }
        }
    
    }
}
