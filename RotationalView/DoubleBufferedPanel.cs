/*
 * A UserControl with double buffering on, to reduce flicker.
 */
using System.Windows.Forms;

namespace RotationalView
{
    class DoubleBufferedPanel : UserControl
    {
        public DoubleBufferedPanel()
        {
            DoubleBuffered = true;
        }
    }
}
