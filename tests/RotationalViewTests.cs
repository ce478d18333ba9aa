/*
 * Drives the rotational view inside the running editor, reaching its private fields and handlers
 * by reflection. The constructor copies the example stick's seed and the throttle quadrant's seed
 * into the seed folder EditorTests sets up. It clears the registry value that remembers the
 * stick's last view, opens MainForm, chooses the stick and keeps the first two views. Dispose
 * closes the form, answering No to a save question, puts the registry value back and then disposes
 * EditorTests. RotationalSkinTests loads RotationalView.dll on its own and gives it the example
 * skin with one XML element stripped, to check each refusal message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using BraveRia.Schema.SD;
using Microsoft.Win32;
using SDFolders;
using Zalvazo.CustomArgs;
using Zalvazo.Exceptions;
using Zalvazo.Interfaces;
using Zalvazo.Views;
using Xunit;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The rotational view's jobs in the running editor, with the example stick chosen in the seed
    /// combo: its plug-in (examples/RotationalView) loads RotationalView.dll and GridPlusView.dll.
    /// The view's buttons and picture are driven through their own click and mouse handlers.
    /// </summary>
    public class RotationalViewTests : IDisposable
    {
        /// <summary>
        /// This is the per-user key where the editor remembers the last view shown for each seed,
        /// with one value named by each seed id.
        /// </summary>
        const string ViewsKey = "Software\\Zalvazo\\ProfileEditor\\Views";
        /// <summary>
        /// The stick seed's id, used as the registry value name and as the balias line of the
        /// simulated device file.
        /// </summary>
        const string Stick = "ab79d363-0a29-4c62-8570-cb118a7bbdf4";
        /// <summary>
        /// The hid of the hot spot whose cell and commands the hover, shift and save tests read.
        /// </summary>
        const int Trigger = 0x00090001;

        // The editor tests' setting: own seed, device and document folders, no tips at start.
        readonly EditorTests editor = new EditorTests();
        /// <summary>
        /// This stays null when the stick had no remembered view, and Dispose then deletes the
        /// value instead of writing it back.
        /// </summary>
        readonly object savedView;
        readonly MainForm form;
        readonly IProfileView view, grid;

        public RotationalViewTests()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "RotationalExample.seed"), Path.Combine(Folders.LocalSeed, "RotationalExample.seed"));
            // The throttle quadrant gives a second device type to switch to.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "ThrottleQuadrant", "ThrottleQuadrant.seed"), Path.Combine(Folders.LocalSeed, "ThrottleQuadrant.seed"));
            // The editor shows the view last shown for the seed; these tests start on the first.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ViewsKey))
            {
                savedView = key.GetValue(Stick);
                // Passing false means a missing value raises no error.
                key.DeleteValue(Stick, false);
            }
            // No arguments are passed, so no profile file is opened at start.
            form = new MainForm(new string[0]);
            form.Show();
            // The form is given time to load its seeds before one is chosen from the combo.
            EditorTests.Pump(200);
            ChooseSeed("Rotational Example Stick");
            // These are read once, so after a change of device type they still point at the
            // stick's old views.
            view = (IProfileView)Views[0];
            grid = (IProfileView)Views[1];
        }

        public void Dispose()
        {
            // No discards any changes a test left unsaved, so the form can close.
            if (!form.IsDisposed) EditorTests.Answer(() => form.Close(), EditorTests.Click("No"));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ViewsKey))
            {
                if (savedView == null) key.DeleteValue(Stick, false); else key.SetValue(Stick, savedView);
            }
            // EditorTests is disposed last, after the form is closed and the registry is restored.
            editor.Dispose();
        }

        void ChooseSeed(string name)
        {
            EditorTests.ChooseSeed(form, name);
            // The pump lets the view switch that the combo starts finish.
            EditorTests.Pump(200);
        }

        /// <summary>
        /// The views the editor shows now; a change of device type makes new ones.
        /// </summary>
        IList Views { get { return (IList)EditorTests.Get(EditorTests.Get(form, "ManagerView"), "m_views"); } }

        /// <summary>
        /// Finds an instance method by name whether public or not and invokes it. It is internal so
        /// that RotationalSkinTests can use it too.
        /// </summary>
        internal static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// Clicks one of the view's buttons (FlatButton fields of the view).
        /// </summary>
        void Press(string button)
        {
            // Invokes the protected OnClick handler directly, with no mouse event involved.
            Call(EditorTests.Get(view, button), "OnClick", EventArgs.Empty);
        }

        Control Picture { get { return (Control)EditorTests.Get(view, "BmpPanel"); } }

        void Mouse(string handler, MouseButtons buttons, int x, int y)
        {
            // Gives a single click count and a wheel delta of zero.
            Call(Picture, handler, new MouseEventArgs(buttons, 1, x, y, 0));
        }

        /// <summary>
        /// The index of the image the picture now shows.
        /// </summary>
        int Rotation { get { return (int)EditorTests.Get(view, "m_rotation"); } }

        /// <summary>
        /// The timer runs only while the picture is turning toward a target.
        /// </summary>
        bool Turning { get { return ((System.Windows.Forms.Timer)EditorTests.Get(view, "m_timer")).Enabled; } }

        /// <summary>
        /// The control's hot spot on the front page (page 0).
        /// </summary>
        object HotSpot(int hid)
        {
            // Page 0 of m_activeImage holds the front image's hot spots.
            object front = ((IDictionary)EditorTests.Get(view, "m_activeImage"))[0];
            // Single fails the test if the hid is missing or appears twice on that page.
            return ((IEnumerable)EditorTests.Get(front, "activeSection")).Cast<object>().Single(s => (int)EditorTests.Get(s, "hid") == hid);
        }

        string Shown(object hotSpot)
        {
            // Gives the name of the shift whose command the hot spot's cell is showing.
            return ((Shift)EditorTests.Get(EditorTests.Get(hotSpot, "cellData"), "CurrentDisplayedShift")).Name;
        }

        [Fact]
        public void ChoosingTheExampleOpensTheViewAndHidesTheEditorsToolbar()
        {
            Assert.Equal("Rotational View", view.ViewName);
            Assert.Equal("GridPlusView", grid.Id);
            Assert.True(view.Visible);
            Assert.False(grid.Visible);
            Assert.Equal(new Size(32, 32), view.ViewIcon.Size);
            // This is the example skin's background picture.
            Assert.Equal(new Size(760, 480), Picture.BackgroundImage.Size);
            // The editor's own toolbar stays hidden while this view is shown.
            Assert.False(((ToolStrip)EditorTests.Get(form, "m_toolStrip")).Visible);
        }

        [Fact]
        public void ThePictureTurnsWithTheViewIconsAndByDragging()
        {
            // This is the view button for page 3.
            object side = ((IEnumerable)EditorTests.Get(view, "m_viewButtons")).Cast<object>().Single(b => (int)EditorTests.Get(b, "page") == 3);
            Call(side, "OnClick", EventArgs.Empty);
            // It turns on the UI thread alone, so not while that thread is busy.
            Thread.Sleep(200);
            // No messages were pumped during the sleep, so the picture has not moved yet.
            Assert.Equal(0, Rotation);
            // It ends on 3 with the timer stopped.
            Assert.True(EditorTests.PumpUntil(() => Rotation == 3 && !Turning));

            // Dragging with the right button turns one image per 10 pixels, up when leftwards.
            Mouse("OnMouseMove", MouseButtons.None, 400, 300);
            // The press lands at the point of the last move, so the drag starts from rotation 3.
            Mouse("OnMouseDown", MouseButtons.Right, 400, 300);
            // This moves 45 pixels left, which gives 4 steps of 10 with the remainder dropped: 3 +
            // 4 = 7.
            Mouse("OnMouseMove", MouseButtons.Right, 355, 300);
            Assert.Equal(7, Rotation);
            // Released, it settles on the nearest page that has a view icon.
            Mouse("OnMouseUp", MouseButtons.Right, 355, 300);
            // Rotation 7 has no view icon, so the timer turns the picture back to 6.
            Assert.True(EditorTests.PumpUntil(() => Rotation == 6 && !Turning));
        }

        [Fact]
        public void HoveringAHotSpotShowsTheControlsCommandInTheCurrentShift()
        {
            object trigger = HotSpot(Trigger);
            Rectangle spot = (Rectangle)EditorTests.Get(trigger, "hitRectange");
            // The pointer lands 20 pixels inside the hot spot's hit rectangle.
            Mouse("OnMouseMove", MouseButtons.None, spot.X + 20, spot.Y + 20);
            // The cell shows up only after messages are pumped.
            Assert.True(EditorTests.PumpUntil(() => (bool)EditorTests.Get(trigger, "cellDataVisible")));
            Assert.Equal("Normal", Shown(trigger));
            // In the Normal shift the trigger's command is Fire.
            Assert.Equal("Fire", Call(view, "GetCommandName", Trigger));
        }

        [Fact]
        public void TheShiftButtonsChangeTheShiftInEveryView()
        {
            // Hidden shift buttons are skipped; the example's two shifts leave two visible.
            List<object> buttons = ((IEnumerable)EditorTests.Get(view, "m_shiftButtons")).Cast<object>().Where(b => ((Control)b).Visible).ToList();
            Assert.Equal(new[] { "Normal", "Shifted" }, buttons.Select(b => (string)EditorTests.Get(b, "textOnButton")));
            Assert.True((bool)EditorTests.Get(buttons[0], "selected"));
            List<string> heard = new List<string>();
            ((IProfileEvents)EditorTests.Get(form, "ProfileEvents")).ShiftStateSelectionChange.Register(args => heard.Add(args.ShiftState.Name));
            // This hot spot's cell is closed before the shift changes, and its shown shift is
            // checked at the end.
            object closed = HotSpot(0x00090002);
            Call(EditorTests.Get(closed, "cellData"), "Close");

            // The shift change goes out through the editor's ProfileEvents, so every registered
            // view hears it once.
            Call(buttons[1], "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { "Shifted" }, heard);
            Assert.Equal("Shifted", ((Shift)EditorTests.Get(view, "m_shiftstate")).Name);
            Assert.False((bool)EditorTests.Get(buttons[0], "selected"));
            Assert.True((bool)EditorTests.Get(buttons[1], "selected"));
            Assert.Equal("Shifted", Shown(HotSpot(Trigger)));
            // In the Shifted shift the same trigger carries Missile.
            Assert.Equal("Missile", Call(view, "GetCommandName", Trigger));
            // The closed cell keeps the shift it showed before the change.
            Assert.Equal("Normal", Shown(closed));
        }

        [Fact]
        public void AClosedViewNoLongerFollowsTheEditor()
        {
            // The button is taken before the seed change, which makes new views and leaves this
            // one closed.
            Control viewsButton = (Control)EditorTests.Get(view, "m_viewsButton");
            ChooseSeed("Throttle Quadrant");
            ((IProfileEvents)EditorTests.Get(form, "ProfileEvents")).ViewButtonActivatedChanged.Broadcast(new ViewButtonActivatedChanged(false));
            // The false broadcast came after the seed change, and it leaves the closed view's
            // button enabled.
            Assert.True(viewsButton.Enabled);
        }

        [Fact]
        public void ThePicturePaintsForAControllerWithoutShifts()
        {
            // A controller with no shifts at all.
            Controller bare = new Controller(null);
            // These lists are built only for their effect on the controller; the results are not
            // kept.
            new ControlList(bare);
            new ShiftList(bare);
            Call(view, "Event_NewProfileData", new NewProfileDataArgs((Profile)EditorTests.Get(view, "m_profile"), bare));
            // The test passes if painting throws nothing.
            using (Bitmap shot = new Bitmap(Picture.Width, Picture.Height)) Picture.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
        }

        [Fact]
        public void ItsToolbarDoesWhatTheEditorsButtonsDo()
        {
            ProfileDoc doc = (ProfileDoc)EditorTests.Get(form, "docProfile");
            // Profiles and the simulated device file go in the folder holding the
            // SIMULATED_DEVICES path.
            string folder = Path.GetDirectoryName(Environment.GetEnvironmentVariable("SIMULATED_DEVICES"));
            string saved = Path.Combine(folder, "stick.pr0"), other = Path.Combine(folder, "other.pr0");
            object profile = doc.CurrentProfile;
            doc.SetDirty();
            // New with a dirty document asks about saving; after No the document holds a fresh
            // profile.
            Assert.Contains("Do you want to save the changes", EditorTests.Answer(() => Press("m_newButton"), EditorTests.Click("No")).Single());
            Assert.NotSame(profile, doc.CurrentProfile);

            EditorTests.Answer(() => Press("m_saveasButton"), EditorTests.Choose(saved));
            // The title reads the profile name, then the seed name, then "Profile Editor".
            Assert.Equal("stick - Rotational Example Stick - Profile Editor", form.Text);
            doc.SetDirty();
            File.Delete(saved);
            // The file was deleted and Save shows no dialog but writes it again, so Save reuses
            // the path chosen by Save As.
            Assert.Empty(EditorTests.Answer(() => Press("m_saveButton")));
            Assert.True(File.Exists(saved));
            // Reopened, the seed's shifts keep their shift button and assignments.
            EditorTests.Answer(() => Press("m_openButton"), EditorTests.Choose(saved));
            // This check is run again after the last open, and it returns the Normal shift so that
            // more controls can be checked.
            Func<Shift> seedShiftsKept = () =>
            {
                Shift normal = doc.ShiftList.FindShift(Guid.Parse("f51d0c95-dc20-4f21-b698-c280122eb8a9")), shifted = doc.ShiftList.FindShift(Guid.Parse("5b6ba6e3-ac38-4b4d-b155-cb97b8f7f3d3"));
                Assert.Equal(Guid.Parse("0ffb1450-2fc8-4bf6-8fb8-c2e7d08d8844"), ((ControlProgrammable)normal.FindControl(0x00010039)).Command(1));
                Assert.Equal(Guid.Parse("4e8f7c16-e91b-42db-9d37-bcef52928fd2"), ((ControlProgrammable)shifted.FindControl(Trigger)).Command(1));
                // Column 1 is the Shifted column of the grid view.
                Assert.True(GridCell(1, 0x00090003).IsShiftButton);
                return normal;
            };
            seedShiftsKept();

            File.WriteAllText(other, "[profile name=Other version=3]");
            EditorTests.Answer(() => Press("m_openButton"), EditorTests.Choose(other));
            // The title takes "Other" from the name in the file, not the lower-case file name.
            Assert.Equal("Other - Rotational Example Stick - Profile Editor", form.Text);

            // Profile and Test need the stick plugged in.
            Assert.False(((Control)EditorTests.Get(view, "m_testButton")).Enabled);
            string device = Path.Combine(folder, "devices", "stick.device");
            File.WriteAllText(device + ".part", "balias " + Stick + "\nalias 0a1b2c3d-4e5f-4061-8273-94a5b6c7d8e9\nbutton 9 1 4\ninput\n");
            // The device file is written under another name and then renamed, so it appears whole
            // at once.
            File.Move(device + ".part", device);
            // The Profile button becomes enabled once the editor sees the simulated stick.
            Assert.True(EditorTests.PumpUntil(() => ((ToolStripButton)EditorTests.Get(form, "m_toolStripButtonPr0file")).Enabled));
            Press("m_activateButton");
            // Activating writes the current profile's path into a .profile file beside the device
            // file.
            Assert.Equal(other, File.ReadAllText(Path.ChangeExtension(device, ".profile")));
            // The test dialog starts with "Testing" and is dismissed by Stop Testing.
            Assert.StartsWith("Testing", EditorTests.Answer(() => Press("m_testButton"), EditorTests.Click("Stop Testing")).Single());

            Press("m_viewsButton");
            // The views button switches to the grid view and brings back the editor's toolbar.
            Assert.True(grid.Visible);
            Assert.False(view.Visible);
            Assert.True(((ToolStrip)EditorTests.Get(form, "m_toolStrip")).Visible);

            // Saved while another device type is current, the changed stick is saved whole with
            // the seed command it uses; a device type only looked at is not saved.
            EditorTests.Answer(() => ((ToolStripButton)EditorTests.Get(form, "m_toolStripButtonNew")).PerformClick());
            // One cell's area, 160 pixels wide and one cell high, passed as both rectangles of the
            // click.
            Rectangle cell = new Rectangle(0, 0, 160, Zalvazo.ViewData.CellBase.CellHeight);
            // A right click at 30,10 in the Normal column's cell for 0x00090004 opens a menu, from
            // which Zoom is chosen.
            ShiftTests.ChooseFromMenu(() => GridCell(0, 0x00090004).Clicked(30, 10, cell, cell, (Control)grid, new MouseEventArgs(MouseButtons.Right, 1, 30, 10, 0), 0), "Zoom");
            ChooseSeed("Throttle Quadrant");
            // The throttle quadrant is only looked at before the Generic Controller becomes
            // current.
            ChooseSeed("Generic Controller");
            string multi = Path.Combine(folder, "multi.pr0");
            EditorTests.Answer(() => ((ToolStripMenuItem)EditorTests.Get(form, "m_toolStripMenuItemSaveAs")).PerformClick(), EditorTests.Choose(multi));
            Assert.DoesNotContain("Throttle Quadrant", File.ReadAllText(multi));
            Assert.Contains("name=Zoom", File.ReadAllText(multi));
            ChooseSeed("Rotational Example Stick");
            EditorTests.Answer(() => ((ToolStripButton)EditorTests.Get(form, "m_toolStripButtonOpen")).PerformClick(), EditorTests.Choose(multi));
            // After reopening with the stick chosen, the Zoom command is back on 0x00090004 in
            // Normal.
            Assert.Equal(Guid.Parse("598c2dc7-cde0-4612-9149-386e1b7d2a9e"), ((ControlProgrammable)seedShiftsKept().FindControl(0x00090004)).Command(1));
        }

        Zalvazo.ViewData.ICell GridCell(int column, uint hid)
        {
            // Views is read again here, so the cell comes from the current grid view.
            return ((Control)Views[1]).Controls.OfType<Zalvazo.ViewData.ViewGrid>().Single().Grid.Columns[column].Cells.Single(c => c.Hid == hid);
        }

        [Fact]
        public void TheSettingsButtonLaunchesTheSkinsProgramAndWaitsForIt()
        {
            Control settings = Picture.Controls.Cast<Control>().Single(c => c.GetType().Name == "AppLaunch");
            // The program path comes from the example skin.
            Assert.Equal("/usr/bin/xmessage", EditorTests.Get(settings, "application"));
            int editorProcess = Process.GetCurrentProcess().Id;
            Process launched = null;
            // If nothing is ever killed, this stays at its maximum and the final assertion fails.
            DateTime closed = DateTime.MaxValue;
            // Finds the program this process started, lets it run a while, then ends it.
            Thread user = new Thread(() =>
            {
                // Polls every 50 ms for up to 10 seconds for an xmessage whose parent is this
                // process.
                for (Stopwatch clock = Stopwatch.StartNew(); launched == null && clock.ElapsedMilliseconds < 10000; Thread.Sleep(50))
                    launched = Process.GetProcessesByName("xmessage").FirstOrDefault(p => ParentOf(p) == editorProcess);
                if (launched == null) return;
                Thread.Sleep(500);
                closed = DateTime.Now;
                // The time is recorded before the kill, so any return from the click after this
                // point counts.
                launched.Kill();
            });
            user.Start();
            // The click runs on this thread, and returned ≥ closed shows it blocked until the
            // program ended.
            Call(settings, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            DateTime returned = DateTime.Now;
            user.Join();
            Assert.NotNull(launched);
            Assert.True(returned >= closed);
        }

        static int ParentOf(Process process)
        {
            string stat = File.ReadAllText("/proc/" + process.Id + "/stat");
            // The stat line reads "pid (name) state ppid …". Parsing starts two characters after
            // the last ')', because the name itself may hold spaces or parentheses. For "1234
            // (xmessage) S 987 …" the split gives "S" and then 987.
            return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
        }
    }

    /// <summary>
    /// The rules the rotational view reads its skin by: the example's skin with one element taken
    /// out, given to the view as a plug-in gives it. Also a label of its toolbar on its own.
    /// </summary>
    public class RotationalSkinTests
    {
        const string ConfigFile = "RotationalView.xml";
        /// <summary>
        /// The DLL is loaded once from the editor's views folder and shared by every test here.
        /// </summary>
        static readonly Assembly Views = Assembly.LoadFile(ProfileDirectory.Directory.Views + "RotationalView.dll");

        /// <summary>
        /// Passes every stream through from the example skin except the view's config file, which
        /// it edits.
        /// </summary>
        class EditedSkin : IGetStreamData
        {
            readonly IGetStreamData skin;
            readonly string removed;

            public EditedSkin(string removed)
            {
                Assembly example = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RotationalExample.dll"));
                // The second argument is the resource namespace of the stick's skin inside the
                // example plug-in.
                skin = new ViewInterface(example, "RotationalExample._ab79d363_0a29_4c62_8570_cb118a7bbdf4");
                this.removed = removed;
            }

            public Stream OpenStream(string name)
            {
                if (name != ConfigFile) return skin.OpenStream(name);
                // Removing the config file's own name makes the config missing altogether.
                if (removed == ConfigFile) return null;
                XmlDocument document = new XmlDocument();
                document.Load(skin.OpenStream(name));
                // The list is copied first, so removing nodes does not change the list being
                // walked; every element with that tag goes.
                foreach (XmlNode node in document.GetElementsByTagName(removed).Cast<XmlNode>().ToList()) node.ParentNode.RemoveChild(node);
                MemoryStream edited = new MemoryStream();
                document.Save(edited);
                // The stream is rewound so the view reads the edited document from its start.
                edited.Position = 0;
                return edited;
            }
        }

        [Theory]
        [InlineData(ConfigFile, "The config file for this device was not found.")]
        [InlineData("imagepos", "Error in XML no imagepos found")]
        [InlineData("background", "Error in XML no background tag found")]
        [InlineData("gfxresourceimage", "Error in XML no gfxresourceimage tag found")]
        [InlineData("imageparts", "Error in XML, could not read all of the active images")]
        [InlineData("savebutton", "The config file for this device has errors.")]
        public void ASkinWithoutARequiredElementIsRefused(string removed, string message)
        {
            IDeviceView view = (IDeviceView)Activator.CreateInstance(Views.GetType("RotationalView.View"));
            // StartsWith allows the message to go on with more detail.
            Assert.StartsWith(message, Assert.Throws<ViewFailedException>(() => view.Initialize(new EditedSkin(removed))).Message);
        }

        [Fact]
        public void WithoutViewIconsADragStillEnds()
        {
            IDeviceView view = (IDeviceView)Activator.CreateInstance(Views.GetType("RotationalView.View"));
            // Removing viewicon leaves no page with an icon to settle on.
            view.Initialize(new EditedSkin("viewicon"));
            RotationalViewTests.Call(view, "View_MouseDown", view, new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
            RotationalViewTests.Call(view, "View_MouseUp", view, new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
            // Even so, a right press followed by a release ends the drag.
            Assert.False((bool)EditorTests.Get(view, "m_dragging"));
        }

        [Fact]
        public void ALabelDrawsItsTextInTheRectangleGivenAfterItWasPlaced()
        {
            // Passing true allows a non-public constructor.
            Control label = (Control)Activator.CreateInstance(Views.GetType("RotationalView.GfxLabel"), true);
            label.SetBounds(40, 20, 100, 30);
            label.Text = "MMMM";
            // The text rectangle is set after the bounds and matches them.
            label.GetType().GetProperty("textRectangle").SetValue(label, new Rectangle(40, 20, 100, 30));
            using (Bitmap shot = new Bitmap(100, 30))
            {
                label.DrawToBitmap(shot, new Rectangle(0, 0, 100, 30));
                // At least one dark pixel on the middle row shows that the text was drawn.
                Assert.Contains(Enumerable.Range(0, 100), x => shot.GetPixel(x, 15).GetBrightness() < 0.5f);
            }
        }
    }
}
