using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using BraveRia.Schema.SD;
using Pr0fileEditorForms;
using TorvavoPaint;
using Zalvazo.Menu;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Grid cell for a hat switch. Programmed with bands, it shows its nine notch bands (Value 0
    /// for the centre, 1 to 8 clockwise from up) as a 3 x 3 compass under the header row, each
    /// with its command's name. The notches are edited as CellAxis edits its bands: a left click
    /// edits the notch's command in place, a right click opens its command menu.
    /// </summary>
    public sealed class Hat : CellBase
    {
        private const int TokenNotch = 10;
        private const int NotchCount = 9;

        /// <summary>
        /// Compass row and column of each notch Value.
        /// </summary>
        private static readonly int[] s_rows = { 1, 0, 0, 1, 2, 2, 2, 1, 0 };
        private static readonly int[] s_columns = { 1, 1, 2, 2, 2, 1, 0, 0, 0 };

        private ControlHat m_hat;
        private Grid m_grid;

        public Hat(ControlHat hat)
        {
            m_hat = hat;
        }

        protected override Brush CellBackground
        {
            get { return UIColors.CellHeader; }
        }

        /// <summary>
        /// The larger of the hat's own height and the height the grid asks for this row, so rows
        /// line up across the shift columns.
        /// </summary>
        public override int NCellUnitsHigh
        {
            get
            {
                int result = NCellUnitsHigh2;
                if (m_grid != null)
                {
                    int external = m_grid.AxisNCellUnitsHigh(Index);
                    if (external > result)
                    {
                        result = external;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Own height: the header row and three compass rows when programmed with bands, else the
        /// header row only.
        /// </summary>
        public int NCellUnitsHigh2
        {
            get { return (Programming.RoleType == PersistRole.EnumRoleType.Bands) ? 4 : 1; }
        }

        internal void SetExternalHeightReference(Grid grid)
        {
            m_grid = grid;
        }

        /// <summary>
        /// Every change of the live notch repaints the cell, so the lit notch follows the hat.
        /// </summary>
        public override void PaintHighlighted(Graphics graphics, Rectangle rectangle)
        {
            Highlighted = true;
            Paint(graphics, rectangle);
        }

        protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            base.PaintHot(graphics, rectangle, hot, hotButton);
            rectangle.Height = Height - 1;

            ControlProgrammable programming = Programming;
            DrawString(graphics, AssignmentDescriptionRectangle(rectangle), TemplateName);
            if (programming.RoleType == PersistRole.EnumRoleType.Bands)
            {
                int live = (Highlighted && HidControl != null) ? HidControl.Value : -1;
                for (int notch = 0; notch < NotchCount; notch++)
                {
                    DrawNotch(graphics, NotchRectangle(rectangle, notch), notch, programming.FindBand((uint)notch), notch == live);
                }
            }
            DrawMenuButton(graphics, MenuButtonRectangle(rectangle), CellBackground, hotButton, hot);

            if (Highlighted)
            {
                HighlightRectangle(graphics, HeaderRectangle(rectangle));
            }
            if (ShouldDrawFallbackIcon(CellControl.RoleType))
            {
                DrawFallbackIcon(graphics, rectangle);
            }
        }

        /// <summary>
        /// Repaints the cell hot or cold, and frames the notch under the mouse.
        /// </summary>
        public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
        {
            PaintHot(graphics, rectangle, hot, hot && token == TokenMenuButton);
            if (hot && token >= TokenNotch)
            {
                Rectangle notch = NotchRectangle(rectangle, token - TokenNotch);
                graphics.DrawRectangle(SystemPens.Highlight, notch.X, notch.Y, notch.Width - 1, notch.Height - 1);
            }
        }

        /// <summary>
        /// Menu button, then the notches (token 10 + Value), then the whole cell. The notches of
        /// a hat that falls back cannot be edited from here.
        /// </summary>
        public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
        {
            if (hitTestCells.HitTestRectangle(MenuButtonRectangle(rectangle), this, rectangle, TokenMenuButton, Cursors.Arrow))
            {
                return true;
            }
            if (Programming.RoleType == PersistRole.EnumRoleType.Bands)
            {
                Cursor cursor = (CellControl.RoleType == PersistRole.EnumRoleType.NoRole) ? Cursors.Arrow : Cursors.Hand;
                for (int notch = 0; notch < NotchCount; notch++)
                {
                    if (hitTestCells.HitTestRectangle(NotchRectangle(rectangle, notch), this, rectangle, TokenNotch + notch, cursor))
                    {
                        return true;
                    }
                }
            }
            return hitTestCells.HitTestRectangle(rectangle, this, rectangle, TokenAll, Cursors.Arrow);
        }

        /// <summary>
        /// Right click opens the notch's command menu on a notch, else the role menu; the menu
        /// button opens the role menu too. A left click on a notch of a hat programmed with its
        /// own bands edits that notch's command in a row laid over the notch's compass row.
        /// </summary>
        public override void Clicked(int x, int y, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
        {
            Parent = parent;

            if (e.Button == MouseButtons.Right)
            {
                if (token >= TokenNotch)
                {
                    DisplayNotchMenu(parent, x, y, token - TokenNotch, hitRectangle);
                }
                else
                {
                    DisplayRoleMenu(parent, x, y);
                }
                return;
            }
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            if (token == TokenMenuButton)
            {
                DisplayRoleMenu(parent, x, y);
            }
            else if (token >= TokenNotch && CellControl.RoleType == PersistRole.EnumRoleType.Bands)
            {
                Band band = m_hat.FindBand((uint)(token - TokenNotch));
                CommandAction action = FindCommand(band.Command) as CommandAction;
                Rectangle row = new Rectangle(cellRectangle.X, hitRectangle.Y, cellRectangle.Width, CellHeight);
                EditCommand(action, row, band, (action == null) ? EditFlags.Command : EditFlags.CommandAndName);
            }
        }

        /// <summary>
        /// The roles a hat can take: unprogrammed, falling back, or its notch bands. The current
        /// role is checked and does nothing.
        /// </summary>
        private void DisplayRoleMenu(Control parent, int x, int y)
        {
            ColouredMenuStrip menu = new ColouredMenuStrip();

            AddRoleItems(menu, ControlRoleFallback);

            ToolStripMenuItem bands = new ToolStripMenuItem();
            bands.Text = Localize.Bands;
            if (CellControl.RoleType == PersistRole.EnumRoleType.Bands)
            {
                bands.CheckState = CheckState.Checked;
            }
            else
            {
                bands.Click += new EventHandler(OnBandsClick);
            }

            menu.Items.Add(bands);
            menu.Show(parent, x, y);
        }

        /// <summary>
        /// While the hat falls back the menu works on the notch it falls back to; choosing a
        /// command then gives the hat a copy of those notch bands.
        /// </summary>
        private void DisplayNotchMenu(Control parent, int x, int y, int notch, Rectangle hitRectangle)
        {
            ColouredMenuStrip menu;
            if (ControlRoleFallback)
            {
                Bands templateBands = Programming.FindChild(Bands.StaticTag) as Bands;
                Band templateBand = Programming.FindBand((uint)notch);
                menu = GetStandardMenu(null, Guid.Empty, new MenuItemEventArgs(templateBands, templateBand, hitRectangle),
                    true, templateBand, templateBands);
            }
            else
            {
                Band band = m_hat.FindBand((uint)notch);
                menu = GetStandardMenu(null, band.Command, new MenuItemEventArgs(band, hitRectangle), false, band);
            }
            menu.Show(parent, x, y);
        }

        private void OnBandsClick(object sender, EventArgs e)
        {
            SetRole(PersistRole.EnumRoleType.Bands);
        }

        /// <summary>
        /// The notch's box: a third of the cell's width, one row high, in the compass row below
        /// the header row.
        /// </summary>
        private static Rectangle NotchRectangle(Rectangle rectangle, int notch)
        {
            int width = rectangle.Width / 3;
            int x = rectangle.X + s_columns[notch] * width;
            int boxWidth = (s_columns[notch] == 2) ? rectangle.Right - x : width - 1;
            int y = rectangle.Y + (CellHeight + 1) * (1 + s_rows[notch]);
            return new Rectangle(x, y, boxWidth, CellHeight);
        }

        /// <summary>
        /// The box with the notch's direction (a dot for the centre) and its command's name, lit
        /// when it is the hat's live position.
        /// </summary>
        private void DrawNotch(Graphics graphics, Rectangle rectangle, int notch, Band band, bool live)
        {
            graphics.FillRectangle(ControlRoleFallback ? UIColors.WindowBlendBrush : SystemBrushes.Window, rectangle);
            if (live)
            {
                HighlightRectangle(graphics, rectangle);
            }

            Point centre = new Point(rectangle.X + 8, rectangle.Y + rectangle.Height / 2);
            SmoothingMode mode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            if (notch == 0)
            {
                graphics.FillEllipse(SystemBrushes.GrayText, centre.X - 2, centre.Y - 2, 4, 4);
            }
            else
            {
                // An arrow pointing up (head, then shaft), turned clockwise by 45 degrees per
                // notch after the first.
                double angle = (notch - 1) * Math.PI / 4;
                double sin = Math.Sin(angle);
                double cos = Math.Cos(angle);
                PointF[] arrow = { new PointF(0, -6), new PointF(4, -1), new PointF(-4, -1), new PointF(0, 6), new PointF(0, -2) };
                for (int i = 0; i < arrow.Length; i++)
                {
                    arrow[i] = new PointF(
                        centre.X + (float)(arrow[i].X * cos - arrow[i].Y * sin),
                        centre.Y + (float)(arrow[i].X * sin + arrow[i].Y * cos));
                }
                graphics.FillPolygon(SystemBrushes.GrayText, new PointF[] { arrow[0], arrow[1], arrow[2] });
                using (Pen pen = new Pen(SystemColors.GrayText, 2))
                {
                    graphics.DrawLine(pen, arrow[3], arrow[4]);
                }
            }
            graphics.SmoothingMode = mode;

            Command command = (band == null) ? null : FindCommand(band.Command);
            if (command != null)
            {
                DrawString(graphics, new Rectangle(rectangle.X + 16, rectangle.Y, rectangle.Width - 16, rectangle.Height), command.Name);
            }
        }
    }
}
