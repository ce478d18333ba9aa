/*
 * Drives the editor's grid view the way a user would and checks what reaches the profile, the
 * saved file and the screen. xUnit builds a new GridTests for each test. Its constructor clears
 * AlwaysCopySeedCommand, starts the editor, places the form and finds its one ViewGrid, and
 * Dispose closes editors and menus, stops the editor and restores the value. Bounds turns a cell
 * into client coordinates from the current scroll positions, so it has to be called after FindGrid
 * and after any scroll. Hover, Click and Key deliver raw window messages through Control.WndProc
 * and pump the message loop after each one, so the grid has reacted before anything is asserted.
 * Tests then read nodes through Node, Cell and Children, often after a round trip through
 * SaveAndReopen, which finds the grid again.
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
using Microsoft.Win32;
using NorvaDor;
using PInvoke;
using TorvavoEdit;
using Xunit;
using Zalvazo.Hid;
using Zalvazo.Menu;
using Zalvazo.ViewData;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The grid view's jobs on the Generic Controller, in the running MainForm: the mouse is put
    /// where a user points and the grid gets the window messages a user's mouse and keys send.
    /// </summary>
    public class GridTests : IDisposable
    {
        /// <summary>
        /// Hid values that the grid's cells and the controller's nodes are looked up by. 0x90002
        /// and 0x10034 appear inline where only a few tests need them.
        /// </summary>
        const uint Button1 = 0x90001, Button3 = 0x90003, XAxis = 0x10030, YAxis = 0x10031, Hat = 0x10039, MiniX = 0x10033, Pointer = 0x10001;
        /// <summary>
        /// Guids written into TwoShifts and compared against the profile. Normal is the shift that
        /// Shifted falls back to. Fire and Jump are commands the seed profile already holds, so
        /// picking Fire stores its guid directly and naming it later asks to copy it.
        /// </summary>
        const string Normal = "e8ba5133-845e-4098-ba2e-a44ac0d1be72", Fire = "9b790ecf-b618-4210-a453-7b99414ed059", Jump = "312d102b-2a67-4408-8768-cef017e5f482";
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER where the editor keeps AlwaysCopySeedCommand. The
        /// constructor clears the value and Dispose restores it, so each test starts with the copy
        /// question still asked.
        /// </summary>
        const string EditorKey = "Software\\Zalvazo\\ProfileEditor";

        /// <summary>
        /// Two shifts: in Normal the X axis moves the mouse along X; Shifted falls back to Normal,
        /// has its own unprogrammed X axis, a Y axis moving the mouse along X and Fire on Button 1.
        /// </summary>
        const string TwoShifts = "[profile name=Two version=3 [controllers [controller guid=3cde3379-47bb-4002-83d6-702b20a5e680 name='Generic Controller' [shifts\n" +
            "[shift guid=" + Normal + " name=Normal [assignments [axis hid=0x00010030 role=Mouse [mousex sensitivity=15]]]]\n" +
            "[shift guid=0c2f7a41-5d3e-4b8f-9a61-2e4d6c8b0f13 name=Shifted fallback=" + Normal + " [assignments\n" +
            "  [button hid=0x00090001 role=Bands [bands [band value=1 command=" + Fire + "]]]\n" +
            "  [axis hid=0x00010030 role=Unprogrammed] [axis hid=0x00010031 role=Mouse [mousex sensitivity=10]]]]]]]]";

        /// <summary>
        /// Control.WndProc is protected, so messages are handed to the control's handler by
        /// reflection, without going through the message queue. Each call boxes the Message struct
        /// into the argument array.
        /// </summary>
        static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Hosts the running MainForm. It is started in the constructor and disposed in Dispose,
        /// once for each test.
        /// </summary>
        readonly EditorTests editor = new EditorTests();
        /// <summary>
        /// The value as found before the test, or null when it was absent. Dispose writes it back,
        /// or deletes the value when it was absent.
        /// </summary>
        readonly object savedAlwaysCopy;
        /// <summary>
        /// Reassigned by FindGrid after New or Open, so helpers read the grid the form shows now
        /// rather than one it has replaced.
        /// </summary>
        ViewGrid grid;

        public GridTests()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(EditorKey))
            {
                // CreateSubKey creates the key when it is missing. DeleteValue with false does not
                // throw when the value is already absent.
                savedAlwaysCopy = key.GetValue("AlwaysCopySeedCommand");
                key.DeleteValue("AlwaysCopySeedCommand", false);
            }
            editor.Start();
            // On the screen (640 x 480 under xvfb-run), so the pointer can be put anywhere on it.
            editor.form.Bounds = new Rectangle(0, 0, 600, 460);
            FindGrid();
        }

        public void Dispose()
        {
            // Closes any open in-place editor, then the context menus, so none is left open when
            // the editor is disposed next.
            InplaceEditManager.Instance.Close(true);
            foreach (ColouredMenuStrip menu in Menus()) menu.Close();
            editor.Dispose();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(EditorKey))
            {
                // A value a test wrote, such as the 1 the seed-copy test stores, does not outlive
                // that test.
                if (savedAlwaysCopy == null) key.DeleteValue("AlwaysCopySeedCommand", false); else key.SetValue("AlwaysCopySeedCommand", savedAlwaysCopy);
            }
        }

        void FindGrid()
        {
            // Lets pending messages run for 100 ms so the form has created and laid out the grid
            // before it is searched. Single fails if the form holds no grid or more than one.
            EditorTests.Pump(100);
            grid = EditorTests.All(editor.form).OfType<ViewGrid>().Single();
        }

        Column Column(int index) { return grid.Grid.Columns[index]; }

        /// <summary>
        /// The first non-null cell with this hid in the column's visible order. OrderedCells also
        /// reaches the mini stick's child cells, which Cells holds only inside their group. First
        /// throws if no cell has the hid.
        /// </summary>
        ICell Cell(uint hid, int column = 0) { return Column(column).OrderedCells.First(c => c != null && c.Hid == hid); }

        /// <summary>
        /// The profile node that the column's shift holds for the hid, cast to the expected control
        /// type. A wrong type throws InvalidCastException.
        /// </summary>
        T Node<T>(uint hid, int column = 0) where T : NodeControl { return (T)Column(column).ShiftState.FindControl(hid); }

        /// <summary>
        /// Where the grid shows the cell now, in its client coordinates: columns side by side,
        /// rows under the header, a group's cells under its header row.
        /// </summary>
        Rectangle Bounds(ICell cell, int column = 0)
        {
            // Starts left of the client edge by the horizontal scroll, then adds each earlier
            // column's width plus a one-pixel divider. With 160-pixel columns and no scroll,
            // column 1 starts at x = 161.
            int x = -ScrollApi.ScrollApiClass.HScrollPos(grid.Handle);
            for (int c = 0; c < column; c++) x += Column(c).Width + 1;
            // Rows start below the tallest header cell and its one-pixel line, moved up by the
            // vertical scroll.
            int y = grid.Grid.MaxHeaderCellHeight + 1 - ScrollApi.ScrollApiClass.VScrollPos(grid.Handle);
            // Walks the top-level rows, adding each row's height (the tallest cell in that row
            // across the columns). The cell has to be a top-level cell or a group's child, because
            // the loop ends only when it finds one of these.
            for (int row = 0; ; y += grid.Grid.MaxRowHeight(row++))
            {
                ICell top = Column(column).Cells[row];
                // The row's height less one pixel for the line between rows.
                if (top == cell) return new Rectangle(x, y, Column(column).Width, grid.Grid.MaxRowHeight(row) - 1);
                CellGroup group = top as CellGroup;
                if (group != null && group.ChildCells.Contains(cell))
                {
                    // A group's children start one header row and its divider below the group's
                    // top. Each earlier child's height is added, so the mini stick's second axis
                    // sits one child-height below the first.
                    int childY = y + CellBase.CellHeight + 1;
                    foreach (ICell child in group.ChildCells.TakeWhile(c => c != cell)) childY += child.Height;
                    // Child cells are 6 pixels narrower than the column and one pixel shorter for
                    // their dividing line.
                    return new Rectangle(x, childY, Column(column).Width - 6, cell.Height - 1);
                }
            }
        }

        /// <summary>
        /// Ten pixels in from the cell's right edge and down from its top: the point the tests
        /// press to open a cell's menu.
        /// </summary>
        static Point MenuButton(Rectangle cell) { return new Point(cell.Right - 10, cell.Y + 10); }

        static void Send(Control control, int message, int wParam, Point point)
        {
            // lParam packs client coordinates the way window mouse messages carry them, with Y in
            // the high word and X in the low 16 bits. For (20, 10) that is 0x000A0014. The mask
            // keeps a negative X from spilling into Y's word.
            Message m = Message.Create(control.Handle, message, (IntPtr)wParam, (IntPtr)((point.Y << 16) | (point.X & 0xffff)));
            WndProc.Invoke(control, new object[] { m });
        }

        /// <summary>
        /// Puts the pointer on the point and moves it there a pixel at a time.
        /// </summary>
        void Hover(Control control, Point point)
        {
            // Sets the system cursor so anything that reads Cursor.Position agrees with the
            // message. It then sends a single WM_MOUSEMOVE (0x200) with no button flags, and the
            // pump lets hot tracking and cursor changes run.
            Cursor.Position = control.PointToScreen(point);
            Send(control, 0x200, 0, point);
            EditorTests.Pump(50);
        }

        /// <summary>
        /// Presses a button at the point and lets it go there, or at release when given; the
        /// release goes to the control that took the mouse.
        /// </summary>
        void Click(Control control, Point point, MouseButtons button = MouseButtons.Left, Point? release = null)
        {
            // The left button uses WM_LBUTTONDOWN/UP (0x201/0x202) with MK_LBUTTON (1). Any other
            // button is sent as the right one: 0x204/0x205 with MK_RBUTTON (2).
            bool left = button == MouseButtons.Left;
            // The hover before the press leaves the grid as a real pointer would, with the cell
            // under it selected.
            Hover(control, point);
            Send(control, left ? 0x201 : 0x204, left ? 1 : 2, point);
            EditorTests.Pump(50);
            // After the press, whichever control holds mouse capture gets the rest of the click:
            // the one pressed, or any control inside the grid such as an opened editor. With no
            // capture, the pressed control gets it. The end point goes through screen coordinates
            // into that control's client space.
            Control target = new[] { control }.Concat(EditorTests.All(grid)).FirstOrDefault(c => c.Capture) ?? control;
            Point end = release ?? point;
            // A release somewhere else is a drag: the cursor moves, and the capturing control gets
            // one mouse-move with the button flag held before the button goes up.
            if (release != null)
            {
                Cursor.Position = control.PointToScreen(end);
                Send(target, 0x200, left ? 1 : 2, target.PointToClient(control.PointToScreen(end)));
            }
            Send(target, left ? 0x202 : 0x205, 0, target.PointToClient(control.PointToScreen(end)));
            EditorTests.Pump(100);
        }

        /// <summary>
        /// A key pressed on the control: first as the message loop offers it (command keys), then
        /// to the control itself.
        /// </summary>
        static void Key(Control control, Keys key)
        {
            // WM_KEYDOWN (0x100) with the key code in wParam. lParam carries no repeat count or
            // scan code.
            Message down = Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
            // When PreProcessMessage returns true, a command or dialog key was handled there, as
            // the message loop would do before dispatch. In that case neither WM_KEYDOWN nor
            // WM_KEYUP reaches the control.
            if (!control.PreProcessMessage(ref down))
            {
                WndProc.Invoke(control, new object[] { down });
                // A key such as Enter or Escape can close and dispose an in-place editor, so
                // WM_KEYUP (0x101) goes only to a control that still exists.
                if (!control.IsDisposed) WndProc.Invoke(control, new object[] { Message.Create(control.Handle, 0x101, (IntPtr)key, IntPtr.Zero) });
            }
            EditorTests.Pump(50);
        }

        static IEnumerable<ColouredMenuStrip> Menus()
        {
            // ToList takes a snapshot, so Dispose can close menus while it iterates without the
            // set of open menus changing under it.
            return EditorTests.OpenMenus().OfType<ColouredMenuStrip>().ToList();
        }

        /// <summary>
        /// The texts of the open menu's items, "(x)" after a checked one and "(-)" after a
        /// disabled one.
        /// </summary>
        static string[] MenuItems()
        {
            // Single requires exactly one open menu, and separators and other non-menu items are
            // skipped. A checked, disabled item reads, for example, "Fallback (x) (-)".
            return Menus().Single().Items.OfType<ToolStripMenuItem>().Select(i => i.Text + (i.Checked ? " (x)" : "") + (i.Enabled ? "" : " (-)")).ToArray();
        }

        static void Pick(string text)
        {
            ColouredMenuStrip menu = Menus().Single();
            // Single throws unless exactly one item has this text. PerformClick runs the item's
            // handler, then the menu is closed and messages are pumped so the change lands before
            // anything is asserted.
            menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == text).PerformClick();
            menu.Close();
            EditorTests.Pump(100);
        }

        T Editor<T>() where T : Control { return EditorTests.All(grid).OfType<T>().Single(); }

        /// <summary>
        /// True while any control implementing IInplaceEdit is inside the grid.
        /// </summary>
        bool Editing { get { return EditorTests.All(grid).Any(c => c is IInplaceEdit); } }

        /// <summary>
        /// Types keys into an open command editor, names the command when a name is given, and
        /// presses Enter.
        /// </summary>
        void TypeCommand(string name, params Keys[] keys)
        {
            // Both Single calls below require exactly two boxes: a read-only one that records key
            // presses and an editable one for the name.
            TextBox[] boxes = EditorTests.All(Editor<ActionCommandEditor>()).OfType<TextBox>().ToArray();
            TextBox keysBox = boxes.Single(b => b.ReadOnly);
            foreach (Keys key in keys) Key(keysBox, key);
            // With no name, the command keeps the editor's own default name, which the button test
            // reads as "Button 1 Untitled".
            if (name != null) boxes.Single(b => !b.ReadOnly).Text = name;
            // Enter on the keys box commits the command and closes the editor.
            Key(keysBox, Keys.Return);
        }

        void AssertChanged()
        {
            // Checks both the document's dirty flag and the " *" that the title bar shows for it.
            Assert.True(editor.Doc.IsDirty);
            Assert.EndsWith(" *", editor.form.Text);
        }

        /// <summary>
        /// Saves the profile under a new name, starts a new one and opens the saved one again;
        /// returns the file's text.
        /// </summary>
        string SaveAndReopen()
        {
            string path = editor.NewProfilePath("grid");
            // Save As writes the file at path. New then clears the document, so Open has to load
            // everything back from the file rather than from memory.
            EditorTests.Answer(() => editor.Field<ToolStripMenuItem>("m_toolStripMenuItemSaveAs").PerformClick(), EditorTests.Choose(path));
            EditorTests.Answer(() => editor.Field<ToolStripButton>("m_toolStripButtonNew").PerformClick());
            EditorTests.Answer(() => editor.Field<ToolStripButton>("m_toolStripButtonOpen").PerformClick(), EditorTests.Choose(path));
            // Open replaces the grid's data, so the grid is found again. Nodes fetched before this
            // point belong to the old document and must be fetched again.
            FindGrid();
            return File.ReadAllText(path);
        }

        void OpenTwoShifts()
        {
            string path = editor.NewProfilePath("two");
            // The profile text is written to a fresh path and opened through the toolbar, as a
            // user would open it.
            File.WriteAllText(path, TwoShifts);
            EditorTests.Answer(() => editor.Field<ToolStripButton>("m_toolStripButtonOpen").PerformClick(), EditorTests.Choose(path));
            FindGrid();
        }

        /// <summary>
        /// Drags the column's right edge in the header by dx.
        /// </summary>
        void Widen(int column, int dx)
        {
            Control header = EditorTests.All(grid).OfType<ViewGridHeader>().Single();
            // The right edge of the column's first cell lines up with its header edge. The press
            // is 8 pixels down in the header and the release is dx further across, so Widen(0, 90)
            // turns a 160-pixel column into a 250-pixel one.
            int edge = Bounds(Column(column).Cells[0], column).Right;
            Click(header, new Point(edge, 8), MouseButtons.Left, new Point(edge + dx, 8));
        }

        [Fact]
        public void GridOpensOnTheSeedAndAfterNewAndOpen()
        {
            // The seed profile shows one column. Same checks that the column holds the
            // controller's first shift node itself.
            Assert.Equal(new[] { "Normal" }, grid.Grid.Columns.Select(c => c.ShiftState.Name));
            Assert.Same(editor.Doc.CurrentController.FindChildRecursive(ShiftList.StaticTag).GetChild(0), Column(0).ShiftState);

            // New is answered and the grid is found again. The column then shows the new
            // document's first shift.
            EditorTests.Answer(() => editor.Field<ToolStripButton>("m_toolStripButtonNew").PerformClick());
            FindGrid();
            Assert.Same(editor.Doc.CurrentController.FindChildRecursive(ShiftList.StaticTag).GetChild(0), Column(0).ShiftState);

            OpenTwoShifts();
            Assert.Equal(new[] { "Normal", "Shifted" }, grid.Grid.Columns.Select(c => c.ShiftState.Name));
            Assert.True(grid.Visible);
        }

        [Fact]
        public void GridShowsEveryControlOfEveryShiftWithItsAssignment()
        {
            OpenTwoShifts();
            ControlList controls = (ControlList)editor.Doc.CurrentController.FindChildRecursive(ControlList.StaticTag);
            foreach (Column column in grid.Grid.Columns)
            {
                // Each column lists every control of the controller in this order, whether or not
                // the shift assigns it.
                Assert.Equal(new[] { "Button 1", "Button 2", "Button 3", "X Axis", "Y Axis", "Hat", "Slider Up", "Slider Down", "Mini Stick", "Mouse Pointer" },
                    column.Cells.Select(c => NodeControl.FindControl(c.Hid, controls).Name));
                // The ninth row is a group holding the mini stick's two axes.
                Assert.Equal(new uint[] { MiniX, 0x10034 }, ((CellGroup)column.Cells[8]).ChildCells.Select(c => c.Hid));
            }
            // Rows line up across the shifts: Normal's banded Y axis sets the height of Shifted's.
            Assert.Equal(Cell(YAxis, 0).Height, Cell(YAxis, 1).Height);
            // In a shift with fewer controls the mini stick's cells past them stay out of its order.
            Shift few = Shift.CreateNode(null);
            few.Controls.AddRange(Column(0).ShiftState.Controls.Take(Column(0).Cells[8].Index + 1));
            Column shorter = new Column { ShiftState = few };
            shorter.AddCell(Column(0).Cells[8]);
            Assert.Same(Column(0).Cells[8], shorter.OrderedCells.Last());

            // Shifted's Button 1 shows Fire and its key where Normal's shows its name only.
            using (Bitmap picture = new Bitmap(grid.Width, grid.Height))
            {
                // DrawToBitmap renders the grid as it is painted, and Bounds gives each cell's
                // area in that picture.
                grid.DrawToBitmap(picture, new Rectangle(Point.Empty, grid.Size));
                // A margin of more than 100 dark pixels in Shifted's Button 1 cell stands for the
                // command name and key it draws beyond the control's name.
                Assert.True(DarkPixels(picture, Bounds(Cell(Button1, 1), 1)) > DarkPixels(picture, Bounds(Cell(Button1, 0), 0)) + 100);
            }
        }

        [Fact]
        public void HoverHotTracksThePartUnderTheMouseAndShowsItsCursor()
        {
            Rectangle button = Bounds(Cell(Button1));
            // Twenty pixels in is the name area, which shows a text cursor. The hit test gives a
            // 160-wide row at x = 20 the same IBeam.
            Hover(grid, new Point(button.X + 20, button.Y + 10));
            Assert.Same(Cell(Button1), grid.SelectedCell);
            Assert.True(Cell(Button1).Selected);
            Assert.Equal(Cursors.IBeam, grid.Cursor);

            Rectangle axis = Bounds(Cell(XAxis));
            // Forty across and 50 down is inside the banded axis's body, which hot-tracks with a
            // hand.
            Hover(grid, new Point(axis.X + 40, axis.Y + 50));
            Assert.Same(Cell(XAxis), grid.SelectedCell);
            Assert.False(Cell(Button1).Selected);
            Assert.Equal(Cursors.Hand, grid.Cursor);

            // The same offset from the Hat's top as from the axis's top, so the pointer lands in
            // the same part of the Hat cell.
            Hover(grid, new Point(axis.X + 40, axis.Y + 50 + Bounds(Cell(Hat)).Y - axis.Y));
            Assert.Same(Cell(Hat), grid.SelectedCell);
            Assert.Equal(Cursors.Hand, grid.Cursor);

            // On the column's right edge the cursor becomes a splitter. Twenty pixels past that
            // edge lies outside every cell, so nothing is selected.
            Hover(grid, new Point(axis.Right, axis.Y + 5));
            Assert.Equal(Cursors.VSplit, grid.Cursor);
            Hover(grid, new Point(axis.Right + 20, axis.Y + 5));
            Assert.Null(grid.SelectedCell);
            Assert.Equal(Cursors.Arrow, grid.Cursor);

            // The mini stick's axes are cells of their own.
            Key(grid, Keys.End);
            Rectangle mini = Bounds(Cell(MiniX));
            Hover(grid, new Point(mini.X + 40, mini.Y + 50));
            Assert.Same(Cell(MiniX), grid.SelectedCell);
        }

        [Fact]
        public void KeysTheWheelAndTheScrollBarsScroll()
        {
            OpenTwoShifts();
            // A small form makes both scroll bars appear, and the pump lets the resize and layout
            // finish.
            editor.form.Size = new Size(300, 260);
            EditorTests.Pump(200);
            Func<int> top = () => ScrollApi.ScrollApiClass.VScrollPos(grid.Handle);
            Func<int> left = () => ScrollApi.ScrollApiClass.HScrollPos(grid.Handle);

            // Down scrolls one row: a cell height plus its divider.
            Key(grid, Keys.Down);
            Assert.Equal(CellBase.CellHeight + 1, top());
            // WM_MOUSEWHEEL (0x20A) with one notch (120) in wParam's high word is a forward turn,
            // and it scrolls back to the top.
            Send(grid, 0x20A, 120 << 16, new Point(10, 10));
            Assert.Equal(0, top());
            // Page Down moves by more than two rows. End then goes to the last position, and Down
            // leaves it there.
            Key(grid, Keys.Next);
            int page = top();
            Assert.True(page > 2 * (CellBase.CellHeight + 1));
            Key(grid, Keys.End);
            int last = top();
            Assert.True(last > page);
            Key(grid, Keys.Down);
            Assert.Equal(last, top());
            Key(grid, Keys.Home);
            Assert.Equal(0, top());

            VScrollBar bar = EditorTests.All(grid).OfType<VScrollBar>().Single(b => b.Visible);
            // A press 5 pixels above the bottom of the vertical bar hits its down arrow and
            // scrolls one row.
            Click(bar, new Point(bar.Width / 2, bar.Height - 5));
            Assert.Equal(CellBase.CellHeight + 1, top());

            // Right scrolls across by one 160-pixel column and its divider, giving 161. A press
            // near the horizontal bar's left end scrolls back.
            Key(grid, Keys.Right);
            Assert.Equal(161, left());
            HScrollBar across = EditorTests.All(grid).OfType<HScrollBar>().Single(b => b.Visible);
            Click(across, new Point(5, across.Height / 2));
            Assert.Equal(0, left());
        }

        [Fact]
        public void DraggingAColumnsEdgeChangesItsWidth()
        {
            // Dragged 90 pixels to the right, the first column ends 250 wide.
            Widen(0, 90);
            Assert.Equal(250, Column(0).Width);
            // A column is never narrower than it starts.
            Widen(0, -200);
            Assert.Equal(Zalvazo.ViewData.Grid.InitialColumnWidth, Column(0).Width);
        }

        [Fact]
        public void DraggingAShiftColumnMovesIt()
        {
            OpenTwoShifts();
            Control header = EditorTests.All(grid).OfType<ViewGridHeader>().Single();
            Shift normal = Column(0).ShiftState;
            // Pressed 40 pixels into the first column's header and released 40 into the second's,
            // the drag puts Normal after Shifted.
            Click(header, new Point(40, 8), MouseButtons.Left, new Point(Column(0).Width + 40, 8));
            Assert.Equal(new[] { "Shifted", "Normal" }, grid.Grid.Columns.Select(c => c.ShiftState.Name));
            // Only the view changes: the profile keeps its shifts' order.
            Assert.Same(normal, editor.Doc.CurrentController.FindChildRecursive(ShiftList.StaticTag).GetChild(0));
            Assert.False(editor.Doc.IsDirty);

            // Where dragging is off, a press and a release over another column move nothing.
            grid.ColumnDraggingEnabled = false;
            Click(header, new Point(40, 8), MouseButtons.Left, new Point(Column(0).Width + 40, 8));
            Assert.Equal(new[] { "Shifted", "Normal" }, grid.Grid.Columns.Select(c => c.ShiftState.Name));
        }

        [Fact]
        public void TheShiftCommandIsEditedInPlaceAndKeepsItsNode()
        {
            Control header = EditorTests.All(grid).OfType<ViewGridHeader>().Single();
            List<object> heard = new List<object>();
            ((Zalvazo.Interfaces.IProfileEvents)EditorTests.Get(editor.form, "ProfileEvents")).ControlDataChange.Register(args => heard.Add(args.Data));
            // Each pass opens the header's menu 10 pixels in from the right edge and sets the
            // shift's command with the F key.
            foreach (string name in new[] { "Boost", "Turbo" })
            {
                Click(header, new Point(Column(0).Width - 10, 8));
                Pick("Shift State Command");
                TypeCommand(name, Keys.F);
            }
            // Single shows that one command remains, so the second pass renamed the same node. The
            // change event's next-to-last data item is that command.
            CommandAction turbo = Children<CommandAction>(Commands).Single();
            Assert.Equal("Turbo", turbo.Name);
            Assert.Same(turbo, heard[heard.Count - 2]);
        }

        [Fact]
        public void AGraphicsPageReleasesItsGraphics()
        {
            using (Graphics graphics = grid.CreateGraphics())
            {
                // A 10 x 10 page at (5, 5) over the grid's Graphics. StartPaint has to succeed
                // before FinishPaint.
                GraphicsPage page = new GraphicsPage(graphics, new Rectangle(5, 5, 10, 10));
                Assert.True(page.StartPaint());
                page.FinishPaint();
                page.Dispose();
                // After the page is disposed its Graphics is disposed too, and System.Drawing
                // throws ArgumentException when a property of a disposed Graphics is read.
                Assert.Throws<ArgumentException>(() => page.graphics.PageUnit);
            }
        }

        static IEnumerable<T> Children<T>(Base node) where T : Base
        {
            // Yields the node's direct children of type T in node order. Deeper descendants are
            // not visited.
            foreach (Base child in node) if (child is T) yield return (T)child;
        }

        static PersistRole.EnumRoleType Role(ControlProgrammable control) { return control.RoleType; }

        [Fact]
        public void AnAxisRoleChangesFromItsMenuAndClashingMouseRolesAreRefused()
        {
            OpenTwoShifts();
            Click(grid, MenuButton(Bounds(Cell(YAxis))));
            // Normal's Y axis is banded, so Bands is checked and Edit Bands is offered. Mouse X is
            // disabled because Normal's X already moves the mouse along X.
            Assert.Equal(new[] { "Unprogrammed", "Fallback", "Bands (x)", "Directional Axis", "Mouse X (-)", "Mouse Y", "Edit Bands" }, MenuItems());
            Pick("Mouse Y");
            // Mouse Y is stored as the Mouse2 role.
            Assert.Equal(PersistRole.EnumRoleType.Mouse2, Role(Node<ControlAxis>(YAxis)));
            AssertChanged();

            // Shifted's X would fall back to Normal's Mouse X while Shifted's Y has it.
            Click(grid, Bounds(Cell(XAxis, 1), 1).Location + new Size(30, 10), MouseButtons.Right);
            // Shifted's X is unprogrammed. Fallback is disabled because falling back would give it
            // Normal's Mouse X while Shifted's Y holds Mouse X, and Mouse X is disabled for the
            // same reason.
            Assert.Equal(new[] { "Unprogrammed (x)", "Fallback (-)", "Bands", "Directional Axis", "Mouse X (-)", "Mouse Y" }, MenuItems());
            Pick("Directional Axis");
            Click(grid, MenuButton(Bounds(Cell(YAxis, 1), 1)));
            // Moving Shifted's Y off the mouse role lets Shifted's X take Fallback next.
            Pick("Bands");
            Click(grid, MenuButton(Bounds(Cell(XAxis, 1), 1)));
            Pick("Fallback");
            // Falling back to Normal's X, Shifted's X now moves the mouse along X there.
            Click(grid, MenuButton(Bounds(Cell(YAxis, 1), 1)));
            Assert.Contains("Mouse X (-)", MenuItems());
            Pick("Unprogrammed");

            SaveAndReopen();
            // Normal keeps Mouse and Mouse2. Shifted's X, set to Fallback, is saved with NoRole,
            // and its Y is saved as Unprogrammed.
            Assert.Equal(new[] { PersistRole.EnumRoleType.Mouse, PersistRole.EnumRoleType.Mouse2, PersistRole.EnumRoleType.NoRole, PersistRole.EnumRoleType.Unprogrammed },
                new[] { Node<ControlAxis>(XAxis), Node<ControlAxis>(YAxis), Node<ControlAxis>(XAxis, 1), Node<ControlAxis>(YAxis, 1) }.Select(Role).ToArray());
            // The fallback axis cell is one unit high.
            Assert.Equal(1, Cell(XAxis, 1).NCellUnitsHigh);
        }

        uint[] BandValues(uint hid) { return Children<Band>(Node<ControlAxis>(hid).FindChild(Bands.StaticTag)).Select(b => b.Value).ToArray(); }

        [Fact]
        public void AnAxisBandsAreEditedInPlace()
        {
            Rectangle axis = Bounds(Cell(XAxis));
            // Hovering selects the axis cell before the press at x = 105, where the hit test
            // reports the banded axis's edit part with a hand.
            Hover(grid, new Point(axis.X + 40, axis.Y + 50));
            Click(grid, new Point(axis.X + 105, axis.Y + 10));
            InplaceBandEditor bands = Editor<InplaceBandEditor>();
            // The band area starts below the editor's title row. at(p) maps a percentage to a y
            // inside it; at(50), for example, is top plus half the remaining height, rounded.
            int top = CellBase.CellHeight + 1, height = bands.Height - top;
            Func<int, int> at = percent => top + (int)Math.Round(height * percent / 100f);

            // A click, a drag from 50 % to 70 %, a click at 20 % and a right click at 70 % end
            // with one divider at 20 %. Until Enter, the node still holds only its 100 band.
            Click(bands, new Point(50, at(50)));
            Click(bands, new Point(50, at(50)), MouseButtons.Left, new Point(50, at(70)));
            Click(bands, new Point(50, at(20)));
            Click(bands, new Point(50, at(70)), MouseButtons.Right);
            Assert.Equal(new uint[] { 100 }, BandValues(XAxis));
            // Enter commits the bands to the node and closes the editor.
            Key(bands, Keys.Return);
            Assert.False(Editing);
            Assert.Equal(new uint[] { 20, 100 }, BandValues(XAxis));
            AssertChanged();

            // The saved file holds the new band without a command.
            Assert.Contains("[band value=20]", SaveAndReopen());
            Assert.Equal(new uint[] { 20, 100 }, BandValues(XAxis));
        }

        CommandList Commands { get { return (CommandList)editor.Doc.CurrentProfile.FindChild(CommandList.StaticTag); } }

        [Fact]
        public void CommandsAreTypedInPlaceOrPickedFromTheMenuAndSeedCommandsAreCopiedAfterAsking()
        {
            Rectangle axis = Bounds(Cell(YAxis));
            // Forty across and 50 down in the banded Y axis opens the command editor on its band.
            // The new command's block keeps the key, and the band stores the command's guid.
            Click(grid, new Point(axis.X + 40, axis.Y + 50));
            TypeCommand("Dash", Keys.D);
            CommandAction dash = Children<CommandAction>(Commands).Single();
            Assert.Equal("Dash", dash.Name);
            Assert.Equal("D", ((ActionBlock)dash.GetChild(0)).Key);
            Assert.Equal(dash.Guid, ((Band)Node<ControlAxis>(YAxis).FindChild(Bands.StaticTag).GetChild(0)).Command);
            AssertChanged();

            Click(grid, MenuButton(Bounds(Cell(XAxis))));
            Pick("Directional Axis");
            Rectangle down = Bounds(Cell(XAxis));
            // The directional cell's third row, two rows and their dividers below its top,
            // narrowed like a child cell. Its menu button sets the Down command.
            down = new Rectangle(down.X, down.Y + 2 * (CellBase.CellHeight + 1), down.Width - 6, CellBase.CellHeight);
            Click(grid, MenuButton(down));
            // The profile's commands come first, then Unprogrammed, then Fallback, which is
            // checked before any pick.
            Assert.Equal(new[] { "Dash", "Fire", "Jump", "Unprogrammed", "Fallback (x)" }, MenuItems());
            Pick("Fire");
            Directional directional = (Directional)Node<ControlAxis>(XAxis).FindChild(Directional.StaticTag);
            Assert.Equal(new Guid(Fire), directional.Down);

            // Fire is the seed's: naming it asks first, and the copy gets the new name.
            List<string> asked = EditorTests.Answer(() => Click(grid, new Point(down.X + 10, down.Y + 10)),
                window => { EditorTests.All(window).OfType<CheckBox>().Single().Checked = true; EditorTests.Click("Copy")(window); });
            // The dialog's name starts with SeedCommandNotify. Ticking its check box before Copy
            // stores 1 in AlwaysCopySeedCommand.
            Assert.StartsWith("SeedCommandNotify", asked.Single());
            TypeCommand("My Fire");
            CommandAction copy = Children<CommandAction>(Commands).Single(c => c.Name == "My Fire");
            // The copy keeps the seed command's single ControlKey block and replaces Fire in the
            // direction.
            Assert.Equal(new[] { "ControlKey" }, Children<ActionBlock>(copy).Select(b => b.Key));
            Assert.Equal(copy.Guid, directional.Down);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(EditorKey)) Assert.Equal(1, key.GetValue("AlwaysCopySeedCommand"));

            // From then on it copies without asking.
            Rectangle up = new Rectangle(down.X, down.Y - CellBase.CellHeight - 1, down.Width, down.Height);
            // With the value set, naming Jump opens the editor with no dialog. Escape then drops
            // that edit.
            Click(grid, MenuButton(up));
            Pick("Jump");
            Assert.Empty(EditorTests.Answer(() => Click(grid, new Point(up.X + 10, up.Y + 10))));
            Assert.True(Editing);
            Key(EditorTests.All(Editor<ActionCommandEditor>()).OfType<TextBox>().First(), Keys.Escape);

            string saved = SaveAndReopen();
            Assert.Contains("name='My Fire'", saved);
            Assert.Contains("name=Dash", saved);
            // After reopening, the directional node is fetched again from the new document. Down
            // names the copy and Up still resolves to Jump.
            directional = (Directional)Node<ControlAxis>(XAxis).FindChild(Directional.StaticTag);
            Assert.Equal(new[] { "My Fire", "Jump" }, new[] { directional.Down, directional.Up }.Select(g => SDDataManipulation.FindCommand(Commands, g).Name));
        }

        [Fact]
        public void SensitivityIsSetWithTheSliders()
        {
            Widen(0, 240);
            Click(grid, MenuButton(Bounds(Cell(XAxis))));
            Pick("Mouse X");
            Click(grid, MenuButton(Bounds(Cell(YAxis))));
            Pick("Directional Axis");
            Rectangle x = Bounds(Cell(XAxis)), y = Bounds(Cell(YAxis));
            Point xEnd = new Point(x.Right - 23, x.Y + 10), yEnd = new Point(y.Right - 23, y.Y + 10);

            Click(grid, xEnd);
            MouseX mouse = (MouseX)Node<ControlAxis>(XAxis).FindChild(MouseX.StaticTag);
            Assert.Equal(30u, mouse.Sensitivity);
            // Dragged off its left end, a slider stops at its least.
            Click(grid, xEnd, MouseButtons.Left, new Point(x.X + x.Width / 2, x.Y + 10));
            Assert.Equal(1u, mouse.Sensitivity);
            Click(grid, yEnd);
            Directional directional = (Directional)Node<ControlAxis>(YAxis).FindChild(Directional.StaticTag);
            Assert.Equal(60u, directional.Sensitivity);
            Assert.False(Editing || EditorTests.All(grid).OfType<SensitivitySlider>().Any());
            AssertChanged();

            string saved = SaveAndReopen();
            Assert.Contains("[mousex sensitivity=1]", saved);
            Assert.Equal(60u, ((Directional)Node<ControlAxis>(YAxis).FindChild(Directional.StaticTag)).Sensitivity);
        }

        [Fact]
        public void ButtonsHatsMiniSticksAndThePointerAreEditedFromTheirCells()
        {
            // The file is written under a temporary name and then renamed, so the device folder
            // never shows a half-written pad file. SIMULATED_DEVICES must be set.
            string device = Path.Combine(Environment.GetEnvironmentVariable("SIMULATED_DEVICES"), "pad.device");
            File.WriteAllText(device + ".part", EditorTests.Pad);
            File.Move(device + ".part", device);
            // MainForm keeps its device readers in a private static list. The test waits until the
            // pad's reader is there so that latching can reach it.
            List<HidReadDevice> readers = (List<HidReadDevice>)typeof(MainForm).GetField("lDeviceReaders", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(EditorTests.PumpUntil(() => readers.Count == 1));

            Rectangle button = Bounds(Cell(Button1));
            // One hundred pixels in is Button 1's command part. F5 is recorded with no name.
            Click(grid, new Point(button.X + 100, button.Y + 10));
            TypeCommand(null, Keys.F5);
            Band pressed = (Band)Node<ControlButton>(Button1).FindChild(Bands.StaticTag).GetChild(0);
            Assert.Equal("Button 1 Untitled", SDDataManipulation.FindCommand(Commands, pressed.Command).Name);
            AssertChanged();

            Click(grid, Bounds(Cell(Button3)).Location + new Size(30, 10), MouseButtons.Right);
            Assert.Equal("Latched", MenuItems().Last());
            Pick("Latched");
            Assert.True(((ControlButton)NodeControl.FindControl(Button3, (ControlList)editor.Doc.CurrentController.FindChildRecursive(ControlList.StaticTag))).Latched);
            // Latching updates both the profile node and the live reader's button for the same
            // hid.
            Assert.True(readers.Single().ControlButtons[Button3].IsLatched);

            Rectangle hat = Bounds(Cell(Hat));
            // Right of the Hat's centre and one row down, so the Jump pick lands on the band with
            // value 1.
            Click(grid, new Point(hat.X + hat.Width / 2 + 5, hat.Y + CellBase.CellHeight + 10), MouseButtons.Right);
            Pick("Jump");
            Assert.Equal(new Guid(Jump), Children<Band>(Node<ControlHat>(Hat).FindChild(Bands.StaticTag)).Single(b => b.Value == 1).Command);

            Key(grid, Keys.End);
            // The mini stick was brought into view by End above, so its cell's bounds can be read.
            Click(grid, MenuButton(Bounds(Cell(MiniX))));
            Pick("Mouse Y");
            Assert.Equal(PersistRole.EnumRoleType.Mouse2, Role(Node<ControlAxis>(MiniX)));

            // The pointer moves the mouse and takes nothing: its cell opens no menu.
            Rectangle pointer = Bounds(Cell(Pointer));
            Click(grid, new Point(pointer.X + 30, pointer.Y + 10), MouseButtons.Right);
            Assert.Empty(Menus());

            string saved = SaveAndReopen();
            Assert.Contains("latched=true", saved);
            Assert.Equal(new Guid(Jump), Children<Band>(Node<ControlHat>(Hat).FindChild(Bands.StaticTag)).Single(b => b.Value == 1).Command);
            Assert.Equal(PersistRole.EnumRoleType.Mouse2, Role(Node<ControlAxis>(MiniX)));
            Assert.Equal("Button 1 Untitled", SDDataManipulation.FindCommand(Commands, ((Band)Node<ControlButton>(Button1).FindChild(Bands.StaticTag).GetChild(0)).Command).Name);
            File.Delete(device);
            // Deleting the device file removes its reader, leaving the static list empty again.
            Assert.True(EditorTests.PumpUntil(() => readers.Count == 0));
        }

        [Fact]
        public void AnInPlaceEditIsKeptOnEnterOrAClickElsewhereAndDroppedOnEscapeOrAScroll()
        {
            // A button's command is its first band's guid, or Guid.Empty while the button has no
            // Bands node.
            Func<uint, Guid> command = hid => Node<ControlButton>(hid).FindChild(Bands.StaticTag) == null ? Guid.Empty : ((Band)Node<ControlButton>(hid).FindChild(Bands.StaticTag).GetChild(0)).Command;
            // The point 20, 10 from a cell's corner is its name area, where a press opens the
            // command editor.
            Point name = new Point(20, 10);
            Click(grid, Bounds(Cell(Button1)).Location + (Size)name);
            TypeCommand(null, Keys.A);
            Assert.NotEqual(Guid.Empty, command(Button1));

            Click(grid, Bounds(Cell(0x90002)).Location + (Size)name);
            Key(EditorTests.All(Editor<ActionCommandEditor>()).OfType<TextBox>().Single(b => b.ReadOnly), Keys.B);
            // A key typed for the second button, followed by a right click on another cell, closes
            // the editor and keeps the command.
            Click(grid, Bounds(Cell(Button3)).Location + new Size(30, 10), MouseButtons.Right);
            Assert.False(Editing);
            Assert.NotEqual(Guid.Empty, command(0x90002));
            foreach (ColouredMenuStrip menu in Menus()) menu.Close();

            Click(grid, Bounds(Cell(Button3)).Location + (Size)name);
            TextBox keys = EditorTests.All(Editor<ActionCommandEditor>()).OfType<TextBox>().Single(b => b.ReadOnly);
            Key(keys, Keys.C);
            // Escape drops the edit, so Button 3 gets no command.
            Key(keys, Keys.Escape);
            Assert.False(Editing);
            Assert.Equal(Guid.Empty, command(Button3));

            editor.form.Size = new Size(300, 260);
            EditorTests.Pump(200);
            Click(grid, Bounds(Cell(Button3)).Location + (Size)name);
            Key(EditorTests.All(Editor<ActionCommandEditor>()).OfType<TextBox>().Single(b => b.ReadOnly), Keys.C);
            VScrollBar bar = EditorTests.All(grid).OfType<VScrollBar>().Single(b => b.Visible);
            // Scrolling with the bar drops the open edit too.
            Click(bar, new Point(bar.Width / 2, bar.Height - 5));
            Assert.False(Editing);
            Assert.Equal(Guid.Empty, command(Button3));
            // Only the two kept edits created commands.
            Assert.Equal(2, Children<CommandAction>(Commands).Count());
        }

        [Fact]
        public void HitTestingFindsThePartOfACellUnderAPoint()
        {
            OpenTwoShifts();
            // A one-row rectangle and a rectangle four rows tall with their dividers, both 160
            // wide at the origin, used as cell areas to test against.
            Rectangle row = new Rectangle(0, 0, 160, CellBase.CellHeight - 1), tall = new Rectangle(0, 0, 160, 4 * (CellBase.CellHeight + 1) - 1);
            // Returns "none" on a miss. Otherwise it returns the token, prefixed with "child "
            // when a child cell was hit and followed by " hand" or " text" for the cursor that
            // part shows.
            Func<ICell, Rectangle, int, int, string> part = (cell, r, x, y) =>
            {
                ViewGrid.HitTestCells hit = new ViewGrid.HitTestCells();
                if (!hit.HitTestCell(x, y, grid, 0, 0, cell, r.X, r.Y, r.Width, r.Height)) return "none";
                return (hit.Cell == cell ? "" : "child ") + hit.Token + (hit.Cursor == Cursors.Hand ? " hand" : hit.Cursor == Cursors.IBeam ? " text" : "");
            };
            ICell button = Cell(Button1), bands = Cell(YAxis), mouse = Cell(XAxis), hat = Cell(Hat);
            // Across Button 1's row, x = 170 lies past the 160-pixel width and hits nothing.
            Assert.Equal(new[] { "1", "2 text", "3 hand", "none" }, new[] { part(button, row, 150, 10), part(button, row, 20, 10), part(button, row, 100, 10), part(button, row, 170, 10) });
            Assert.Equal(new[] { "1", "10 hand", "11 hand", "0" }, new[] { part(bands, tall, 150, 10), part(bands, tall, 105, 10), part(bands, tall, 40, 50), part(bands, tall, 20, 10) });
            // Given a 400-wide area, the mouse axis reports a hand at x = 300.
            Assert.Equal(new[] { "2 hand", "0" }, new[] { part(mouse, new Rectangle(0, 0, 400, CellBase.CellHeight - 1), 300, 10), part(mouse, row, 20, 10) });
            Assert.Equal(new[] { "11 hand", "10 hand", "18 hand" }, new[] { part(hat, tall, 80, 30), part(hat, tall, 80, 50), part(hat, tall, 20, 30) });
            Rectangle group = Bounds(Column(0).Cells[8]);
            // A point below the group's header row falls in a child cell.
            Assert.Equal("child 11 hand", part(Column(0).Cells[8], new Rectangle(0, 0, 160, group.Height), 40, CellBase.CellHeight + 60));
        }

        [Fact]
        public void TheBandUnderAPointIsTheFirstWhoseValueReachesIt()
        {
            Bands bands = Bands.CreateNode(null);
            // The bands reach 33, 67 and 100 percent, and the area runs from y = 10 to 109.
            foreach (uint value in new uint[] { 33, 67, 100 }) Band.CreateNode(bands).Value = value;
            Rectangle area = new Rectangle(0, 10, 50, 100);
            Func<int, ControlAxis.EnumAxisOrientation, string> band = (y, orientation) =>
            {
                Band found = BandedEditor.BandFromY(area, bands, y, orientation);
                return found == null ? "none" : found.Value.ToString();
            };
            ControlAxis.EnumAxisOrientation down = ControlAxis.EnumAxisOrientation.DividerToLeft, up = ControlAxis.EnumAxisOrientation.DividerToRight;
            // With DividerToLeft, y = 10 is 0 % and 43 is 33 %, both in the first band. 44 is 34
            // %, in the second, and 109 is 99 %, in the last. 110 and 9 lie outside the area.
            Assert.Equal(new[] { "33", "33", "67", "100", "none", "none" }, new[] { 10, 43, 44, 109, 110, 9 }.Select(y => band(y, down)));
            // Dividers to the right put 0 % at the bottom.
            Assert.Equal(new[] { "100", "67", "33" }, new[] { 10, 50, 109 }.Select(y => band(y, up)));
            // A null Bands node gives null.
            Assert.Null(BandedEditor.BandFromY(area, null, 50, down));
        }

        [Fact]
        public void AScrollPositionStaysWithinTheRangeLessAPage()
        {
            using (Control control = new Control())
            {
                Func<int, uint, int> set = (position, page) =>
                {
                    // The range is 0 to 99, so a page of 10 leaves 90 as the highest position: 200
                    // is clamped to 90 and -5 to 0. With a page of 0, the top position is 99.
                    ScrollApi.SCROLLINFO info = new ScrollApi.SCROLLINFO { fMask = UnsafeNativeMethods.SIF_RANGE | UnsafeNativeMethods.SIF_PAGE | UnsafeNativeMethods.SIF_POS, nMin = 0, nMax = 99, nPage = page, nPos = position };
                    ScrollApi.ScrollApiClass.SetScrollInfo(control.Handle, UnsafeNativeMethods.SB_VERT, ref info, 1);
                    return ScrollApi.ScrollApiClass.VScrollPos(control.Handle);
                };
                Assert.Equal(new[] { 90, 0, 40, 99 }, new[] { set(200, 10), set(-5, 10), set(40, 10), set(200, 0) });
                // While the page is smaller than the range the vertical bar shows. A page of 100
                // covers all 100 positions and hides it.
                Assert.True(control.Controls.OfType<VScrollBar>().Single().Visible);
                set(0, 100);
                Assert.False(control.Controls.OfType<VScrollBar>().Single().Visible);
            }
            // Data a little wider than the client needs a horizontal bar, whose height then makes
            // data a little shorter than the client need a vertical one too.
            Size client = new Size(200, 100), space = ScrollApi.ScrollApiClass.AvailableSpaceAccountingForScrollbars(IntPtr.Zero, client, new Size(210, 95));
            Assert.Equal(new Size(200 - SystemInformation.VerticalScrollBarWidth, 100 - SystemInformation.HorizontalScrollBarHeight), space);
            // Data the size of the client needs no bar.
            Assert.Equal(client, ScrollApi.ScrollApiClass.AvailableSpaceAccountingForScrollbars(IntPtr.Zero, client, client));
        }

        [Fact]
        public void OnlyTheControlsAndCommandsThatChangedAreSaved()
        {
            Rectangle button = Bounds(Cell(0x90002));
            // Button 2's command part gets a command named Duck. Button 3's edit is started below
            // and then dropped with Escape.
            Click(grid, new Point(button.X + 100, button.Y + 10));
            TypeCommand("Duck", Keys.Z);
            Click(grid, Bounds(Cell(Button3)).Location + new Size(20, 10));
            Key(EditorTests.All(Editor<ActionCommandEditor>()).OfType<TextBox>().Single(b => b.ReadOnly), Keys.C);
            Key(EditorTests.All(Editor<ActionCommandEditor>()).OfType<TextBox>().Single(b => b.ReadOnly), Keys.Escape);

            string saved = SaveAndReopen();
            // Only the assignments part is searched, so hids elsewhere in the file do not count.
            string assignments = saved.Substring(saved.IndexOf("[assignments"));
            Assert.Contains("0x00090002", assignments);
            Assert.DoesNotContain("0x00090001", assignments);
            Assert.DoesNotContain("0x00090003", assignments);
            Assert.DoesNotContain("0x00010030", assignments);
            Assert.Equal(new[] { "Duck" }, Children<CommandAction>(Commands).Select(c => c.Name));
            // Seed commands that no control uses, such as Fire, are not written.
            Assert.DoesNotContain("Fire", saved);
        }

        static int DarkPixels(Bitmap picture, Rectangle area)
        {
            // Counts the pixels in the area darker than brightness 0.3. Text and icons drawn in a
            // cell raise the count.
            int count = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (picture.GetPixel(x, y).GetBrightness() < 0.3) count++;
            return count;
        }
    }
}
