/*
 * A label control that paints an optional background bitmap at its top-left and draws its text
 * centred in a rectangle. That rectangle is given in parent coordinates and converted into the
 * control's own. Setting Text or buttonTextCasing both run ApplyTextCasing, so the stored text is
 * already lower- or upper-cased.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RotationalView
{
    class GfxLabel : UserControl
    {
        private Rectangle m_textRectangle;
        private Rectangle m_textRectangleControl;
        private Bitmap m_background;
        private string m_text;
        private TextCasing m_textCasing;
        /// <summary>
        /// Rewrites the stored text in place; the original letters are not kept, so a later casing
        /// change cannot restore them.
        /// </summary>
        public TextCasing buttonTextCasing { get { return m_textCasing; } set { m_textCasing = value; ApplyTextCasing(); Invalidate(); } }

        public override string Text
        {
            get 
            { 
                return m_text; 
            }
            set 
            {
                // Invalidates only when visible and changed. The compare is against the
                // already-cased text, so with UPPER and "OK" stored, setting "ok" still
                // invalidates.
                if (string.Compare(m_text, value) != 0 && Visible == true)
                {
                    Invalidate();
                }
                m_text = value;
                ApplyTextCasing();
            }
        }
        
        /// <summary>
        /// Conversion uses the Location at the moment of assignment.
        /// </summary>
        public Rectangle textRectangle { get { return m_textRectangle; } set { m_textRectangle = value; m_textRectangleControl = new Rectangle(value.X - Location.X, value.Y - Location.Y, value.Width, value.Height); } }
        public Bitmap background { get { return m_background; } set { m_background = value; } }

        public GfxLabel()
        {
            this.DoubleBuffered = true;
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_background  != null)
            {
                e.Graphics.DrawImage(m_background, 0,0);
            }

            // Rectangle.Empty means no text is drawn; the background alone is painted.
            if (m_textRectangle != Rectangle.Empty)
            {
                DrawString(e.Graphics, m_textRectangleControl, this.Text, Font);
            }
        }

        private void DrawString(Graphics graphics, Rectangle rectangle, string text, Font font)
        {
            StringFormat stringFormat = new StringFormat();
            stringFormat.Trimming = StringTrimming.None;
            stringFormat.LineAlignment = StringAlignment.Center;
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.DisplayFormatControl | StringFormatFlags.NoWrap;

            // A new brush from ForeColor each paint, disposed right after drawing.
            SolidBrush brush = new SolidBrush(this.ForeColor);
            graphics.DrawString(text, font, brush, rectangle, stringFormat);
            brush.Dispose();
            stringFormat.Dispose();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Moves the text rectangle from parent into control coordinates, e.g. text at (50,30)
            // with the label at (40,20) draws at (10,10). It is refreshed only on a size change or
            // a new text rectangle, so moving the label alone does not update it.
            m_textRectangleControl = new Rectangle(m_textRectangle.X - this.Location.X, m_textRectangle.Y - this.Location.Y, m_textRectangle.Width, m_textRectangle.Height);
        }

        private void ApplyTextCasing()
        {
            // A null text is left as is; casing values other than LOWER and UPPER leave the text
            // unchanged.
            if (m_text == null) return;

            switch (m_textCasing)
            {
                case TextCasing.LOWER:
                    m_text = m_text.ToLower();
                    break;
                case TextCasing.UPPER:
                    m_text = m_text.ToUpper();
                    break;
            }
        }

    }
}
