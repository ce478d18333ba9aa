using System;
using System.Windows.Forms;

namespace ProfileEditor
{
    /// <summary>
    /// Shows rich text but drops cursor and hit-test messages, so the mouse cannot place a caret or
    /// make a selection.
    /// </summary>
    class ViewOnlyRichTextBox : RichTextBox
    {
        private const Int32 WM_SETFOCUS = 0x0007;
        private const Int32 WM_KILLFOCUS = 0x0008;
        private const Int32 WM_SETCURSOR = 0x0020;  // focus (not completely necessary but works better with next one
        private const Int32 WM_NCHITTEST = 0x0084;  // mouse hittest (messes with selection otherwise)

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // Dropping this keeps the cursor from changing over the box.
                case WM_SETCURSOR:
                    break;

                // Dropping hit tests stops mouse clicks and drags from reaching the text, which
                // would otherwise start a selection.
                case WM_NCHITTEST:
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }
    }

}
