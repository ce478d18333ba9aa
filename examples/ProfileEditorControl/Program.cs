using System;
using System.Windows.Forms;

namespace ProfileEditorControlExample
{
    // The editor control in a window of its own: it fills the window and is asked before the
    // window closes.
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form window = new Form();
            window.Text = "Profile Editor Control";
            window.ClientSize = new System.Drawing.Size(800, 600);

            Zalvazo.ProfileEditor_Control.MainForm editor = new Zalvazo.ProfileEditor_Control.MainForm();
            editor.Dock = DockStyle.Fill;
            window.Controls.Add(editor);

            window.FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                e.Cancel = !editor.AskForClose();
            };

            Application.Run(window);
        }
    }
}
