/*
 * Drives the grid editor's shift jobs from end to end. Each test starts its own editor and finds
 * the grid view and its header control among the form's controls. It then clicks header cells to
 * open their context menus, and callbacks answer the dialogs the menu items open. Results are
 * checked on the document, and most tests then save under a fresh name and open that file, so the
 * checks cover what was written. Profiles written as text set up unused commands, clashing shift
 * buttons and chained fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BraveRia;
using BraveRia.Schema.SD;
using NorvaDor;
using TorvavoEdit;
using Xunit;
using Zalvazo.ViewData;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The shift jobs of the grid, driven through the header cells the grid view makes, in the
    /// editor started as EditorTests starts it; each change is saved and the profile opened again.
    /// </summary>
    public class ShiftTests : IDisposable
    {
        /// <summary>
        /// Opens a controller element and leaves it unclosed; each profile text continues it with a
        /// shift list and closes it together with the controllers and profile brackets.
        /// </summary>
        const string Controller = "[controllers [controller guid=3cde3379-47bb-4002-83d6-702b20a5e680 name='Generic Controller'";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh editor, started in
        /// the constructor and disposed afterwards.
        /// </summary>
        readonly EditorTests editor = new EditorTests();

        public ShiftTests()
        {
            editor.Start();
        }

        public void Dispose()
        {
            editor.Dispose();
        }

        /// <summary>
        /// Single fails the test unless the form holds exactly one grid view.
        /// </summary>
        ViewGrid View { get { return EditorTests.All(editor.form).OfType<ViewGrid>().Single(); } }

        Control GridHeader { get { return EditorTests.All(View).OfType<ViewGridHeader>().Single(); } }

        HeaderCell Header(string shift)
        {
            // Finds a column by its shift's name; Single makes a missing or duplicated name fail
            // the test.
            return View.Grid.Columns.Select(c => c.Header).OfType<HeaderCell>().Single(h => h.Shift.Name == shift);
        }

        /// <summary>
        /// Only Shift children are listed, so the pending shift kept under a NotSavedNode is left
        /// out.
        /// </summary>
        IEnumerable<string> Shifts { get { return Children(editor.Doc.ShiftList).OfType<Shift>().Select(s => s.Name); } }

        IEnumerable<string> Commands { get { return Children(editor.Doc.CommandList).OfType<Command>().Select(c => c.Name); } }

        /// <summary>
        /// Clicks the cell as the grid does on a press over its button.
        /// </summary>
        void Clicked(ICell cell)
        {
            // The rectangle is 160 wide and one cell high, and the press at x=150, y=10 lands
            // inside it near its right end.
            Rectangle rectangle = new Rectangle(0, 0, 160, CellBase.CellHeight);
            cell.Clicked(150, 10, rectangle, rectangle, GridHeader, new MouseEventArgs(MouseButtons.Left, 1, 150, 10, 0), 1);
        }

        /// <summary>
        /// Clicks an item of the context menu show opens. Mono keeps every tool strip in
        /// ToolStripManager's list; the menu is the one shown.
        /// </summary>
        internal static void ChooseFromMenu(Action show, string item)
        {
            show();
            // The menu is closed and then its item is clicked by text; First fails if no item has
            // that text.
            ContextMenuStrip menu = EditorTests.OpenMenus().Last();
            menu.Close();
            menu.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
        }

        List<string> ChooseFromHeader(string shift, string item, params Action<Form>[] answers)
        {
            HeaderCell header = Header(shift);
            // The dialogs that the chosen item opens are handed to the answers in turn through
            // EditorTests.Answer.
            return EditorTests.Answer(() => ChooseFromMenu(() => Clicked(header), item), answers);
        }

        static Action<Form> Name(string name)
        {
            // Fills the dialog's only text box and presses OK; Single fails if the dialog holds
            // more than one text box.
            return window => { EditorTests.All(window).OfType<TextBox>().Single().Text = name; EditorTests.Click("OK")(window); };
        }

        void AddShift(string name)
        {
            // Clicking the new-shift column's header asks for a name, which the Name answer
            // supplies.
            EditorTests.Answer(() => Clicked(View.Grid.NewShiftColumn.Header), Name(name));
        }

        void Open(string text)
        {
            // The text goes to a fresh profile path, which is opened through the Open button by
            // answering the file dialog with that path.
            string path = editor.NewProfilePath("opened");
            File.WriteAllText(path, text);
            EditorTests.Answer(() => editor.Field<ToolStripButton>("m_toolStripButtonOpen").PerformClick(), EditorTests.Choose(path));
        }

        void SaveAndReopen()
        {
            // The document must be dirty, which proves the change reached it. Save As then writes
            // it to a new path, and opening that path replaces the document, so later checks read
            // what was written.
            Assert.True(editor.Doc.IsDirty);
            string path = editor.NewProfilePath("saved");
            EditorTests.Answer(() => editor.Field<ToolStripMenuItem>("m_toolStripMenuItemSaveAs").PerformClick(), EditorTests.Choose(path));
            EditorTests.Answer(() => editor.Field<ToolStripButton>("m_toolStripButtonOpen").PerformClick(), EditorTests.Choose(path));
        }

        static IEnumerable<Base> Children(Base node)
        {
            foreach (Base child in node) yield return child;
        }

        static IEnumerable<uint> Buttons(Shift shift)
        {
            // Collects the hid of each ButtonHid in each combo of the shift's selection set.
            return Children(shift.FindChild(SelectionSet.StaticTag)).OfType<ButtonCombo>().SelectMany(c => Children(c).OfType<ButtonHid>()).Select(h => h.Value);
        }

        [Fact]
        public void TheNewShiftColumnAddsThePendingShift()
        {
            // The shift list holds one pending shift under a NotSavedNode. Adding through the new
            // column adopts that same object, gives its regular axes band children, and leaves a
            // new pending shift in its place.
            Shift pending = (Shift)Children(editor.Doc.ShiftList).OfType<NotSavedNode>().Single().FindChild(Shift.StaticTag);
            AddShift("Fly");
            Assert.Same(pending, Header("Fly").Shift);
            Assert.All(pending.Controls.OfType<ControlAxis>().Where(a => a.RoleType == PersistRole.EnumRoleType.AXIS_REGULAR), a => Assert.True(a.FindChild(Bands.StaticTag).HasChildren));
            Assert.Equal(new[] { "Normal", "Fly" }, Shifts);
            Assert.NotSame(pending, Children(editor.Doc.ShiftList).OfType<NotSavedNode>().Single().FindChild(Shift.StaticTag));
            SaveAndReopen();
            // After reopening, the grid shows one column for each saved shift, in list order.
            Assert.Equal(new[] { "Normal", "Fly" }, View.Grid.Columns.Select(c => ((HeaderCell)c.Header).Shift.Name));
        }

        [Fact]
        public void RenameNamesTheShift()
        {
            ChooseFromHeader("Normal", "Rename Shift State...", Name("Ground"));
            Assert.Equal("Ground", Header("Ground").Shift.Name);
            SaveAndReopen();
            Assert.Equal(new[] { "Ground" }, Shifts);
        }

        [Fact]
        public void ShiftButtonsAreChosenFromTheirMenu()
        {
            ChooseFromHeader("Normal", "Shift State Buttons...", window =>
            {
                // Choosing Button 3 from the Buttons menu selects the shift by hid 0x90003, and
                // the grid then marks that cell as the shift button.
                ChooseFromMenu(() => EditorTests.Click("Buttons...")(window), "Button 3");
                EditorTests.Click("OK")(window);
            });
            Assert.Equal(new uint[] { 0x90003 }, Buttons(Header("Normal").Shift));
            Assert.True(View.Grid.Columns[0].Cells.Single(c => c.Hid == 0x90003).IsShiftButton);
            SaveAndReopen();
            Assert.Equal(new uint[] { 0x90003 }, Buttons(Header("Normal").Shift));
        }

        [Fact]
        public void DeleteTakesTheShiftAndItsColumnAway()
        {
            AddShift("Gone");
            // Deleting opens no dialog, so no answers are passed.
            ChooseFromHeader("Gone", "Delete Shift State");
            Assert.Equal(new[] { "Normal" }, Shifts);
            Assert.Single(View.Grid.Columns);
            SaveAndReopen();
            Assert.Equal(new[] { "Normal" }, Shifts);
        }

        [Fact]
        public void TheShiftCommandIsEditedInPlace()
        {
            ChooseFromHeader("Normal", "Shift State Command");
            // The command editor opens in place inside the header control; its editable box takes
            // the name, and its read-only box records a key press.
            ActionCommandEditor command = EditorTests.All(GridHeader).OfType<ActionCommandEditor>().Single();
            TextBox[] boxes = EditorTests.All(command).OfType<TextBox>().ToArray();
            boxes.Single(b => !b.ReadOnly).Text = "Boost";
            // OnKeyDown is protected, so reflection calls it to feed an F key press to the
            // read-only box.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(boxes.Single(b => b.ReadOnly), new object[] { new KeyEventArgs(Keys.F) });
            InplaceEditManager.Instance.Close(false);
            SaveAndReopen();
            ShiftCommand shiftCommand = (ShiftCommand)Header("Normal").Shift.FindChild(ShiftCommand.StaticTag);
            Command boost = editor.Doc.CommandList.GetCommand(shiftCommand.Command);
            Assert.Equal("Boost", boost.Name);
            Assert.Equal("F", ((ActionBlock)boost.GetChild(0)).Key);
        }

        /// <summary>
        /// Of the ten commands, the hat uses Pressed; the shift command, band, slider button,
        /// direction and ministick axis use the five with guids ending in 11 to 15. That leaves
        /// Held, Macro, Cycle and Temporal unused.
        /// </summary>
        const string Unused = "[profile name=Unused version=3 [commands" +
            " [action guid=00000000-0000-0000-0000-000000000001 name=Pressed [block key=A]]" +
            " [action guid=00000000-0000-0000-0000-000000000002 name=Held [block key=B playback=Hold]]" +
            " [action guid=00000000-0000-0000-0000-000000000003 name=Macro [block key=C] [block type=DelayBlock]]" +
            " [cycle guid=00000000-0000-0000-0000-000000000004 name=Cycle]" +
            " [temporal guid=00000000-0000-0000-0000-000000000005 name=Temporal]" +
            " [action guid=00000000-0000-0000-0000-000000000011 name=OnBand [block key=D]]" +
            " [action guid=00000000-0000-0000-0000-000000000012 name=OnSlider [block key=E]]" +
            " [action guid=00000000-0000-0000-0000-000000000013 name=OnShift [block key=F]]" +
            " [action guid=00000000-0000-0000-0000-000000000014 name=OnDirection [block key=G]]" +
            " [action guid=00000000-0000-0000-0000-000000000015 name=OnMiniStick [block key=H]]]" +
            Controller + " [shifts [shift guid=e8ba5133-845e-4098-ba2e-a44ac0d1be72 name=Normal" +
            " [shiftcommand command=00000000-0000-0000-0000-000000000013]" +
            " [assignments [button hid=0x00090001 role=Bands [bands [band value=1 command=00000000-0000-0000-0000-000000000011]]]" +
            " [axis hid=0x00010030 role=Directional [directional up=00000000-0000-0000-0000-000000000014]]" +
            " [hat hid=0x00010039 role=Bands [bands [band value=1 command=00000000-0000-0000-0000-000000000001]]]" +
            " [slider hid=0x00010036 [button hid=0x00090004 role=Bands [bands [band value=1 command=00000000-0000-0000-0000-000000000012]]]]" +
            " [ministick hid=0x00010005 [axis hid=0x00010033 role=Bands [bands [band value=100 command=00000000-0000-0000-0000-000000000015]]]]]]]]]]";

        [Fact]
        public void UnusedCommandsChosenAreDeleted()
        {
            Open(Unused);
            ChooseFromHeader("Normal", "Delete Unused Commands...", window =>
            {
                // Only Held is selected for deletion, so Macro and the other unused commands stay.
                EditorTests.All(window).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "Held").Selected = true;
                EditorTests.Click("Delete Selected")(window);
                EditorTests.Click("OK")(window);
            });
            Assert.DoesNotContain("Held", Commands);
            Assert.Contains("Macro", Commands);
            SaveAndReopen();
            // The remaining commands keep their order through the save and reopen.
            Assert.Equal(new[] { "Pressed", "Macro", "Cycle", "Temporal", "OnBand", "OnSlider", "OnShift", "OnDirection", "OnMiniStick" }, Commands);
        }

        [Fact]
        public void UnusedCommandsAreThoseNoControlOrShiftUsesGroupedByType()
        {
            Open(Unused);
            List<string> listed = null;
            ChooseFromHeader("Normal", "Delete Unused Commands...", window =>
            {
                listed = EditorTests.All(window).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.Group.Header).ToList();
                EditorTests.Click("Delete All")(window);
                EditorTests.Click("OK")(window);
            });
            // Each unused command is listed under its type's group: Held, an action with a Hold
            // block, under advanced commands, and Macro, an action with a delay block, under
            // macros.
            Assert.Equal(new[] { "Held: Advanced Commands", "Macro: Macros", "Cycle: Cycle Commands", "Temporal: Temporal Commands" }, listed);
            Assert.Equal(new[] { "Pressed", "OnBand", "OnSlider", "OnShift", "OnDirection", "OnMiniStick" }, Commands);
        }

        [Fact]
        public void ButtonsThatClashWithAnotherShiftsAreShownAndNotKept()
        {
            // Fly is already selected by hid 0x00090003, so choosing Button 3 for Normal clashes
            // with it.
            Open("[profile name=Clash version=3" + Controller + " [shifts" +
                " [shift guid=e8ba5133-845e-4098-ba2e-a44ac0d1be72 name=Normal]" +
                " [shift guid=00000000-0000-0000-0000-0000000000b1 name=Fly [selectionset [combo [buttonhid hid=0x00090003]]]]]]]]");
            string clash = null;
            bool okEnabled = true;
            ChooseFromHeader("Normal", "Shift State Buttons...", window =>
            {
                ChooseFromMenu(() => EditorTests.Click("Buttons...")(window), "Button 3");
                // The clash shows as the one red label, naming the other shift in quotes, while OK
                // stays disabled; Cancel leaves both shifts as they were.
                clash = EditorTests.All(window).OfType<Label>().Single(l => l.ForeColor == Color.Red).Text;
                okEnabled = EditorTests.All(window).OfType<Button>().Single(b => b.Text == "OK").Enabled;
                EditorTests.Click("Cancel")(window);
            });
            Assert.Contains("\"Fly\"", clash);
            Assert.False(okEnabled);
            Assert.Empty(Buttons(Header("Normal").Shift));
            Assert.Equal(new uint[] { 0x90003 }, Buttons(Header("Fly").Shift));
        }

        [Fact]
        public void ShiftsFallingBackToADeletedShiftFallBackWhereItDid()
        {
            // A has no fallback, B falls back to A, and C falls back to B.
            Open("[profile name=Fallbacks version=3" + Controller + " [shifts" +
                " [shift guid=00000000-0000-0000-0000-0000000000a1 name=A]" +
                " [shift guid=00000000-0000-0000-0000-0000000000b1 name=B fallback=00000000-0000-0000-0000-0000000000a1]" +
                " [shift guid=00000000-0000-0000-0000-0000000000c1 name=C fallback=00000000-0000-0000-0000-0000000000b1]]]]]");
            Shift a = Header("A").Shift, c = Header("C").Shift;
            // Deleting B moves C's fallback to A, where B led; deleting A then leaves C with no
            // fallback at all.
            ChooseFromHeader("B", "Delete Shift State");
            Assert.Equal(a.Guid, c.Fallback);
            ChooseFromHeader("A", "Delete Shift State");
            Assert.False(c.GotFallback);
            Assert.Equal(new[] { "C" }, Shifts);
        }
    }
}
