using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalvazo.OutputWindow
{
    /// <summary>
    /// Debug trace. Lines go nowhere until ShowDebugOutput is turned on (the -debugwindow
    /// argument); from then on they are shown in an output window. Any thread may write.
    /// </summary>
    public class DebugOutput
    {
        private static readonly object s_lock = new object();
        private static Form s_window;
        private static TextBox s_text;

        /// <summary>
        /// Setting true opens the output window (call it on the UI thread); false closes it.
        /// </summary>
        public static bool ShowDebugOutput
        {
            set
            {
                lock (s_lock)
                {
                    if (value && s_window == null)
                    {
                        s_text = new TextBox();
                        s_text.Multiline = true;
                        s_text.ReadOnly = true;
                        s_text.ScrollBars = ScrollBars.Both;
                        s_text.WordWrap = false;
                        s_text.Dock = DockStyle.Fill;
                        s_window = new Form();
                        s_window.Text = "Debug Output";
                        s_window.Size = new Size(500, 300);
                        s_window.StartPosition = FormStartPosition.Manual;
                        s_window.Location = new Point(0, 0);
                        s_window.Controls.Add(s_text);
                        s_window.FormClosed += delegate { lock (s_lock) { s_window = null; s_text = null; } };
                        s_window.Show();
                    }
                    else if (!value && s_window != null)
                    {
                        s_window.Close();
                    }
                }
            }
        }

        public void WriteLine(string msg)
        {
            TextBox text;
            lock (s_lock) { text = s_text; }
            if (text == null || !text.IsHandleCreated) return;
            string line = DateTime.Now.ToString("HH:mm:ss.fff ") + msg + Environment.NewLine;
            try
            {
                text.BeginInvoke((MethodInvoker)delegate { if (!text.IsDisposed) text.AppendText(line); });
            }
            catch (InvalidOperationException)
            {
                // The window closed while the line was on its way.
            }
        }
    }
}
