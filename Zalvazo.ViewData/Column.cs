/*
 * Holds one shift's column in the grid view. It keeps a width, a header cell, every cell in the
 * order it was added, and an array of cells indexed by each cell's Index and sized to the shift's
 * control count. ShiftState has to be set before the AddCell calls, because only then does the
 * indexed array exist. Each added cell, and recursively a group's children, goes to the slot named
 * by its Index, and the first cell to claim a slot keeps it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BraveRia.Schema.SD;
using BraveRia;

namespace Zalvazo.ViewData
{
    public class Column
    {
        private List<ICell> m_cells = new List<ICell>();
        /// <summary>
        /// Slot i holds the cell whose Index is i. The array is null until ShiftState is set, and
        /// any slot no cell claimed stays null.
        /// </summary>
        private ICell[] lOrderedCells;
        private int m_width;
        private Shift sShiftState;
        private ICell m_header;

        public ReadOnlyCollection<ICell> Cells
        {
            // Each read wraps the live list in a new read-only view, so later AddCell calls show
            // through it.
            get { return new ReadOnlyCollection<ICell>(m_cells); }
        }

        public ReadOnlyCollection<ICell> OrderedCells
        {
            // Before ShiftState is set this returns an empty collection instead of failing.
            get { return new ReadOnlyCollection<ICell>(lOrderedCells ?? new ICell[0]); }
        }

        public int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public Shift ShiftState
        {
            get { return sShiftState; }
            set 
            {
                sShiftState = value;
                // Replacing the shift discards any ordered cells gathered so far, and cells
                // already in m_cells are not placed again.
                lOrderedCells = new ICell[sShiftState.Controls.Count];
            }
            
        }

        public int CellCount
        {
            get { return m_cells.Count; }
        }

        public void AddCell(ICell cell)
        {
            m_cells.Add(cell);

            // Cells added before ShiftState is set, or whose Index is past the control count, go
            // only into m_cells. For example, with 4 controls a cell with Index 4 appears in Cells
            // but not in OrderedCells.
            if (lOrderedCells != null && cell.Index < sShiftState.Controls.Count)
            {
                AddCells(cell);
            }
        }

        /// <summary>
        /// The first cell to claim an index keeps it; a later cell with the same Index is ignored,
        /// and so are its children. A child whose Index lies past the shift's controls is left out.
        /// </summary>
        private void AddCells(ICell cell)
        {
            if (cell.Index >= lOrderedCells.Length || lOrderedCells[cell.Index] != null)
            {
                return;
            }
            else
            {
                lOrderedCells[cell.Index] = cell;

                if(cell.ContainsChildren)
                {
                    // ContainsChildren alone is not enough here: only a CellGroup exposes
                    // ChildCells, so the children of any other cell that reports children are
                    // skipped.
                    CellGroup group = cell as CellGroup;

                    if (group != null)
                    {
                        foreach (ICell child in group.ChildCells)
                        {
                            AddCells(child);
                        }
                    }
                }
            }
        }

        public ICell Header
        {
            get { return m_header; }
            set { m_header = value; }
        }
    }
}
