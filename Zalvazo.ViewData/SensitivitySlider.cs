using System;
using System.Drawing;
using System.Windows.Forms;
using TorvavoEdit.Utils;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// A slider laid over a cell's sensitivity strip for one drag. It takes the mouse from the
    /// grid as it opens, sets the value from the click and follows the drag (Left and Right step
    /// it by one). Releasing the button or Enter keeps the value, Escape puts the old one back;
    /// either way the slider removes itself and raises InplaceFinished.
    /// </summary>
    public abstract class SensitivitySlider : Control
    {
        private int m_min;
        private int m_max;
        private uint m_original;
        private Brush m_background;
        private Func<uint> m_get;
        private Action<uint> m_set;
        private bool m_finished = false;

        public event EventHandler<InplaceEditFinishedEventArgs> InplaceFinished;

        protected SensitivitySlider(Control parent, Rectangle rectangle, int min, int max, Brush background, Func<uint> get, Action<uint> set)
        {
            m_min = min;
            m_max = max;
            m_background = background;
            m_get = get;
            m_set = set;
            m_original = get();
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);

            Bounds = rectangle;
            parent.Controls.Add(this);
            BringToFront();
            Focus();
            // The grid pressed on never sees this button's release, so it gives up the mouse.
            parent.Capture = false;
            Capture = true;

            Point point = PointToClient(Control.MousePosition);
            if (ClientRectangle.Contains(point))
            {
                SetFromX(point.X);
            }
        }

        /// <summary>
        /// Where the pointer is across the slider. A release queued before the slider took the
        /// mouse still carries the grid's coordinates, so the events' own are not used.
        /// </summary>
        private int PointerX
        {
            get { return PointToClient(Control.MousePosition).X; }
        }

        /// <summary>
        /// Draws the slider: a groove from min to max, a thumb at value (highlighted when hot) and
        /// the value at the right.
        /// </summary>
        public static void Draw(Graphics graphics, Rectangle rectangle, int min, int max, int value, bool hot, Brush background)
        {
            graphics.FillRectangle(background, rectangle);
            Rectangle track = TrackRectangle(rectangle);
            Rectangle number = new Rectangle(track.Right + 2, rectangle.Y, rectangle.Right - track.Right - 2, rectangle.Height);
            TextRenderer.DrawText(graphics, value.ToString(), SystemFonts.DefaultFont, number, SystemColors.WindowText,
                TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            if (track.Width <= 0)
            {
                return;
            }
            int middle = track.Y + track.Height / 2;
            graphics.DrawLine(SystemPens.ControlDark, track.Left, middle - 1, track.Right, middle - 1);
            graphics.DrawLine(SystemPens.ControlLightLight, track.Left, middle + 1, track.Right, middle + 1);

            int x = XFromValue(track, min, max, value);
            Rectangle thumb = new Rectangle(x - 3, track.Y + 2, 7, Math.Max(track.Height - 4, 4));
            graphics.FillRectangle(hot ? SystemBrushes.Highlight : SystemBrushes.Control, thumb);
            graphics.DrawRectangle(SystemPens.ControlDarkDark, thumb);
        }

        /// <summary>
        /// The groove: the rectangle less a margin for the thumb and room for the value on the
        /// right.
        /// </summary>
        private static Rectangle TrackRectangle(Rectangle rectangle)
        {
            int numberWidth = TextRenderer.MeasureText("00", SystemFonts.DefaultFont).Width;
            return new Rectangle(rectangle.X + 4, rectangle.Y, rectangle.Width - numberWidth - 10, rectangle.Height);
        }

        private static int XFromValue(Rectangle track, int min, int max, int value)
        {
            value = Math.Max(min, Math.Min(max, value));
            return track.X + (int)Math.Round((float)track.Width * (value - min) / (max - min));
        }

        private void SetFromX(int x)
        {
            Rectangle track = TrackRectangle(ClientRectangle);
            int value = m_min + (int)Math.Round((float)(x - track.X) * (m_max - m_min) / Math.Max(track.Width, 1));
            SetValue(value);
        }

        private void SetValue(int value)
        {
            value = Math.Max(m_min, Math.Min(m_max, value));
            if (m_get() != (uint)value)
            {
                m_set((uint)value);
                Invalidate();
            }
        }

        private void Finish(bool oked)
        {
            if (m_finished)
            {
                return;
            }
            m_finished = true;
            if (!oked)
            {
                m_set(m_original);
            }
            Capture = false;
            Parent.Invalidate();
            CellBase.RemoveEditor(this);
            if (InplaceFinished != null)
            {
                InplaceFinished(this, new InplaceEditFinishedEventArgs(oked));
            }
            Dispose();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics, ClientRectangle, m_min, m_max, (int)m_get(), true, m_background);
            base.OnPaint(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Capture)
            {
                SetFromX(PointerX);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            SetFromX(PointerX);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            SetFromX(PointerX);
            Finish(true);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Return:
                case Keys.Escape:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            switch (e.KeyCode)
            {
                case Keys.Return:
                    Finish(true);
                    break;
                case Keys.Escape:
                    Finish(false);
                    break;
                case Keys.Left:
                    SetValue((int)m_get() - 1);
                    break;
                case Keys.Right:
                    SetValue((int)m_get() + 1);
                    break;
            }
        }
    }
}
