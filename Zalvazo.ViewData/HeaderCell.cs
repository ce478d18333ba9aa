using System;
using System.Drawing;
using System.Windows.Forms;

using BraveRia;
using BraveRia.Schema.SD;
using Pr0fileEditorForms;
using TorvavoEdit;
using Zalvazo.Menu;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Header of a shift column: the shift's name (beside its command when it has one) and a menu
    /// button. The menu renames the shift, chooses its buttons, edits its command in place,
    /// deletes it, and deletes the commands no control uses.
    /// </summary>
    public sealed class HeaderCell : HeaderCellBase
    {
        private Rectangle m_cellRectangle;

        public HeaderCell()
        {
        }

        public Shift Shift
        {
            get { return CellShift; }
        }

        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);
            CommandAction command = FindShiftCommand();
            if (ShowShiftName)
            {
                string name = string.IsNullOrEmpty(Shift.Name) ? Localize.ShiftstateUnnamed : Shift.Name;
                TextRenderer.DrawText(graphics, name, SystemFonts.DefaultFont,
                    (command == null) ? HeaderRectangle(rectangle) : AssignmentDescriptionRectangle(rectangle), SystemColors.WindowText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
            if (command != null)
            {
                ActionCommandEditor.DrawData(graphics, AssignmentDataRectangle(rectangle), CellHeight, command, SystemBrushes.Window);
            }
            DrawMenuButton(graphics, MenuButtonRectangle(rectangle), CellBackground, hotButton, hot);
        }

        public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
        {
            PaintHot(graphics, rectangle, hot, hot && token == TokenMenuButton);
        }

        /// <summary>
        /// The menu button; the rest of the header drags the column.
        /// </summary>
        public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
        {
            if (hitTestCells.HitTestRectangle(MenuButtonRectangle(rectangle), this, rectangle, TokenMenuButton, Cursors.Arrow))
            {
                return true;
            }
            return base.HitTest(rectangle, hitTestCells);
        }

        public override void Clicked(int x, int y, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
        {
            Parent = parent;
            m_cellRectangle = cellRectangle;

            ColouredMenuStrip menu = new ColouredMenuStrip();
            menu.Items.Add("Rename Shift State...", null, new EventHandler(OnRenameClick));
            menu.Items.Add("Shift State Buttons...", null, new EventHandler(OnShiftButtonsClick));
            menu.Items.Add("Shift State Command", null, new EventHandler(OnShiftCommandClick));
            menu.Items.Add("Delete Shift State", null, new EventHandler(OnDeleteClick)).Enabled = AllowDelete;
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Delete Unused Commands...", null, new EventHandler(OnDeleteUnusedClick));
            menu.Show(parent, x, y);
        }

        /// <summary>
        /// The profile's command the shift plays when selected, or null.
        /// </summary>
        private CommandAction FindShiftCommand()
        {
            ShiftCommand node = Shift.FindChild(ShiftCommand.StaticTag) as ShiftCommand;
            return (node == null) ? null : CommandList.GetCommand(node.Command) as CommandAction;
        }

        private void OnRenameClick(object sender, EventArgs e)
        {
            using (NameShiftDialog dialog = new NameShiftDialog())
            {
                dialog.Shift = Shift;
                if (dialog.ShowDialog(Parent) == DialogResult.OK)
                {
                    Notifications.CallDataChanged(Shift);
                }
            }
        }

        /// <summary>
        /// The dialog's menu changes the buttons as they are chosen, so unless the dialog is left
        /// with OK (which a clash keeps disabled) the buttons it started with are put back.
        /// </summary>
        private void OnShiftButtonsClick(object sender, EventArgs e)
        {
            Base buttons = Shift.FindChild(SelectionSet.StaticTag);
            Base kept = buttons.Clone(null);
            using (ShiftButtonsDialog dialog = new ShiftButtonsDialog())
            {
                dialog.Shift = Shift;
                dialog.ControlList = Shift.FindAncestor(Controller.StaticTag).FindChild(ControlList.StaticTag) as ControlList;
                dialog.ShiftList = (ShiftList)Shift.Parent;
                if (dialog.ShowDialog(Parent) == DialogResult.OK)
                {
                    Notifications.CallDataChanged(buttons);
                    return;
                }
            }
            buttons.Parent = null;
            kept.Parent = Shift;
        }

        private void OnShiftCommandClick(object sender, EventArgs e)
        {
            CommandAction command = FindShiftCommand();
            InplaceEditSimpleShiftCommand editor = new InplaceEditSimpleShiftCommand(CommandList, command, Shift, Notifications);
            editor.Command = command;
            OpenEditor(editor, HeaderRectangle(m_cellRectangle));
        }

        /// <summary>
        /// Shifts that fell back to the deleted shift fall back where it did, or nowhere (to
        /// themselves) when it had no fallback.
        /// </summary>
        private void OnDeleteClick(object sender, EventArgs e)
        {
            Shift shift = Shift;
            ShiftList shiftList = (ShiftList)shift.Parent;
            shift.Parent = null;
            foreach (Base b in shiftList)
            {
                Shift other = b as Shift;
                if (other != null && other.Fallback == shift.Guid)
                {
                    other.Fallback = shift.GotFallback ? shift.Fallback : other.Guid;
                }
            }
            Notifications.CallDelShift(shift);
            Notifications.CallDataChanged(shift);
        }

        private void OnDeleteUnusedClick(object sender, EventArgs e)
        {
            using (DeleteUnusedCommandDlg dialog = new DeleteUnusedCommandDlg((Profile)Shift.FindAncestor(Profile.StaticTag), CommandList, Notifications))
            {
                dialog.ShowDialog(Parent);
            }
        }
    }
}
