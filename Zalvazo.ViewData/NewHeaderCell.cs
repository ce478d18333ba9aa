/*
 * Draws a plus-sign header cell and, on a left click, turns the pending shift into a real one once
 * a naming dialog is confirmed. PaintHot draws the plus. HitTest makes the whole cell clickable
 * with the add token and a hand cursor. Clicked clones the pending shift, moves the original up
 * one parent level and raises the new-shift and data-changed notifications.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BraveRia;
using BraveRia.Schema.SD;
using TorvavoPaint;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Header of the column a new shift is added from: a plus sign. Its shift is the pending one
    /// the document keeps unsaved in the shift list; a click names it and makes it a real shift,
    /// leaving a fresh copy pending for the next.
    /// </summary>
    public sealed class NewHeaderCell : CellBase
    {
        private const int TokenAdd = 2;

        public NewHeaderCell()
        {
        }

        protected override Brush CellBackground
        {
            get { return UIColors.CellHeader; }
        }

        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);
            int size = EditHeight;
            // The square is EditHeight wide, 4 pixels in from the left and centred vertically; a
            // CellHeight of 20 and an EditHeight of 14 give a top offset of 3.
            Rectangle plus = new Rectangle(rectangle.X + 4, rectangle.Y + (CellHeight - size) / 2, size, size);
            if (hot)
            {
                ControlPaint.DrawButton(graphics, plus, ButtonState.Normal);
            }
            using (Pen pen = new Pen(SystemColors.ControlText, 2))
            {
                graphics.DrawLine(pen, plus.X + 3, plus.Y + size / 2, plus.Right - 3, plus.Y + size / 2);
                graphics.DrawLine(pen, plus.X + size / 2, plus.Y + 3, plus.X + size / 2, plus.Bottom - 3);
            }
        }

        public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
        {
            // The same hot value serves as both the hot and the hot-button flag.
            PaintHot(graphics, rectangle, hot, hot);
        }

        public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
        {
            return hitTestCells.HitTestRectangle(rectangle, this, rectangle, TokenAdd, Cursors.Hand);
        }

        public override void Clicked(int x, int y, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
        {
            Shift pending = CellShift;
            if (pending == null || e.Button != MouseButtons.Left)
            {
                return;
            }
            using (NameShiftDialog dialog = new NameShiftDialog())
            {
                dialog.Shift = pending;
                // A cancelled dialog returns before anything is cloned or moved.
                if (dialog.ShowDialog(parent) != DialogResult.OK)
                {
                    return;
                }
            }

            Base notSaved = pending.Parent;
            // The clone is made while the pending shift is still under the not-saved parent, so
            // the copy stays there as the next pending shift, with a fresh Guid, that Guid as
            // Fallback, and no name.
            Shift next = (Shift)pending.CloneNoSave(notSaved);
            next.Guid = Guid.NewGuid();
            next.Fallback = next.Guid;
            next.Name = null;

            pending.Parent = notSaved.Parent;
            Notifications.CallNewShift(pending);
            Notifications.CallDataChanged(pending);
        }
    }
}
