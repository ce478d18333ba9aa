using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using TorvavoPaint;

namespace Zalvazo.Menu
{
    /// <summary>
    /// Context menu with the editor's toolbar colours: a gradient from UIColors.ToolStripLight
    /// to UIColors.ToolStripDark behind the items.
    /// </summary>
    public class ColouredMenuStrip : ContextMenuStrip
    {
        public ColouredMenuStrip()
        {
            this.Renderer = new ColouredMenuRenderer();
        }

        private class ColouredMenuRenderer : ToolStripProfessionalRenderer
        {
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                using (Brush brush = new LinearGradientBrush(e.ToolStrip.ClientRectangle, UIColors.ToolStripLight, UIColors.ToolStripDark, 270f, true))
                {
                    e.Graphics.FillRectangle(brush, e.AffectedBounds);
                }
            }
        }
    }
}
