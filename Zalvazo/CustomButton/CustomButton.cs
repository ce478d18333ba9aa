/*
 * Draws a button either from state images or, when no image fits the state, as a themed push
 * button, then lays an icon and text on top. Mouse and focus handlers keep two flags, hot and
 * pressed; ButtonState turns them, Enabled and Focused into a PushButtonState, which both picks
 * the image in StateImage and styles the themed frame. Setters that can change the content size
 * call FitSize before Invalidate, so the size is settled before the next paint. A tooltip is
 * created on first use and disposed with the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Zalvazo.CustomButton
{
    /// <summary>
    /// A button drawn from images: imageDefault, and imageOver, imagePressed, imageDisabled for the
    /// hot, pushed and disabled states where given. Without images it draws a push button in the
    /// draw state of its mouse state. An icon and a text go on top. imageDefault sizes the button;
    /// without it the button fits its icon or text.
    /// </summary>
    public class CustomButton : Control
    {
        /// <summary>
        /// Case the text is drawn in.
        /// </summary>
        public enum TextCasing
        {
            NONE,
            UPPER,
            LOWER
        }

        private Image m_imageDefault;
        private Image m_imageOver;
        private Image m_imagePressed;
        private Image m_imageDisabled;
        private Icon m_icon;
        private string m_text;
        private Font m_textFont;
        private Color m_fontColor = SystemColors.ControlText;
        private FontStyle m_fontStyle = FontStyle.Regular;
        private TextCasing m_textCasing = TextCasing.NONE;
        private ToolTip m_toolTip;
        /// <summary>
        /// True while the pointer is over the client area, set by enter, leave and move.
        /// </summary>
        private bool m_hot;
        /// <summary>
        /// True from a left-button press until any button is released, whether or not the pointer
        /// is still over the button.
        /// </summary>
        private bool m_pressed;

        /// <summary>
        /// Defaults are the ordinary push-button looks; a subclass can replace them through the
        /// protected properties below to change how the idle, focused or hot button is drawn.
        /// </summary>
        private PushButtonState m_drawStateNormal = PushButtonState.Normal;
        private PushButtonState m_drawStateDefault = PushButtonState.Default;
        private PushButtonState m_drawStateHot = PushButtonState.Hot;

        public CustomButton()
        {
            // SupportsTransparentBackColor must be set before BackColor can be Color.Transparent;
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer lets OnPaint draw
            // everything into a buffer, and ResizeRedraw repaints because content is centred on
            // the size.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
        }

        public Image imageDefault
        {
            get { return m_imageDefault; }
            set
            {
                m_imageDefault = value;
                FitSize();
                Invalidate();
            }
        }

        public Image imageOver
        {
            get { return m_imageOver; }
            set { m_imageOver = value; Invalidate(); }
        }

        public Image imagePressed
        {
            get { return m_imagePressed; }
            set { m_imagePressed = value; Invalidate(); }
        }

        public Image imageDisabled
        {
            get { return m_imageDisabled; }
            set { m_imageDisabled = value; Invalidate(); }
        }

        public Icon icon
        {
            get { return m_icon; }
            set
            {
                m_icon = value;
                FitSize();
                Invalidate();
            }
        }

        public string textOnButton
        {
            get { return m_text; }
            set
            {
                // Equal text, compared by value, skips the resize and repaint.
                if (m_text == value) return;
                m_text = value;
                FitSize();
                Invalidate();
            }
        }

        public Font textFont
        {
            get { return m_textFont; }
            set
            {
                m_textFont = value;
                FitSize();
                Invalidate();
            }
        }

        public Color fontColor
        {
            get { return m_fontColor; }
            set { m_fontColor = value; Invalidate(); }
        }

        public FontStyle fontStyle
        {
            get { return m_fontStyle; }
            set
            {
                m_fontStyle = value;
                FitSize();
                Invalidate();
            }
        }

        public TextCasing buttonTextCasing
        {
            get { return m_textCasing; }
            set
            {
                m_textCasing = value;
                FitSize();
                Invalidate();
            }
        }

        public void ToolTipText(string text)
        {
            // Created once and reused, so repeated calls only change the text; Dispose releases
            // it.
            if (m_toolTip == null)
            {
                m_toolTip = new ToolTip();
            }
            m_toolTip.SetToolTip(this, text);
        }

        /// <summary>
        /// The push-button state drawn when the button is neither focused nor under the mouse.
        /// </summary>
        protected PushButtonState drawStateNormal
        {
            get { return m_drawStateNormal; }
            set { m_drawStateNormal = value; }
        }

        /// <summary>
        /// The push-button state drawn when the button has the focus.
        /// </summary>
        protected PushButtonState drawStateDefault
        {
            get { return m_drawStateDefault; }
            set { m_drawStateDefault = value; }
        }

        /// <summary>
        /// The push-button state drawn while the mouse is over the button.
        /// </summary>
        protected PushButtonState drawStateHot
        {
            get { return m_drawStateHot; }
            set { m_drawStateHot = value; }
        }

        private string CasedText
        {
            get
            {
                // A null text stays null; FitSize and OnPaint treat null and empty alike as no
                // text.
                if (m_text == null) return null;
                switch (m_textCasing)
                {
                    case TextCasing.UPPER: return m_text.ToUpper();
                    case TextCasing.LOWER: return m_text.ToLower();
                }
                return m_text;
            }
        }

        private Font DrawFont
        {
            get
            {
                Font f = m_textFont ?? Font;
                // Uses the control's Font when textFont is unset; a font of another style is
                // derived from it, for example Regular with fontStyle Bold gives a new bold Font.
                return f.Style == m_fontStyle ? f : new Font(f, m_fontStyle);
            }
        }

        /// <summary>
        /// imageDefault gives the size; without it the icon and the text with the padding, inside
        /// a push-button frame.
        /// </summary>
        private void FitSize()
        {
            // The default image wins outright: icon and text are then ignored for sizing, even if
            // they would not fit.
            if (m_imageDefault != null)
            {
                Size = m_imageDefault.Size;
                return;
            }

            int width = 0;
            int height = 0;
            // Icon and text sit side by side, so widths add and heights take the larger. Example:
            // a 16×16 icon and text measured 40×13 with no padding give 56 + 8 = 64 by 16 + 8 =
            // 24, the 8 leaving room for the frame.
            if (m_icon != null)
            {
                width = m_icon.Width;
                height = m_icon.Height;
            }
            string text = CasedText;
            if (!string.IsNullOrEmpty(text))
            {
                Size textSize = TextRenderer.MeasureText(text, DrawFont);
                width += textSize.Width;
                height = Math.Max(height, textSize.Height);
            }
            // With neither icon nor text the size is left as it is.
            if (width > 0)
            {
                Size = new Size(width + Padding.Horizontal + 8, height + Padding.Vertical + 8);
            }
        }

        private Image StateImage
        {
            get
            {
                // The draw states pick the image too, so a button kept pressed (a selected shift)
                // shows its pressed image.
                PushButtonState state = ButtonState;
                if (state == PushButtonState.Disabled && m_imageDisabled != null) return m_imageDisabled;
                if (state == PushButtonState.Pressed && m_imagePressed != null) return m_imagePressed;
                // Hot or pressed alone is enough for the over image; for example, pressed with the
                // pointer dragged off gives a non-pressed state, so this line shows imageOver if
                // there is one.
                if ((m_hot || m_pressed) && m_imageOver != null) return m_imageOver;
                return m_imageDefault;
            }
        }

        private PushButtonState ButtonState
        {
            get
            {
                // Disabled outranks everything; pressed counts only while the pointer is also over
                // the button, so dragging off during a press draws it unpressed.
                if (!Enabled) return PushButtonState.Disabled;
                if (m_pressed && m_hot) return PushButtonState.Pressed;
                if (m_hot) return m_drawStateHot;
                if (Focused) return m_drawStateDefault;
                return m_drawStateNormal;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Image image = StateImage;
            if (image != null)
            {
                // The image is drawn at its own size from the top-left corner, not stretched to
                // the client area.
                e.Graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            else
            {
                ButtonRenderer.DrawButton(e.Graphics, ClientRectangle, ButtonState);
            }

            // Icon and text are laid out inside the client area less the padding.
            Rectangle content = new Rectangle(Padding.Left, Padding.Top,
                                              ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical);
            string text = CasedText;
            if (m_icon != null)
            {
                // Alone, the icon is centred; with text it sits 4 pixels from the left and the
                // text area shrinks to the part right of it, where the text is then centred.
                int left = string.IsNullOrEmpty(text) ? content.Left + (content.Width - m_icon.Width) / 2 : content.Left + 4;
                e.Graphics.DrawIcon(m_icon, new Rectangle(left, content.Top + (content.Height - m_icon.Height) / 2, m_icon.Width, m_icon.Height));
                content = Rectangle.FromLTRB(left + m_icon.Width, content.Top, content.Right, content.Bottom);
            }
            if (!string.IsNullOrEmpty(text))
            {
                // Disabled buttons draw their text in grey whatever fontColor is.
                TextRenderer.DrawText(e.Graphics, text, DrawFont, content, Enabled ? m_fontColor : SystemColors.GrayText,
                                      TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            }
            base.OnPaint(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            m_hot = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            m_hot = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The hot flag follows the pointer position directly as well as enter and leave, and
            // the button repaints only when that flag actually flips.
            bool hot = ClientRectangle.Contains(e.Location);
            if (hot != m_hot)
            {
                m_hot = hot;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button gives the pressed look; other buttons still reach the base
            // handler.
            if (e.Button == MouseButtons.Left)
            {
                m_pressed = true;
                Invalidate();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any released button clears the pressed look.
            if (m_pressed)
            {
                m_pressed = false;
                Invalidate();
            }
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            // ButtonState depends on Enabled, so the look must be redrawn.
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // Focus selects drawStateDefault, so gaining or losing it needs a repaint.
            Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Invalidate();
            base.OnLostFocus(e);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the lazily created tooltip is owned here; images, icon and font are not
            // disposed.
            if (disposing && m_toolTip != null)
            {
                m_toolTip.Dispose();
                m_toolTip = null;
            }
            base.Dispose(disposing);
        }
    }
}
