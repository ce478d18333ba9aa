using System;
using System.Drawing;
using System.Windows.Forms;

namespace PInvoke
{
    /// <summary>
    /// Win32 window calls done on the WinForms control that owns the handle.
    /// </summary>
    public static class SafeNativeMethods
    {
        /// <summary>
        /// Moves the control, and sizes it unless SWP_NOSIZE is given. The z-order is never
        /// changed, as if SWP_NOZORDER were always given.
        /// </summary>
        public static void SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags)
        {
            Control control = Control.FromHandle(hWnd);

            if ((flags & UnsafeNativeMethods.SWP_NOSIZE) != 0)
            {
                control.Location = new Point(x, y);
            }
            else
            {
                control.Bounds = new Rectangle(x, y, cx, cy);
            }
        }
    }
}
