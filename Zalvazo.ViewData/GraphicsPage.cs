/*
 * Double-buffers drawing: the caller draws into an off-screen bitmap, and the result is copied to
 * the real Graphics in one call. The calls must come in this order: construct with the target
 * Graphics and area, call StartPaint, and go on only if it returns true. Then draw through
 * graphics using rectangle, which starts at 0,0, call FinishPaint, and finally call Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;

namespace Zalvazo.ViewData
{
    public class GraphicsPage : IDisposable
    {
        private Graphics origGfx = null;
        private Bitmap buffer;
        private Graphics grafx;
        private Rectangle origRect = Rectangle.Empty;
        private Rectangle gfxRect;

        public Rectangle rectangle
        {
            get
            {
                return gfxRect;
            }
        }

        public Graphics graphics
        {
            get
            {
                return grafx;
            }
        }

        public GraphicsPage(Graphics graphics, Rectangle rectangle)
        {
            origGfx = graphics;
            origRect = rectangle;
        }

        public bool StartPaint()
        {

            /* This prevents crashing, but still not proper
             */
            if (origRect == Rectangle.Empty)
            {
                // Creating a Bitmap with a zero or negative width or height throws, so such an
                // area returns false instead and leaves graphics null.
                return false;
            }
            if (origRect.Height <= 0)
            {
                return false;
            }
            if (origRect.Width <= 0)
            {
                return false;
            }

            buffer = new Bitmap(origRect.Width, origRect.Height);
            grafx = Graphics.FromImage(buffer);
            // For an area at (10, 20) sized 100 by 50, the buffer is 100 by 50 and this rectangle
            // is (0, 0, 100, 50). FinishPaint then maps it back onto the original area at (10,
            // 20).
            gfxRect = new Rectangle(0, 0, origRect.Width, origRect.Height);
            return true;
        }

        public void FinishPaint()
        {
            // Copies the whole buffer into the original area at pixel scale. This relies on
            // StartPaint having returned true, since buffer is null otherwise.
            origGfx.DrawImage(buffer, origRect, gfxRect, GraphicsUnit.Pixel);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Graphics made from the bitmap is disposed, then the bitmap.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The caller's Graphics is never disposed here and stays owned by the caller.
            if (!disposed)
            {
                if (grafx != null)
                {
                    grafx.Dispose();
                }
                if (buffer != null)
                {
                    buffer.Dispose();
                }
                disposed = true;
            }
        }

        private bool disposed = false;
    }
}
