/*
 * Specialises the button-combo dialog for one shift: it reads the shift's SelectionSet to draw and
 * edit the buttons, and it asks the ShiftList whether that set clashes with another shift's.
 * Shift, ControlList and ShiftList start null and must all be assigned before the dialog paints,
 * shows its menu or reports a clash, because those paths dereference them. A detected clash
 * changes the paint background and is returned by Clash as a display name.
 */
using System.Drawing;
using System.Windows.Forms;
using Pr0fileEditorForms;
using BraveRia.Schema.SD;

namespace Zalvazo.ViewData
{
    public class ShiftButtonsDialog : ButtonComboDialog
    {
        Shift m_shift = null;
        ControlList m_controlList = null;
        ShiftList m_shiftList = null;
        private System.ComponentModel.IContainer components;

        //-------------------------------------------------------------
        public ShiftButtonsDialog():
            base()
        {
        }

        //-------------------------------------------------------------
        protected override string Clash
        {
            get
            {
                // Null means no clash. Otherwise the result is the clashing shift's name, or the
                // localized unnamed text when that name is null or empty.
                Shift clash = m_shiftList.ClashesWithSelectionSet(m_shift);
                if (clash == null)
                {
                    return null;
                }
                if (!string.IsNullOrEmpty(clash.Name))
                {
                    return clash.Name;
                }
                return Pr0fileEditorForms.Localize.ShiftstateUnnamed;
            }
        }

        //-------------------------------------------------------------
        // Handler to draw the currently selected shift state buttons
        protected override void PaintShiftButtons(Graphics graphics, Rectangle rectangle)
        {
            // A shift with no SelectionSet draws nothing. Otherwise the buttons are drawn on the
            // window colour when they are unique and on the control colour when they clash.
            SelectionSet buttons = m_shift.FindChild(SelectionSet.StaticTag) as SelectionSet;
            if (buttons != null)
            {
                // determine if the state has a clash
                Shift clash = m_shiftList.ClashesWithSelectionSet(m_shift);

                // draw the control lists and buttons
                TorvavoEdit.SelectionSetEditor.DrawData(graphics, rectangle, buttons,
                    m_controlList,
                    clash == null ? SystemBrushes.Window : SystemBrushes.Control);
            }
        }

        //-------------------------------------------------------------
        // Show the shift shift button menu
        protected override void ShowMenu()
        {
            SelectionSet buttons = m_shift.FindChild(SelectionSet.StaticTag) as SelectionSet;
            // Unlike painting, the menu creates a SelectionSet for the shift on first use, so
            // there is always a set to edit.
            if (buttons == null)
            {
                buttons = SelectionSet.CreateNode(m_shift);
            }
            // The menu opens at the current mouse position, with ShiftButtonChangeHandler passed
            // as its change callback.
            TorvavoEdit.SelectionSetEditor.ShowMenu(Cursor.Position, buttons, m_controlList, ShiftButtonChangeHandler);
        }
        #region Properties

        public Shift Shift
        {
            get { return m_shift; }
            set { m_shift = value; }
        }
        //-------------------------------------------------------------
        public ControlList ControlList
        {
            get { return m_controlList; }
            set { m_controlList = value; }
        }

        //-------------------------------------------------------------
        public ShiftList ShiftList
        {
            get { return m_shiftList; }
            set { m_shiftList = value; }
        }
        #endregion

        //-------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
