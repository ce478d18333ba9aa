using System;
using System.Drawing;
using System.Windows.Forms;

using BraveRia.Schema.SD;
using TorvavoEdit;
using TorvavoPaint;
using Zalvazo.Menu;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Grid cell for a button: one row with the button's name and command name, the command's
    /// keys, and the menu button. The command is the one of the band with Value 1 (pressed), read
    /// from the control the button falls back to while it falls back.
    /// </summary>
    public sealed class CellButton : CellBase
    {
        private const int TokenName = 2;
        private const int TokenData = 3;
        private const uint PressedValue = 1;
        private const string LatchedText = "Latched";

        private ControlButton m_button;

        public CellButton()
        {
        }

        public ControlButton Data
        {
            set { m_button = value; }
        }

        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);

            CommandAction action = FindCommand(Programming.Command((int)PressedValue)) as CommandAction;
            string name = TemplateName;
            if (action != null)
            {
                name += " = " + action.Name;
                ActionCommandEditor.DrawData(graphics, AssignmentDataRectangle(rectangle), CellHeight, action,
                    ControlRoleFallback ? UIColors.WindowBlendBrush : SystemBrushes.Window);
            }
            DrawString(graphics, AssignmentDescriptionRectangle(rectangle), name);
            DrawMenuButton(graphics, MenuButtonRectangle(rectangle), CellBackground, hotButton, hot);

            if (Highlighted)
            {
                HighlightRectangle(graphics, rectangle);
            }
            if (ShouldDrawFallbackIcon(CellControl.RoleType))
            {
                DrawFallbackIcon(graphics, rectangle);
            }
        }

        public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
        {
            PaintHot(graphics, rectangle, hot, hot && token == TokenMenuButton);
        }

        /// <summary>
        /// Menu button, then name, then data, then the whole cell. Name and data can be edited
        /// only while the button is programmed with its own band.
        /// </summary>
        public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
        {
            bool editable = (CellControl.RoleType == PersistRole.EnumRoleType.Bands);

            if (hitTestCells.HitTestRectangle(MenuButtonRectangle(rectangle), this, rectangle, TokenMenuButton, Cursors.Arrow))
            {
                return true;
            }
            if (hitTestCells.HitTestRectangle(AssignmentDescriptionRectangle(rectangle), this, rectangle, TokenName,
                    editable ? Cursors.IBeam : Cursors.Arrow))
            {
                return true;
            }
            if (hitTestCells.HitTestRectangle(AssignmentDataRectangle(rectangle), this, rectangle, TokenData,
                    editable ? Cursors.Hand : Cursors.Arrow))
            {
                return true;
            }
            return hitTestCells.HitTestRectangle(rectangle, this, rectangle, TokenAll, Cursors.Arrow);
        }

        /// <summary>
        /// Right click, or the menu button, opens the menu. A left click on the name edits the
        /// command's name, on the data its name and keys; with no command yet both create one.
        /// </summary>
        public override void Clicked(int x, int y, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
        {
            Parent = parent;

            if (e.Button == MouseButtons.Right || (e.Button == MouseButtons.Left && token == TokenMenuButton))
            {
                DisplayMenu(parent, x, y, cellRectangle);
                return;
            }
            if (e.Button != MouseButtons.Left || (token != TokenName && token != TokenData) ||
                    CellControl.RoleType != PersistRole.EnumRoleType.Bands)
            {
                return;
            }

            Band band = PressedBand();
            CommandAction action = FindCommand(band.Command) as CommandAction;
            EditFlags flags = EditFlags.Command;
            if (action != null)
            {
                flags = (token == TokenName) ? EditFlags.Name : EditFlags.CommandAndName;
            }
            Rectangle row = ScrollCellIntoView(cellRectangle);
            row.Height = CellHeight;
            EditCommand(action, row, band, flags);
        }

        /// <summary>
        /// While the button falls back the menu works on the pressed band it falls back to;
        /// choosing a command then gives the button a copy of those bands.
        /// </summary>
        private void DisplayMenu(Control parent, int x, int y, Rectangle cellRectangle)
        {
            ColouredMenuStrip menu;
            ControlProgrammable programming = CellControl.RoleProgramming;
            Bands templateBands = null;
            Band templateBand = null;
            if (ControlRoleFallback && programming != null)
            {
                templateBands = programming.FindChild(Bands.StaticTag) as Bands;
                templateBand = programming.FindBand(PressedValue);
            }

            if (templateBand != null)
            {
                menu = GetStandardMenu(null, Guid.Empty, new MenuItemEventArgs(templateBands, templateBand, cellRectangle),
                    true, templateBand, templateBands);
            }
            else
            {
                Band band = PressedBand();
                menu = GetStandardMenu(null, band.Command, new MenuItemEventArgs(band, cellRectangle), ControlRoleFallback, band);
            }

            // A latchable button stays pressed after a press while it is latched; the device
            // takes the setting from the controller's button, the same in every shift.
            ControlButton template = TemplateNodeControl as ControlButton;
            if (template != null && template.Latchable)
            {
                ToolStripMenuItem latched = new ToolStripMenuItem(LatchedText);
                latched.Checked = template.Latched;
                latched.Click += delegate
                {
                    template.Latched = !template.Latched;
                    Notifications.CallDataChanged(template);
                };
                menu.Items.Add(new ToolStripSeparator());
                menu.Items.Add(latched);
            }
            menu.Show(parent, x, y);
        }

        /// <summary>
        /// The button's own pressed band, made (with its Bands) when missing.
        /// </summary>
        private Band PressedBand()
        {
            Band band = m_button.FindBand(PressedValue);
            if (band == null)
            {
                Bands bands = m_button.FindChild(Bands.StaticTag) as Bands;
                if (bands == null)
                {
                    bands = Bands.CreateNode(m_button);
                }
                band = Band.CreateNode(bands);
                band.Value = PressedValue;
            }
            return band;
        }
    }
}
