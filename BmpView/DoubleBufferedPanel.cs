/*
 * Panel with double buffering on, to reduce flicker when painting.
 */
using System.Windows.Forms;

namespace BmpView
{
  internal class DoubleBufferedPanel : Panel
  {
    public DoubleBufferedPanel()
    {
      DoubleBuffered = true;
    }
  }
}
