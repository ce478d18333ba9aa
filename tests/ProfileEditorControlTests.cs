using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using EditorControl = Zalvazo.ProfileEditor_Control.MainForm;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The editor control in a window, hosted as examples/ProfileEditorControl hosts it.
    /// </summary>
    public class ProfileEditorControlTests : IDisposable
    {
        // The editor tests' surroundings: a seed folder with the Generic Controller alone, no
        // device plugged in; their Dispose lets go of the closed control's device handlers.
        readonly EditorTests surroundings = new EditorTests();
        readonly string folder = Path.Combine(Path.GetTempPath(), "controltests-" + Guid.NewGuid().ToString("N"));
        readonly Form window = new Form();
        readonly EditorControl editor = new EditorControl();

        public ProfileEditorControlTests()
        {
            Directory.CreateDirectory(folder);
            editor.Dock = DockStyle.Fill;
            window.Controls.Add(editor);
            window.FormClosing += delegate(object sender, FormClosingEventArgs e) { e.Cancel = !editor.AskForClose(); };
        }

        public void Dispose()
        {
            if (!window.IsDisposed) EditorTests.Answer(() => window.Close(), EditorTests.Click("No"));
            surroundings.Dispose();
            Directory.Delete(folder, true);
        }

        T Field<T>(string name)
        {
            return (T)EditorTests.Get(editor, name);
        }

        [Fact]
        public void AControlWhoseSeedsFailToLoadTakesALanguageChangeAndCloses()
        {
            // The seed folder cannot be made: the data folder is a file.
            File.WriteAllText(Path.Combine(folder, "file"), "");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "file"));
            window.Show();
            EditorTests.Pump(200);
            // What the language registry calls when the user picks a language.
            typeof(EditorControl).GetMethod("Instance_Mutating", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { null, EventArgs.Empty });
            window.Close();
            Assert.True(window.IsDisposed);
        }

        [Fact]
        public void SaveAsFromTheToolbarWritesTheProfileAndClosingAsksAboutChanges()
        {
            window.Show();
            Assert.True(EditorTests.PumpUntil(() => Field<ProfileDoc>("docProfile") != null));
            Assert.Equal("3cde3379-47bb-4002-83d6-702b20a5e680", Field<ProfileDoc>("docProfile").CurrentController.Guid.ToString());
            // The seed's view asks for the toolbar.
            Assert.True(EditorTests.PumpUntil(() => Field<ToolStrip>("m_toolStrip").Visible));
            string path = Path.Combine(folder, "race.pr0");
            EditorTests.Answer(() => Field<ToolStripMenuItem>("m_toolStripMenuItemSaveAs").PerformClick(), EditorTests.Choose(path));
            Assert.Contains("[profile name=race", File.ReadAllText(path));

            Field<ProfileDoc>("docProfile").SetDirty();
            Assert.Contains("Do you want to save the changes to " + path + "?", Assert.Single(EditorTests.Answer(() => window.Close(), EditorTests.Click("Cancel"))));
            Assert.True(window.Visible);
            EditorTests.Answer(() => window.Close(), EditorTests.Click("No"));
            Assert.True(window.IsDisposed);
        }
    }
}
