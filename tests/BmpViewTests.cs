/*
 * Drives the editor's MainForm on a live display for the Throttle Quadrant. Each test starts from
 * a fresh seed folder and a pinned window placement, then reaches the picture view, its grid and
 * the grid view through private fields read by reflection. Pointer moves and clicks go through the
 * xdotool program at screen points computed from control positions. Device input is simulated: a
 * description file is dropped into the devices folder and report bytes are appended to it. After
 * each action the message loop is pumped before anything is asserted, and Dispose closes a form
 * left open before disposing the editor setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using BraveRia.Schema.SD;
using SDFolders;
using Zalvazo.Interfaces;
using Zalvazo.ViewData;
using Xunit;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The picture view ("Product View", BmpView.dll) as the editor shows it for the Throttle
    /// Quadrant: the mouse is moved and clicked on the display, the device is a simulated one.
    /// </summary>
    public class BmpViewTests : IDisposable
    {
        /// <summary>
        /// The editor's settings key: the constructor writes the window placement here and removes
        /// the quadrant's remembered view before Start creates the form that reads them.
        /// </summary>
        const string SettingsKey = "Software\\Zalvazo\\ProfileEditor";
        /// <summary>
        /// The quadrant's GUID serves as the device's balias, the skin resource suffix, the
        /// controller guid in the test profile, and the name of the remembered-view value.
        /// </summary>
        const string Quadrant = "2b9d5817-37df-47e1-a1f9-3186682b4263";
        // Buttons 9:1..9:8 in byte 1, levers 1:0x30..0x32 (0..255) in bytes 2..4 (stubs/native/hid.c).
        const string Device = "balias " + Quadrant + "\nalias 0a1b2c3d-4e5f-4061-8273-94a5b6c7d8e9\nbutton 9 1 8\n"
            + "value 1 0x30 0 255 8\nvalue 1 0x31 0 255 8\nvalue 1 0x32 0 255 8\ninput\n";
        /// <summary>
        /// Each HID is the usage page shifted left by 16, plus the usage: Button1 is page 9, usage
        /// 1; Lever2 is page 1, usage 0x31.
        /// </summary>
        const uint Button1 = 0x90001, Button2 = 0x90002, Button3 = 0x90003, Button4 = 0x90004, Button6 = 0x90006, Lever2 = 0x10031;

        // The editor tests' setting: own seed, device and document folders, no tips at start.
        readonly EditorTests editor = new EditorTests();
        /// <summary>
        /// Set only by Start, so Dispose has nothing to close in a test that never started the
        /// editor.
        /// </summary>
        MainForm form;

        public BmpViewTests()
        {
            // File.Copy without overwrite throws if the seed is already there, so this relies on
            // the fresh seed folder the editor field, initialised before this body runs, provides.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "ThrottleQuadrant", "ThrottleQuadrant.seed"), Path.Combine(Folders.LocalSeed, "ThrottleQuadrant.seed"));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue("WindowLeft", 0);
                key.SetValue("WindowTop", 0);
                key.SetValue("WindowWidth", 800);
                key.SetValue("WindowHeight", 600);
            }
            // The view shown last is shown first: start on the first one.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey + "\\Views")) key.DeleteValue(Quadrant, false);
        }

        public void Dispose()
        {
            // Close is run through Answer with a click on No, so a question the form raises while
            // closing does not stop the run.
            if (form != null && !form.IsDisposed) EditorTests.Answer(() => form.Close(), EditorTests.Click("No"));
            editor.Dispose();
        }

        /// <summary>
        /// Starts the editor and chooses the Throttle Quadrant in the seed list.
        /// </summary>
        void Start()
        {
            // An empty argument list opens no file, so the title starts with Untitled.
            form = new MainForm(new string[0]);
            form.Show();
            EditorTests.ChooseSeed(form, "Throttle Quadrant");
            // The assertion fails the test if the two views never appear; Picture and GridPlus
            // below rely on this order, picture first.
            Assert.True(EditorTests.PumpUntil(() => Views.Count == 2 && Picture.Visible));
        }

        static T Field<T>(object owner, string name)
        {
            return (T)EditorTests.Get(owner, name);
        }

        /// <summary>
        /// The views list lives in the private m_views of the form's ManagerView object.
        /// </summary>
        List<IProfileView> Views { get { return Field<List<IProfileView>>(Field<object>(form, "ManagerView"), "m_views"); } }
        Control Picture { get { return (Control)Views[0]; } }
        Control GridPlus { get { return (Control)Views[1]; } }
        Control Panel { get { return Field<Control>(Picture, "BmpPanel"); } }
        ViewGrid PictureGrid { get { return Field<ViewGrid>(Picture, "CellDataControl"); } }
        ViewGrid GridPlusGrid { get { return GridPlus.Controls.OfType<ViewGrid>().Single(); } }
        IProfileEvents ProfileEvents { get { return Field<IProfileEvents>(form, "ProfileEvents"); } }
        /// <summary>
        /// The first child of the current controller's shift list;
        /// ACommandIsAssignedInThePictureViewsGrid reads the new assignment from it.
        /// </summary>
        Shift FirstShift { get { return (Shift)Field<ProfileDoc>(form, "docProfile").CurrentController.FindChildRecursive(ShiftList.StaticTag).GetChild(0); } }

        /// <summary>
        /// Whether the picture shows the control lit.
        /// </summary>
        bool Lit(uint hid)
        {
            // Highlights are read through their Hid field and Active property by reflection. A HID
            // with no highlight throws rather than reading as unlit.
            foreach (object highlight in Field<IEnumerable>(Picture, "lActiveHighlight"))
            {
                if ((uint)highlight.GetType().GetField("Hid").GetValue(highlight) == hid)
                    return (bool)highlight.GetType().GetProperty("Active").GetValue(highlight);
            }
            throw new ArgumentException("no highlight for " + hid.ToString("x"));
        }

        /// <summary>
        /// The middle of the control's highlight in the picture (its skin's activegfx pos and size).
        /// </summary>
        static Point InPicture(uint hid)
        {
            // Buttons sit 40 pixels apart on one row. For example, Button3 minus Button1 is 2, so
            // the point is (60 + 80, 176) = (140, 176). Lever2 has its own point.
            return hid == Lever2 ? new Point(160, 62) : new Point(60 + 40 * (int)(hid - Button1), 176);
        }

        /// <summary>
        /// The middle of the control's row in a grid.
        /// </summary>
        static Point InGrid(ViewGrid grid, uint hid)
        {
            // Starts below the header row, then adds the height of every row above the control's
            // row.
            int y = grid.Grid.MaxHeaderCellHeight;
            IList<ICell> cells = grid.Grid.Columns[0].OrderedCells;
            for (int row = 0; cells[row].Hid != hid; row++) y += grid.Grid.MaxRowHeight(row);
            // Then adds half of the control's own row. For example, with a 20-pixel header and
            // 18-pixel rows, the third row gives 20 + 36 + 9 = 65.
            return new Point(20, y + grid.Grid.MaxRowHeight(cells.IndexOf(cells.First(c => c.Hid == hid))) / 2);
        }

        /// <summary>
        /// Moves the display's pointer to the point of the control, then clicks the buttons given
        /// (1 left, 3 right).
        /// </summary>
        static void Mouse(Control control, Point point, params int[] buttons)
        {
            Point screen = control.PointToScreen(point);
            // For example, "mousemove 300 400 click 3" moves and right-clicks. Button 5, used by
            // the scroll test, is a downward wheel notch under X.
            string args = "mousemove " + screen.X + " " + screen.Y + string.Concat(buttons.Select(b => " click " + b));
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
                xdotool.WaitForExit();
            // A condition that is never true just pumps for 300 ms, so the form handles the X
            // events before the caller asserts.
            EditorTests.PumpUntil(() => false, 300);
        }

        string Plug()
        {
            string device = Path.Combine(editor.folder, "devices", "quadrant.device");
            // The description is written under a .part name and then moved into place. The device
            // list only looks for *.device files, so it never reads a half-written one.
            File.WriteAllText(device + ".part", Device);
            File.Move(device + ".part", device);
            // The profile toolbar button turning enabled is taken as the sign that the plugged
            // device was picked up.
            Assert.True(EditorTests.PumpUntil(() => Field<ToolStripButton>(form, "m_toolStripButtonPr0file").Enabled));
            // Device input counts while the window is active, as it is when the user works in it.
            typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
            // Reports follow the layout in the Device constant: buttons in byte 1, levers in bytes
            // 2..4. This all-zero report and the next one at 100 set the baseline the tests move
            // from.
            Send(device, 0, 0, 0, 0, 0);
            Send(device, 0, 0, 100, 100, 100);   // each lever's first move only sets it up
            return device;
        }

        static void Send(string device, params byte[] report)
        {
            // Each append is one report. The sharing flags match the editor's open handle, which
            // reads from the file's end.
            using (FileStream stream = new FileStream(device, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                stream.Write(report, 0, report.Length);
            EditorTests.PumpUntil(() => false, 300);
        }

        [Fact]
        public void ChoosingTheQuadrantShowsItsPictureWithItsGridAndTheViewsButtonListsBoth()
        {
            Start();
            Assert.Equal("Untitled - Throttle Quadrant - Profile Editor", form.Text);
            Assert.Equal("Product View", Views[0].ViewName);
            Assert.False(GridPlus.Visible);
            Assert.Equal(new Size(320, 260), Field<Bitmap>(Picture, "bStaticPicture").Size);
            Assert.Equal(Panel.Width, PictureGrid.Parent.Left);
            Assert.Equal(new uint[] { Button1, Button2, Button3, Button4, 0x90005, Button6, 0x10030, Lever2, 0x10032 },
                PictureGrid.Grid.Columns[0].OrderedCells.Select(c => c.Hid));
            ToolStripSplitButton viewsButton = Field<ToolStripSplitButton>(form, "Views");
            Assert.True(viewsButton.Visible);
            Assert.Equal(new[] { "Product View", "Grid View" }, viewsButton.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

            viewsButton.PerformClick();
            Assert.True(GridPlus.Visible);
            Assert.False(Picture.Visible);
            viewsButton.DropDownItems[0].PerformClick();
            Assert.True(Picture.Visible);
        }

        [Fact]
        public void HoveringAControlLightsItWithAHandCursorOverAControlWithAMenu()
        {
            Start();
            Mouse(Panel, InPicture(Button2));
            Assert.True(Lit(Button2));
            Assert.Equal(Cursors.Hand, Picture.Cursor);
            Mouse(Panel, new Point(5, 5));
            Assert.False(Lit(Button2));
            Assert.Equal(Cursors.Default, Picture.Cursor);
        }

        [Fact]
        public void ClickingAControlSelectsItAndARightClickOpensItsMenu()
        {
            Start();
            List<int> selected = new List<int>();
            ProfileEvents.ControlSelectionChange.Register(args => selected.Add(args.Index));
            Mouse(Panel, InPicture(Button2), 1);
            Assert.Equal(new[] { 1 }, selected);
            Assert.Equal(Button2, PictureGrid.SelectedCell.Hid);

            Mouse(Panel, InPicture(Button3), 3);
            ToolStripDropDown menu = OpenMenu();
            Assert.Equal(Button3, PictureGrid.SelectedCell.Hid);
            Assert.Contains("Afterburner", menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            menu.Close();
        }

        /// <summary>
        /// The context menu on the display (Mono lists every tool strip in ToolStripManager).
        /// </summary>
        static ToolStripDropDown OpenMenu()
        {
            ToolStripDropDown menu = null;
            Assert.True(EditorTests.PumpUntil(() => (menu = EditorTests.OpenMenus().FirstOrDefault()) != null));
            return menu;
        }

        [Fact]
        public void MovingALeverOrPressingAButtonOfThePluggedInQuadrantLightsAndSelectsIt()
        {
            Start();
            string device = Plug();
            // 0x20 is bit 5 of the button byte, the sixth button. Lever 2, in byte 3, moves from
            // 100 to 200.
            Send(device, 0, 0x20, 100, 200, 100);   // button 6 down, lever 2 forward
            Assert.True(EditorTests.PumpUntil(() => Lit(Button6) && Lit(Lever2)));
            Send(device, 0, 0, 100, 0, 100);
            Assert.True(EditorTests.PumpUntil(() => !Lit(Button6) && !Lit(Lever2)));
            // After release, the last control that moved is still the grid's selected cell.
            Assert.Equal(Lever2, PictureGrid.SelectedCell.Hid);
        }

        [Fact]
        public void HoveringAGridCellLightsItsControlInThePicture()
        {
            Start();
            Mouse(PictureGrid, InGrid(PictureGrid, Lever2));
            Assert.True(Lit(Lever2));
            Mouse(PictureGrid, InGrid(PictureGrid, Button1));
            Assert.False(Lit(Lever2));
            Assert.True(Lit(Button1));

            // In a window shorter than the grid, each arrow key (offered as the message loop
            // offers it) and wheel notch (None) scrolls the grid a row and leaves it the focus.
            form.Height = 300;
            int top = 0;
            foreach (Keys key in new[] { Keys.Down, Keys.Down, Keys.None, Keys.Down, Keys.None, Keys.Up })
            {
                // 0x100 is WM_KEYDOWN with the key code in wParam; PreProcessMessage offers it as
                // the message loop would.
                Message down = Message.Create(PictureGrid.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
                if (key == Keys.None) Mouse(PictureGrid, InGrid(PictureGrid, Button1), 5); else PictureGrid.PreProcessMessage(ref down);
                // Each step moves the scroll position by one row, CellHeight + 1 pixels, and Up
                // moves it back. Over Down, Down, wheel, Down, wheel, Up the expected top is 1, 2,
                // 3, 4, 5, then 4 rows.
                top += (key == Keys.Up ? -1 : 1) * (CellBase.CellHeight + 1);
                Assert.Equal(top, PInvoke.ScrollApi.ScrollApiClass.VScrollPos(PictureGrid.Handle));
                Assert.True(PictureGrid.Focused);
            }
        }

        [Fact]
        public void TheShiftListChangesTheShiftInEveryView()
        {
            string path = Path.Combine(editor.folder, "two.pr0");
            // Two shifts: Normal, and Shifted, whose selection set is button 6 (hid 0x00090006,
            // the same value as Button6).
            File.WriteAllText(path, "[profile name=Two version=3 [controllers [controller guid=" + Quadrant + " name=Quadrant [shifts"
                + " [shift guid=387c69d2-1549-5f93-b60a-fb4fb3965a01 name=Normal [selectionset] [assignments]]"
                + " [shift guid=b0c1d2e3-f405-4617-8829-3a4b5c6d7e8f name=Shifted [selectionset [combo [buttonhid hid=0x00090006]]] [assignments]]]]]]");
            Start();
            EditorTests.Answer(() => Field<ToolStripButton>(form, "m_toolStripButtonOpen").PerformClick(), EditorTests.Choose(path));
            ComboBox shifts = Field<ComboBox>(Picture, "cbShiftList");
            Assert.True(shifts.Visible);
            Assert.Equal(new[] { "Normal", "Shifted" }, shifts.Items.Cast<object>().Select(s => s.ToString()));
            List<string> heard = new List<string>();
            ProfileEvents.ShiftStateSelectionChange.Register(args => heard.Add(args.ShiftState.Name));

            // The first click opens the list at its arrow. The second lands one and a half item
            // heights below the box, on the second item, Shifted.
            Mouse(shifts, new Point(shifts.Width - 8, shifts.Height / 2), 1);
            Mouse(shifts, new Point(20, shifts.Height + shifts.ItemHeight * 3 / 2), 1);
            // Only the one change is heard, and the picture grid's displayed shift follows it.
            Assert.Equal(new[] { "Shifted" }, heard);
            Assert.Equal("Shifted", Field<Shift>(PictureGrid, "sCurrentDisplayedShift").Name);

            HeaderCell header = GridPlusGrid.Grid.Columns.Select(c => c.Header).OfType<HeaderCell>().Single(h => h.Shift.Name == "Shifted");
            Rectangle rectangle = new Rectangle(0, 0, 160, CellBase.CellHeight);
            // The header of the Shifted column in the grid view is clicked and Delete Shift State
            // is chosen. Both the picture's list and its grid then fall back to Normal.
            ShiftTests.ChooseFromMenu(() => header.Clicked(150, 10, rectangle, rectangle, GridPlusGrid, new MouseEventArgs(MouseButtons.Left, 1, 150, 10, 0), 1), "Delete Shift State");
            Assert.Equal(new[] { "Normal" }, shifts.Items.Cast<object>().Select(s => s.ToString()));
            Assert.Equal("Normal", Field<Shift>(PictureGrid, "sCurrentDisplayedShift").Name);
        }

        [Fact]
        public void TheChangeViewButtonOfTheSkinShowsTheGridView()
        {
            Start();
            Control button = Panel.Controls.Cast<Control>().Single(c => c.GetType().Name == "ChangeViewButton");
            // The skin places the button at (8, 226), inside the 320x260 picture.
            Assert.Equal(new Point(8, 226), button.Location);
            Mouse(button, new Point(5, 5), 1);
            Assert.True(GridPlus.Visible);
            Assert.False(Picture.Visible);
        }

        [Fact]
        public void ACommandIsAssignedInThePictureViewsGrid()
        {
            Start();
            Mouse(PictureGrid, InGrid(PictureGrid, Button4), 3);
            ToolStripDropDown menu = OpenMenu();
            // Right-clicking Button4's row opens the grid's menu; choosing Flaps assigns that
            // command.
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Flaps").PerformClick();
            ControlProgrammable button = (ControlProgrammable)FirstShift.FindControl(Button4);
            // The assignment lands on the control in the first shift and marks the document dirty.
            // Dispose then closes the dirty form with its No answer.
            Assert.Equal(Guid.Parse("db9b9c67-883b-5c9f-9767-d7623c432c8d"), button.Command(1));
            Assert.True(Field<ProfileDoc>(form, "docProfile").IsDirty);
        }

        [Fact]
        public void InTheGridViewTheMovedControlOfThePluggedInQuadrantIsSelected()
        {
            Start();
            // Clicking the split button itself switches to the grid view, as the first test shows.
            Field<ToolStripSplitButton>(form, "Views").PerformClick();
            string device = Plug();
            // 0x08 is bit 3 of the button byte, the fourth button, which the grid view selects.
            Send(device, 0, 0x08, 100, 100, 100);
            Assert.True(EditorTests.PumpUntil(() => GridPlusGrid.SelectedCell.Hid == Button4));
        }
    

        [Fact]
        public void AControlIsLitOutsideItsDefaultPlusOrMinusItsDeadzone()
        {
            Start();
            // The skin gives lever 2 default 0 and deadzone 0x20.
            foreach (int value in new[] { 32, 33, -32, -33, 0 })
            {
                // The values are checked against deadzone 32: 32 and -32 stay unlit, 33 and -33
                // light, and 0 ends unlit.
                ProfileEvents.ControlValueChanged.Broadcast(new Zalvazo.Hid.HidControlEventArgs(Lever2, value, null));
                Assert.Equal(Math.Abs(value) > 32, Lit(Lever2));
            }
        }

        /// <summary>
        /// The Throttle Quadrant's skin with its BmpView.vue replaced.
        /// </summary>
        class Skin : IGetStreamData
        {
            /// <summary>
            /// The real skin, addressed as the resource folder named after the GUID with dashes
            /// turned into underscores.
            /// </summary>
            internal static readonly ViewInterface Quadrant = new ViewInterface(
                Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ThrottleQuadrant.dll")), "ThrottleQuadrant._2b9d5817_37df_47e1_a1f9_3186682b4263");
            readonly string vue;

            internal Skin(Func<string, string> edit)
            {
                // The edit function receives the whole BmpView.vue text once, at construction, and
                // returns its replacement.
                using (StreamReader reader = new StreamReader(Quadrant.OpenStream("BmpView.vue"))) vue = edit(reader.ReadToEnd());
            }

            public Stream OpenStream(string name)
            {
                // Only BmpView.vue is replaced; every other stream, such as the pictures, comes
                // from the real skin.
                return name == "BmpView.vue" ? new MemoryStream(System.Text.Encoding.UTF8.GetBytes(vue)) : Quadrant.OpenStream(name);
            }
        }

        [Fact]
        public void TheSkinIsReadThroughItsSchemaAndRefusedWhereItBreaksIt()
        {
            Type viewType = Assembly.LoadFrom(Path.Combine(Zalvazo.Views.ProfileDirectory.Directory.Views, "BmpView.dll")).GetType("BmpView.View");
            IDeviceView view = (IDeviceView)Activator.CreateInstance(viewType);
            // Adding a frompos to a sized entry is accepted: the view still builds nine
            // highlights, one per control in the grid, and one child on its panel.
            view.Initialize(new Skin(vue => vue.Replace("[size width=30 height=24]", "[size width=30 height=24] [frompos x=120 y=50]")));
            Assert.Equal(9, Field<IList>(view, "lActiveHighlight").Count);
            Assert.Equal(1, ((Control)view).Controls.Cast<Control>().Single(c => c.Name == "BmpPanel").Controls.Count);
            // A controller with no shifts leaves the shift list empty.
            viewType.GetMethod("NewProfileData").Invoke(view, new object[] { new Zalvazo.CustomArgs.NewProfileDataArgs(null, new Controller(null)) });
            Assert.Equal(-1, ((Control)view).Controls.OfType<ComboBox>().Single().SelectedIndex);

            // An image list inside a control's graphic, a tag the definition does not know, and a
            // picture that is no image.
            const string Size = "[size width=30 height=22]";
            // Each pair is the text to find and its replacement. The third pair makes a picture
            // entry name the vue file itself.
            foreach (string[] broken in new[] { new[] { Size, Size + " [images]" }, new[] { Size, Size + " [colour]" }, new[] { "device_active.png]", "BmpView.vue]" } })
            {
                view = (IDeviceView)Activator.CreateInstance(viewType);
                // A fresh view per case, and each broken skin must make Initialize throw
                // ViewFailedException.
                Assert.Throws<Zalvazo.Exceptions.ViewFailedException>(() => view.Initialize(new Skin(vue => vue.Replace(broken[0], broken[1]))));
            }
        }
    }
}
