/*
 * Drives the editor's main window inside the test process. The constructor points the device,
 * documents and data folders into a temporary folder through environment variables and copies
 * Default.seed in as the only seed. It also turns the startup page off in the editor's registry
 * key, remembering the old setting. Dispose closes any open window and discards its changes,
 * clears the shared device list's handlers, and restores the registry, the environment and the
 * file system. Pump and PumpUntil keep window messages flowing while waiting. Answer handles
 * dialogs with a timer, and Click, Choose, Get and Field reach controls and private members. The
 * last test instead starts a separate editor process and looks for its window title.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SDFolders;
using Xunit;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The editor's jobs, driven through MainForm as Program.Main starts it: toolbar clicks, and
    /// answers given to the dialogs they open.
    /// </summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// A key under the current user that holds the editor's settings; the tests use
        /// ShowStartupPage and the window size.
        /// </summary>
        const string SettingsKey = "Software\\Zalvazo\\ProfileEditor";
        /// <summary>
        /// A simulated pad with eight buttons. Its balias is the guid the start test expects on the
        /// current controller, and plugging it enables the Profile and Test buttons.
        /// </summary>
        internal const string Pad = "balias 3cde3379-47bb-4002-83d6-702b20a5e680\nalias 0a1b2c3d-4e5f-4061-8273-94a5b6c7d8e9\nbutton 9 1 8\ninput\n";

        internal readonly string folder = Path.Combine(Path.GetTempPath(), "editortests-" + Guid.NewGuid().ToString("N"));
        readonly Dictionary<string, string> savedEnvironment = new Dictionary<string, string>();
        /// <summary>
        /// The startup-page value found before the test, or null when there was none, in which case
        /// Dispose deletes the value.
        /// </summary>
        readonly object savedTips;
        internal MainForm form;

        public EditorTests()
        {
            // Only the devices folder is made here; the seed folder is made below through Folders,
            // which already reads the new data variable.
            Directory.CreateDirectory(Path.Combine(folder, "devices"));
            foreach (var variable in new[] { new[] { "SIMULATED_DEVICES", "devices" }, new[] { "XDG_DOCUMENTS_DIR", "documents" }, new[] { "XDG_DATA_HOME", "data" } })
            {
                savedEnvironment[variable[0]] = Environment.GetEnvironmentVariable(variable[0]);
                Environment.SetEnvironmentVariable(variable[0], Path.Combine(folder, variable[1]));
            }
            // The Generic Controller alone, so that it is the device type the editor starts on.
            Directory.CreateDirectory(Folders.LocalSeed);
            // Default.seed is taken from the data folder beside the test binaries.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Default.seed"), Path.Combine(Folders.LocalSeed, "Default.seed"));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                savedTips = key.GetValue("ShowStartupPage");
                // 0 keeps the startup page from opening, so tests that do not expect it see no
                // extra window in Answer.
                key.SetValue("ShowStartupPage", 0);
            }
        }

        public void Dispose()
        {
            // A window with unsaved changes asks before closing; No discards them. Tests that
            // already closed the window skip this.
            if (form != null && !form.IsDisposed) Answer(() => form.Close(), Click("No"));
            // One program runs one window; the device list is shared, so the closed windows'
            // handlers go with them.
            foreach (string name in new[] { "OnDeviceAdded", "OnDeviceRemoved" })
                typeof(SaiDevice.DeviceList).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Zalvazo.DeviceSeeds.Seeds.Instance.DeviceList, null);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                // Deletes the value when none existed before, so the registry ends as it began.
                if (savedTips == null) key.DeleteValue("ShowStartupPage", false); else key.SetValue("ShowStartupPage", savedTips);
            }
            foreach (var variable in savedEnvironment) Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Builds and shows the main window with the given arguments, then pumps 200 ms so its
        /// start-up work runs before the test goes on.
        /// </summary>
        internal void Start(params string[] args)
        {
            form = new MainForm(args);
            form.Show();
            Pump(200);
        }

        /// <summary>
        /// Reads a non-public instance field declared on MainForm itself; a wrong name makes
        /// GetField return null, and the call then fails.
        /// </summary>
        internal T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        internal ProfileDoc Doc { get { return Field<ProfileDoc>("docProfile"); } }

        internal static void Pump(int milliseconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Sleeping 10 ms between DoEvents calls keeps the loop from spinning while timers and
            // events come in.
            while (clock.ElapsedMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(10); }
        }

        /// <summary>
        /// done is checked once more after the loop and its result returned, so a condition met
        /// right at the deadline still counts, and callers assert on the result.
        /// </summary>
        internal static bool PumpUntil(Func<bool> done, int milliseconds = 5000)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < milliseconds) { Application.DoEvents(); Thread.Sleep(10); }
            return done();
        }

        /// <summary>
        /// Runs act; each window that opens meanwhile gets the next answer. Returns the type and
        /// text of each window that opened.
        /// </summary>
        internal static List<string> Answer(Action act, params Action<Form>[] answers)
        {
            List<string> opened = new List<string>();
            // Windows already open are marked as known, so they are never answered, and
            // HashSet.Add returning false keeps each window from being answered twice.
            HashSet<Form> known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            // A Windows Forms timer ticks on the window thread, including inside a modal dialog's
            // message loop, so answers run while act is still blocked in ShowDialog.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form window in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Hidden windows and the main window are ignored; each new window is handled
                    // once.
                    if (!window.Visible || window is MainForm || !known.Add(window)) continue;
                    opened.Add(window.GetType().Name + ": " + window.Text + " " + string.Join(" ", Texts(window)));
                    // The nth new window gets answers[n-1], and any window beyond the answers is
                    // closed. With Click("Yes") and Choose(path), the save prompt gets Yes, the
                    // file dialog gets the path, and the count is 2.
                    if (opened.Count <= answers.Length) answers[opened.Count - 1](window); else window.Close();
                }
            };
            timer.Start();
            // Pumps 300 ms after act returns so that windows opened late are still answered before
            // the timer is disposed.
            try { act(); Pump(300); }
            finally { timer.Dispose(); }
            return opened;
        }

        /// <summary>
        /// Depth first, each control before its children.
        /// </summary>
        internal static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child)) yield return grandChild;
            }
        }

        /// <summary>
        /// The window's texts; a message box keeps its message in a field of its own.
        /// </summary>
        static IEnumerable<string> Texts(Form window)
        {
            // Label and TextBox texts are followed by the values of the window type's non-public
            // string fields, which is where a message box keeps its message.
            return All(window).Where(c => c is Label || c is TextBox).Select(c => c.Text).Concat(window.GetType()
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(window)));
        }

        /// <summary>
        /// A field or property of any visibility, declared by the object's class or a base.
        /// </summary>
        internal static object Get(object target, string name)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            // Walks up through the base types because GetField and GetProperty on a derived type
            // do not return a base class's private members. At each level a field is tried before
            // a property.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, all);
                if (field != null) return field.GetValue(target);
                PropertyInfo property = type.GetProperty(name, all);
                if (property != null) return property.GetValue(target, null);
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }

        /// <summary>
        /// Chooses the device type of this name in the editor's seed combo.
        /// </summary>
        internal static void ChooseSeed(Form form, string name)
        {
            ToolStripComboBox seeds = (ToolStripComboBox)Get(form, "m_toolStripCombo");
            // IndexOf gives -1 for a name not in the list.
            seeds.SelectedIndex = seeds.Items.Cast<object>().Select(s => s.ToString()).ToList().IndexOf(name);
        }

        /// <summary>
        /// The context menus open now (found through Mono's list of tool strips).
        /// </summary>
        internal static List<ContextMenuStrip> OpenMenus()
        {
            // Reads Mono's private static list of weak references to tool strips; entries whose
            // target is gone or is not a context menu are dropped by OfType.
            IEnumerable<WeakReference> strips = (IEnumerable<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return strips.Select(s => s.Target).OfType<ContextMenuStrip>().Where(m => m.Visible).ToList();
        }

        internal static Action<Form> Click(string button)
        {
            // Ampersands are removed so that a button shown as &Yes matches "Yes". First throws
            // when no button has that text.
            return window => All(window).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        }

        /// <summary>
        /// Types the path into a file dialog's name box and presses its Open or Save button.
        /// </summary>
        internal static Action<Form> Choose(string path)
        {
            return window =>
            {
                // The dialog's name box is taken to be the combo box that has the focus when the
                // dialog opens.
                All(window).OfType<ComboBox>().First(c => c.Focused || c.ContainsFocus).Text = path;
                All(window).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open" || b.Text.Replace("&", "") == "Save").PerformClick();
            };
        }

        internal string NewProfilePath(string name)
        {
            // Profiles are written into the test folder, which Dispose deletes.
            return Path.Combine(folder, name + ".pr0");
        }

        [Fact]
        public void StartShowsTheSeedsAndRestoresTheWindow()
        {
            // Width and height are stored before Start so the window's restored size can be
            // checked.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue("WindowWidth", 700);
                key.SetValue("WindowHeight", 500);
            }
            Start();
            ToolStripComboBox seeds = Field<ToolStripComboBox>("m_toolStripCombo");
            Assert.Contains("Generic Controller", seeds.Items.Cast<object>().Select(s => s.ToString()));
            Assert.Equal("Generic Controller", seeds.SelectedItem.ToString());
            Assert.Equal("Untitled - Generic Controller - Profile Editor", form.Text);
            Assert.Equal(700, form.Width);
            Assert.Equal("3cde3379-47bb-4002-83d6-702b20a5e680", Doc.CurrentController.Guid.ToString());
            // With no device plugged in, the Profile button starts disabled.
            Assert.False(Field<ToolStripButton>("m_toolStripButtonPr0file").Enabled);
        }

        [Fact]
        public void SeedsThatFailToLoadCloseTheWindowQuietly()
        {
            // The seed folder cannot be made: the data folder is a file.
            File.WriteAllText(Path.Combine(folder, "file"), "");
            // The data variable now names a file, so the seed folder cannot be made; Dispose still
            // restores the original value.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "file"));
            Start();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void TipsShowAtStartWhileTheirSettingIsOnAndFromTheMenu()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey)) key.SetValue("ShowStartupPage", 1);
            // The startup page is answered by clearing its check box and pressing OK. The next
            // start then shows no window, which shows the setting was saved.
            List<string> opened = Answer(() => Start(), window => { All(window).OfType<CheckBox>().Single().Checked = false; Click("OK")(window); });
            Assert.StartsWith("StartupPage", Assert.Single(opened));
            // Closing here asks nothing because the profile has no unsaved changes.
            Assert.Empty(Answer(() => { form.Close(); Start(); }));
            opened = Answer(() => Field<ToolStripMenuItem>("displayTipsAtStartToolStripMenuItem").PerformClick(), Click("OK"));
            Assert.StartsWith("StartupPage", Assert.Single(opened));
        }

        [Fact]
        public void NewAsksToSaveChangesAndFollowsTheAnswer()
        {
            Start();
            ToolStripButton newButton = Field<ToolStripButton>("m_toolStripButtonNew");
            object profile = Doc.CurrentProfile;
            Doc.SetDirty();
            // Cancel keeps the same profile and its unsaved state; No replaces it with a clean
            // one.
            Assert.Contains("Do you want to save the changes to Untitled?", Answer(() => newButton.PerformClick(), Click("Cancel")).Single());
            Assert.Same(profile, Doc.CurrentProfile);
            Assert.True(Doc.IsDirty);

            Answer(() => newButton.PerformClick(), Click("No"));
            Assert.NotSame(profile, Doc.CurrentProfile);
            Assert.False(Doc.IsDirty);

            Doc.SetDirty();
            string path = NewProfilePath("kept");
            // Yes opens a save dialog as a second window. The file is written and the title goes
            // back to Untitled, because a new profile follows the save.
            Assert.Equal(2, Answer(() => newButton.PerformClick(), Click("Yes"), Choose(path)).Count);
            Assert.True(File.Exists(path));
            Assert.Equal("Untitled - Generic Controller - Profile Editor", form.Text);
        }

        [Fact]
        public void SaveAsWritesTheProfileAndTheTitleFollowsTheFile()
        {
            Start();
            string path = NewProfilePath("race");
            // After Save As the title takes the file's name, and the file starts with a profile
            // element named after it.
            Answer(() => Field<ToolStripMenuItem>("m_toolStripMenuItemSaveAs").PerformClick(), Choose(path));
            Assert.Equal("race - Generic Controller - Profile Editor", form.Text);
            Assert.Contains("[profile name=race", File.ReadAllText(path));

            Doc.SetDirty();
            File.Delete(path);
            // With a file name already known, Save writes straight to it with no dialog, even
            // after the file was deleted, and clears the unsaved flag.
            Assert.Empty(Answer(() => Field<ToolStripSplitButton>("m_toolStripButtonSave").PerformButtonClick()));
            Assert.True(File.Exists(path));
            Assert.False(Doc.IsDirty);
        }

        [Fact]
        public void OpenReadsTheChosenProfileAndSaysWhenItCannot()
        {
            // sample.pr0 sits in the data folder beside the test assembly; the bad profile holds
            // an unknown tag.
            string sample = Path.Combine(Path.GetDirectoryName(typeof(EditorTests).Assembly.Location), "data", "sample.pr0");
            string bad = NewProfilePath("bad");
            File.WriteAllText(bad, "[profile [bogus]]");
            Start();
            Answer(() => Field<ToolStripButton>("m_toolStripButtonOpen").PerformClick(), Choose(sample));
            Assert.Equal("Sample Profile - Generic Controller - Profile Editor", form.Text);
            object profile = Doc.CurrentProfile;

            // The file dialog is the first window and the error message the second, so the message
            // is found at index 1; the old profile stays loaded.
            List<string> opened = Answer(() => Field<ToolStripButton>("m_toolStripButtonOpen").PerformClick(), Choose(bad), Click("OK"));
            Assert.Contains("The profile could not be opened.", opened[1]);
            Assert.Same(profile, Doc.CurrentProfile);
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksAndCancelKeepsTheWindow()
        {
            Start();
            Doc.SetDirty();
            // Cancel stops the close, so the window is neither disposed nor hidden.
            Answer(() => form.Close(), Click("Cancel"));
            Assert.False(form.IsDisposed);
            Assert.True(form.Visible);
            Answer(() => form.Close(), Click("No"));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void HelpAboutAndPrintOpenTheirWindows()
        {
            Start();
            Assert.StartsWith("About: About Profile Editor", Answer(() => Field<ToolStripMenuItem>("m_toolStripMenuItemAbout").PerformClick(), Click("OK")).Single());
            // The manual ships in Manuals/ beside bin/, so Help finds it and says nothing.
            Assert.Empty(Answer(() => Field<ToolStripSplitButton>("m_toolStripButtonHelp").PerformButtonClick()));
            // Without an installed printer, Print asks nothing.
            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count == 0)
                Assert.Empty(Answer(() => Field<ToolStripButton>("m_toolStripButtonPrint").PerformClick()));
        }

        [Fact]
        public void DebugWindowShowsTheTrace()
        {
            // The option opens a Debug Output window next to the main one.
            Start("-debugwindow");
            try
            {
                Form window = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Debug Output");
                // The trace is written as the editor starts, so the test waits until the button
                // line appears in the window's text box.
                Assert.True(PumpUntil(() => All(window).OfType<TextBox>().Single().Text.Contains("ProfileDoc: NodeControl - 0) 0x90001 : Button 1")));
            }
            finally
            {
                // The flag is static, so it is turned off in finally to keep later tests from
                // opening the debug window.
                Zalvazo.OutputWindow.DebugOutput.ShowDebugOutput = false;
            }
        }

        [Fact]
        public void ProfileAndTestWorkWhileTheSeedsDeviceIsPluggedIn()
        {
            Start();
            ToolStripButton profileButton = Field<ToolStripButton>("m_toolStripButtonPr0file");
            ToolStripButton testButton = Field<ToolStripButton>("toolStripTestButton");
            // The .profile file beside the device file is where the active profile's path is
            // expected, as the test reads back below.
            string device = Path.Combine(folder, "devices", "pad.device"), active = Path.ChangeExtension(device, ".profile");
            File.WriteAllText(device + ".part", Pad);
            File.Move(device + ".part", device);
            // Both buttons become enabled once the plugged device is noticed through the message
            // loop.
            Assert.True(PumpUntil(() => profileButton.Enabled && testButton.Enabled));

            string path = NewProfilePath("race");
            Answer(() => profileButton.PerformClick(), Choose(path));
            Assert.Equal(path, File.ReadAllText(active));

            string tested = null;
            // While the Testing window is open, the device's active profile is some other file,
            // which must be gone after Stop Testing; the saved path is then active again.
            List<string> opened = Answer(() => testButton.PerformClick(), window => { tested = File.ReadAllText(active); Click("Stop Testing")(window); });
            Assert.StartsWith("Testing", opened.Single());
            Assert.NotEqual(path, tested);
            Assert.False(File.Exists(tested));
            Assert.Equal(path, File.ReadAllText(active));
            Assert.Equal("race - Generic Controller - Profile Editor", form.Text);

            // Unplugging the device disables both buttons again.
            File.Delete(device);
            Assert.True(PumpUntil(() => !profileButton.Enabled && !testButton.Enabled));
        }

        [Theory]
        [InlineData("")]
        [InlineData("-f")]
        public void ProfileNamedOnTheCommandLineOpensAtStart(string option)
        {
            string path = NewProfilePath("named");
            File.WriteAllText(path, "[profile name=FromCommandLine version=3]");
            // Runs the editor under mono as its own process. The option is joined to the path in a
            // single quoted argument, so -f takes the form -f followed directly by the path.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\" \"" + option + path + "\"");
            start.UseShellExecute = false;
            using (Process editor = Process.Start(start))
            {
                try
                {
                    // Up to 30 seconds, because a new process has to start; xwininfo prints window
                    // names in quotes.
                    Assert.True(PumpUntil(() => WindowNames().Contains("\"FromCommandLine - Generic Controller - Profile Editor\""), 30000));
                }
                finally
                {
                    // In finally, so the editor is killed even when its window never appears.
                    editor.Kill();
                }
            }
        }

        /// <summary>
        /// The names of the display's windows, as xwininfo lists them.
        /// </summary>
        static string WindowNames()
        {
            // -root -tree lists every window on the display with its name.
            ProcessStartInfo start = new ProcessStartInfo("xwininfo", "-root -tree");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process xwininfo = Process.Start(start))
            {
                string names = xwininfo.StandardOutput.ReadToEnd();
                // The output is read to the end before waiting, so a full output pipe cannot keep
                // the process from exiting.
                xwininfo.WaitForExit();
                return names;
            }
        }
    }
}
