/*
 * A FlatButton tied to a Shift. It shows the Shift's Name as its text on every paint and draws
 * pressed while selected.
 */
using BraveRia.Schema;
using BraveRia.Schema.SD;
using NorvaDor;
using System.Windows.Forms.VisualStyles;

namespace RotationalView
{
    class FlatButtonShift : FlatButton
    {
        private Shift m_shift;
        private bool m_selected;
        public Shift shiftState { get { return m_shift; } set { m_shift = value; } }

        public bool selected
        {
            get
            {
                return m_selected;
            }

            set
            {
                // Selecting forces the pressed look for the normal, default and hot states; a
                // repaint is requested only when the selection actually changes.
                drawStateNormal = (value) ? PushButtonState.Pressed : PushButtonState.Normal;
                drawStateDefault = (value) ? PushButtonState.Pressed : PushButtonState.Default;
                drawStateHot = (value) ? PushButtonState.Pressed : PushButtonState.Hot;
                if (m_selected != value)
                {
                    Invalidate();
                }

                m_selected = value;
            }
        }

        public FlatButtonShift()
        {
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            // With no Shift, the existing textOnButton is kept.
            if (m_shift != null)
            {
                this.textOnButton = m_shift.Name;
            }

            base.OnPaint(pe);
        }
    }
}
