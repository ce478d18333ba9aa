using System.Drawing;
using System.Windows.Forms;
using BraveRia.Schema.SD;
using Zalvazo.Hid;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// One cell of the grid (or of a view that hosts cells): a control's assignment in one shift,
    /// a group of cells, or a column header.
    /// </summary>
    public interface ICell
    {
        uint Hid { get; }
        int Index { get; }
        int Height { get; }
        int NCellUnitsHigh { get; }
        bool Selected { get; set; }
        bool Highlighted { get; }
        bool Disabled { get; }
        bool IsShiftButton { get; }
        bool ContainsChildren { get; }
        bool HasCellMenu { get; }

        bool ContainsHid(uint hid);
        void SetCellControlReference(uint hid, HidControl control);
        void MarkAsShiftButton();
        void Paint(Graphics g, Rectangle rect);
        void PaintHighlighted(Graphics g, Rectangle rect);
        void PaintUNHighlighted(Graphics g, Rectangle rect);
        void HotTrack(Graphics g, Rectangle rect, int token, bool hot);
        bool HitTest(Rectangle cellRect, IHitTestCells hitTester);
        void Clicked(int x, int y, Rectangle cellRect, Rectangle hitRect, Control parent, MouseEventArgs e, int token);
        void SetReferences(Profile profile, ControlList controlList, CommandList commandList, ShiftList shiftList, Shift shift,
            NodeControl template, ControlProgrammable control, Notifications notifications);
    }

    /// <summary>
    /// Asked by a cell while it hit-tests: where the cursor is, and whether one of its parts is under it.
    /// A part that is hit is remembered with its token and the cursor it asks for.
    /// </summary>
    public interface IHitTestCells
    {
        Point CursorPosition { get; }
        bool HitTestRectangle(Rectangle hitRect, ICell cell, Rectangle cellRect, int token, Cursor cursor);
    }

    /// <summary>
    /// Drags the shift columns from the header.
    /// </summary>
    public interface IDragColumns
    {
        void StartDragColumns(MouseEventArgs e);
        void MoveDragColumns();
        void EndDragColumns(bool commit);
        void SetCursor();
    }

    public enum Direction
    {
        Up,
        Down
    }
}
