/*
 * Shows Windows Forms message boxes through one Show method that makes the right-to-left reading
 * and alignment flags follow the current user interface culture; the two shorter methods pass no
 * icon, the first button as default and no options.
 */
using System.Globalization;
using System.Windows.Forms;

namespace Zalvazo.MessageBox
{
    /// <summary>
    /// Message boxes that read right to left when the user interface language does, and left to
    /// right otherwise, whatever options the caller passed.
    /// </summary>
    public static class RtlAwareMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
        {
            // Both flags are set or cleared together, so a caller passing only RightAlign still
            // gets left-aligned text under a left-to-right culture.
            const MessageBoxOptions rtl = MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign;
            // The thread's UI culture is read on each call, so a language change applies from the
            // next box on.
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                options |= rtl;
            else
                options &= ~rtl;
            return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon, defaultButton, options);
        }

        public static DialogResult MessageBoxOK(string text, string caption)
        {
            return Show(null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);
        }

        public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons)
        {
            return Show(null, text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);
        }
    }
}
