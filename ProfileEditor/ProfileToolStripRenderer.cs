/*
 * Paints tool strips with a gradient between two app colors, or with a flat window-colored fill
 * and a dark outline when the strip has a connected area, as a drop-down joined to its owner item
 * does. Item text keeps its mnemonic underlines visible. The window brush is cached on first
 * background paint, while the gradient brush is created and disposed within each paint call.
 */
namespace ProfileEditor
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    public class ProfileToolStripRenderer : ToolStripSystemRenderer, IDisposable
    {
        private bool disposed;
        private Brush backgroundBrush;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // SystemBrushes.Window is a shared system brush, so it must not be disposed here.
                if ((this.backgroundBrush != null) && (this.backgroundBrush != SystemBrushes.Window))
                {
                    this.backgroundBrush.Dispose();
                }
                this.disposed = true;
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if ((e.TextFormat & TextFormatFlags.HidePrefix) > TextFormatFlags.Default)
            {
                // XOR clears HidePrefix so "&" mnemonics show as underlines; the check above keeps
                // XOR from ever setting the flag.
                e.TextFormat ^= TextFormatFlags.HidePrefix;
            }
            base.OnRenderItemText(e);
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            base.OnRenderToolStripBackground(e);
            if (this.backgroundBrush == null)
            {
                this.backgroundBrush = SystemBrushes.Window;
            }
            if (e.ConnectedArea == System.Drawing.Rectangle.Empty)
            {
                // The cached brush is held aside and restored afterward, so the field never keeps
                // a disposed brush.
                Brush backgroundBrush = this.backgroundBrush;
                // The gradient spans the whole client rectangle, so a partial repaint of
                // AffectedBounds matches the full fill.
                this.backgroundBrush = new LinearGradientBrush(e.ToolStrip.ClientRectangle, TorvavoPaint.UIColors.ToolStripLight, TorvavoPaint.UIColors.ToolStripDark, 270f, true);
                e.Graphics.FillRectangle(this.backgroundBrush, e.AffectedBounds);
                this.backgroundBrush.Dispose();
                this.backgroundBrush = backgroundBrush;
            }
            else
            {
                e.Graphics.FillRectangle(this.backgroundBrush, e.AffectedBounds);
            }
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            if (e.ConnectedArea != System.Drawing.Rectangle.Empty)
            {
                // DrawRectangle covers the pixel at X+Width, so subtracting one keeps the outline
                // inside the affected bounds.
                e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, e.AffectedBounds.X, e.AffectedBounds.Y, e.AffectedBounds.Width - 1, e.AffectedBounds.Height - 1);
            }
        }
    }
}
