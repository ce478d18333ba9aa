using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

using BraveRia;
using BraveRia.Schema.SD;
using NorvaDor;
using Pr0fileEditorForms;
using TorvavoEdit;
using TorvavoEdit.Utils;
using TorvavoPaint;
using Zalvazo.Helpers;
using Zalvazo.Hid;
using Zalvazo.Interfaces;
using Zalvazo.Menu;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Base of every grid cell. A cell shows one control of one shift (or a group of them, or a
    /// column header). Its rows are CellHeight high, each followed by a 1-pixel separator. A row
    /// holds the assignment description on the left, the assignment data on the right and the
    /// menu button at the far right. Tokens 0 (the whole cell) and 1 (the menu button) mean the
    /// same in every cell: a view may open a cell's menu by a right click with token 1.
    /// </summary>
    public abstract class CellBase : ICell
    {
        /// <summary>
        /// Lets a cell ask the grid hosting it to scroll it into view or to hot-track again.
        /// </summary>
        public static readonly Notifier<ICellCallbackArgs> ICellCallback = new Notifier<ICellCallbackArgs>();

        /// <summary>
        /// Which part of a command an in-place edit writes back: the name, the keys, or both.
        /// </summary>
        public enum EditFlags
        {
            None = 0,
            Name = 1,
            Command = 2,
            CommandAndName = Name | Command
        }

        protected const int TokenAll = 0;
        protected const int TokenMenuButton = 1;

        private const string EditorKey = "Software\\Zalvazo\\ProfileEditor";
        private const string AlwaysCopySeedCommandValue = "AlwaysCopySeedCommand";

        private static readonly Icon s_incrementIcon = CreateArrowIcon(true);
        private static readonly Icon s_decrementIcon = CreateArrowIcon(false);

        private CommandList m_commandList;
        private ShiftList m_shiftList;
        private Shift m_shift;
        private NodeControl m_template;
        private ControlProgrammable m_control;
        private Notifications m_notifications;
        private HidControl m_hidControl;
        private Control m_parent;
        private Band m_bandData;
        private Rectangle m_controlRectangle = Rectangle.Empty;
        private bool m_selected;
        private bool m_highlighted;
        private bool m_isShiftButton;

        /// <summary>
        /// The slot (band, fallback bands or direction) the last standard menu was built for.
        /// OnAssignCommandClick assigns the chosen command to it.
        /// </summary>
        private MenuItemEventArgs m_menuArgs;

        #region Statics

        public static int CellHeight
        {
            get { return 20; }
        }

        /// <summary>
        /// Height of an in-place editor row, and of the square glyphs drawn in a row.
        /// </summary>
        public static int EditHeight
        {
            get { return CellHeight - 4; }
        }

        public static Icon IncrementIcon
        {
            get { return s_incrementIcon; }
        }

        public static Icon DecrementIcon
        {
            get { return s_decrementIcon; }
        }

        /// <summary>
        /// A push button with the text centred: raised while hot, flat otherwise.
        /// </summary>
        protected static void DrawButton(Graphics graphics, Rectangle rectangle, string text, bool hot)
        {
            ControlPaint.DrawButton(graphics, rectangle, hot ? ButtonState.Normal : ButtonState.Flat);
            TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, rectangle, SystemColors.ControlText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
        }

        /// <summary>
        /// A 16x16 icon holding an arrow pointing up or down, built as a 32-bit icon file in
        /// memory (libgdiplus has no icon handles to make one from a bitmap).
        /// </summary>
        private static Icon CreateArrowIcon(bool up)
        {
            const int size = 16;
            const int maskStride = 4;
            int dataSize = size * size * 4 + maskStride * size;

            using (Bitmap bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Transparent);
                    Point[] arrow = up ?
                        new Point[] { new Point(8, 3), new Point(13, 10), new Point(3, 10) } :
                        new Point[] { new Point(3, 5), new Point(13, 5), new Point(8, 12) };
                    graphics.FillPolygon(SystemBrushes.ControlText, arrow);
                }

                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                // Icon directory with one entry, the image right after it (at 6 + 16).
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write((byte)size);
                writer.Write((byte)size);
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(40 + dataSize);
                writer.Write(6 + 16);
                // Bitmap header: the height counts the colour rows and the mask rows.
                writer.Write(40);
                writer.Write(size);
                writer.Write(size * 2);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(0);
                writer.Write(dataSize);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                // Rows run bottom up: first the BGRA pixels, then the mask, a set bit per clear
                // pixel.
                for (int y = size - 1; y >= 0; y--)
                {
                    for (int x = 0; x < size; x++)
                    {
                        Color c = bitmap.GetPixel(x, y);
                        writer.Write(c.B);
                        writer.Write(c.G);
                        writer.Write(c.R);
                        writer.Write(c.A);
                    }
                }
                for (int y = size - 1; y >= 0; y--)
                {
                    int bits = 0;
                    for (int x = 0; x < size; x++)
                    {
                        if (bitmap.GetPixel(x, y).A == 0)
                        {
                            bits |= 0x8000 >> x;
                        }
                    }
                    writer.Write((byte)(bits >> 8));
                    writer.Write((byte)bits);
                    writer.Write((short)0);
                }
                writer.Flush();
                stream.Position = 0;
                return new Icon(stream);
            }
        }

        #endregion

        #region ICell

        /// <summary>
        /// The Hid of the control's template; 0 for a header, which has none.
        /// </summary>
        public uint Hid
        {
            get { return (m_template == null) ? 0 : m_template.Hid; }
        }

        public int Index
        {
            get { return (m_template == null) ? 0 : m_template.Index; }
        }

        public int Height
        {
            get { return NCellUnitsHigh * (CellHeight + 1); }
        }

        public virtual int NCellUnitsHigh
        {
            get { return 1; }
        }

        /// <summary>
        /// Set by the grid while the mouse is over the cell; a full paint then draws it hot.
        /// </summary>
        public bool Selected
        {
            get { return m_selected; }
            set { m_selected = value; }
        }

        /// <summary>
        /// True while the cell shows the live input of its control.
        /// </summary>
        public bool Highlighted
        {
            get { return m_highlighted; }
            protected set { m_highlighted = value; }
        }

        /// <summary>
        /// A button that selects a shift takes no programming, so its cell does not respond.
        /// </summary>
        public bool Disabled
        {
            get { return m_isShiftButton; }
        }

        public bool IsShiftButton
        {
            get { return m_isShiftButton; }
        }

        public virtual bool ContainsChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Cells of a programmable control have a menu; headers, groups and the mouse pointer
        /// do not.
        /// </summary>
        public bool HasCellMenu
        {
            get { return m_control != null; }
        }

        public virtual bool ContainsHid(uint hid)
        {
            return hid == Hid;
        }

        public virtual void SetCellControlReference(uint hid, HidControl control)
        {
            if (hid == Hid)
            {
                m_hidControl = control;
            }
        }

        /// <summary>
        /// Finds out whether the control is one of the buttons that select a shift.
        /// </summary>
        public virtual void MarkAsShiftButton()
        {
            List<uint> buttons = SDDataManipulation.GetShiftSelectionButtonList(m_shiftList);
            m_isShiftButton = (buttons != null && buttons.Contains(Hid));
        }

        /// <summary>
        /// Paints the cell, hot while the mouse is over it, and greyed when disabled.
        /// </summary>
        public void Paint(Graphics graphics, Rectangle rectangle)
        {
            PaintHot(graphics, rectangle, Selected, false);
            if (Disabled)
            {
                using (Brush brush = new SolidBrush(Color.FromArgb(160, SystemColors.Control)))
                {
                    graphics.FillRectangle(brush, rectangle);
                }
            }
        }

        /// <summary>
        /// The first call marks the cell highlighted and paints it; later calls change nothing,
        /// so live input does not repaint the cell over and over.
        /// </summary>
        public virtual void PaintHighlighted(Graphics graphics, Rectangle rectangle)
        {
            if (!Highlighted)
            {
                Highlighted = true;
                Paint(graphics, rectangle);
            }
        }

        public void PaintUNHighlighted(Graphics graphics, Rectangle rectangle)
        {
            Highlighted = false;
            Paint(graphics, rectangle);
        }

        /// <summary>
        /// Called as the mouse enters (hot) or leaves a part of the cell. Cells that show hover
        /// override it.
        /// </summary>
        public virtual void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
        {
        }

        /// <summary>
        /// The menu button (token 1) when the cell has a menu, else the whole cell (token 0).
        /// </summary>
        public virtual bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
        {
            if (HasCellMenu && hitTestCells.HitTestRectangle(MenuButtonRectangle(rectangle), this, rectangle, TokenMenuButton, Cursors.Arrow))
            {
                return true;
            }
            return hitTestCells.HitTestRectangle(rectangle, this, rectangle, TokenAll, Cursors.Arrow);
        }

        /// <summary>
        /// Keeps the control clicked in; menus and editors open on it.
        /// </summary>
        public virtual void Clicked(int x, int y, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
        {
            Parent = parent;
        }

        public void SetReferences(Profile profile, ControlList controlList, CommandList commandList, ShiftList shiftList, Shift shift,
            NodeControl template, ControlProgrammable control, Notifications notifications)
        {
            m_commandList = commandList;
            m_shiftList = shiftList;
            m_shift = shift;
            m_template = template;
            m_control = control;
            m_notifications = notifications;
        }

        #endregion

        /// <summary>
        /// Where the grid last showed the cell, in its client coordinates. Set by the grid when it
        /// scrolls to the cell.
        /// </summary>
        public Rectangle ControlRectangle
        {
            get { return m_controlRectangle; }
            set { m_controlRectangle = value; }
        }

        #region Protected properties

        protected virtual Brush CellBackground
        {
            get { return UIColors.CellBackground; }
        }

        protected ControlProgrammable CellControl
        {
            get { return m_control; }
        }

        protected HidControl HidControl
        {
            get { return m_hidControl; }
        }

        protected CommandList CommandList
        {
            get { return m_commandList; }
        }

        protected NodeControl TemplateNodeControl
        {
            get { return m_template; }
        }

        protected string TemplateName
        {
            get { return (m_template == null) ? string.Empty : m_template.Name; }
        }

        protected Notifications Notifications
        {
            get { return m_notifications; }
        }

        protected Shift CellShift
        {
            get { return m_shift; }
        }

        protected Control Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        /// <summary>
        /// The band under the cursor at the last hit test, or null.
        /// </summary>
        protected Band BandData
        {
            get { return m_bandData; }
            set { m_bandData = value; }
        }

        /// <summary>
        /// True when the control takes its role from the shift it falls back to.
        /// </summary>
        protected bool ControlRoleFallback
        {
            get { return m_control != null && ControlProgrammable.RoleFallback(m_control); }
        }

        /// <summary>
        /// The control whose programming the cell shows: the one it falls back to, else itself.
        /// </summary>
        protected ControlProgrammable Programming
        {
            get
            {
                ControlProgrammable programming = m_control.RoleProgramming;
                return (programming == null) ? m_control : programming;
            }
        }

        /// <summary>
        /// True when another axis of this shift already moves the mouse along X.
        /// </summary>
        protected bool MouseXTaken
        {
            get { return MouseAxisTaken(PersistRole.EnumRoleType.Mouse); }
        }

        protected bool MouseYTaken
        {
            get { return MouseAxisTaken(PersistRole.EnumRoleType.Mouse2); }
        }

        #endregion

        #region Painting

        /// <summary>
        /// Fills the cell's background. Subclasses draw their parts over it.
        /// </summary>
        protected virtual void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
        {
            graphics.FillRectangle(CellBackground, rectangle);
        }

        /// <summary>
        /// The first row of the cell.
        /// </summary>
        protected Rectangle HeaderRectangle(Rectangle rectangle)
        {
            return new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, CellHeight);
        }

        /// <summary>
        /// A square of EditHeight at the right end of the first row.
        /// </summary>
        protected Rectangle MenuButtonRectangle(Rectangle rectangle)
        {
            int size = EditHeight;
            return new Rectangle(rectangle.Right - size - 2, rectangle.Y + (CellHeight - size) / 2, size, size);
        }

        /// <summary>
        /// The left half of the first row, less the menu button.
        /// </summary>
        protected Rectangle AssignmentDescriptionRectangle(Rectangle rectangle)
        {
            int width = (rectangle.Width - EditHeight - 4) / 2;
            return new Rectangle(rectangle.X + 2, rectangle.Y, width - 2, CellHeight);
        }

        /// <summary>
        /// The right half of the first row, up to the menu button.
        /// </summary>
        protected Rectangle AssignmentDataRectangle(Rectangle rectangle)
        {
            int width = (rectangle.Width - EditHeight - 4) / 2;
            return new Rectangle(rectangle.X + width, rectangle.Y, rectangle.Width - EditHeight - 4 - width, CellHeight);
        }

        protected void FillRectangle(Graphics graphics, Rectangle rectangle)
        {
            graphics.FillRectangle(CellBackground, rectangle);
        }

        /// <summary>
        /// One line of text, vertically centred and cut with an ellipsis where it does not fit.
        /// </summary>
        protected void DrawString(Graphics graphics, Rectangle rectangle, string text)
        {
            ActionCommandEditor.DrawText(graphics, rectangle, text, SystemColors.WindowText);
        }

        /// <summary>
        /// Tints the rectangle with the highlight colour.
        /// </summary>
        protected void HighlightRectangle(Graphics graphics, Rectangle rectangle)
        {
            using (Brush brush = new SolidBrush(Color.FromArgb(80, SystemColors.Highlight)))
            {
                graphics.FillRectangle(brush, rectangle);
            }
        }

        /// <summary>
        /// The button is cleared to the background; while the cell is hot it shows a drop-down
        /// arrow, framed when the mouse is on the button itself.
        /// </summary>
        protected void DrawMenuButton(Graphics graphics, Rectangle rectangle, Brush background, bool hotButton, bool hot)
        {
            graphics.FillRectangle(background, rectangle);
            if (!hot)
            {
                return;
            }
            if (hotButton)
            {
                graphics.FillRectangle(SystemBrushes.Window, rectangle);
                graphics.DrawRectangle(SystemPens.Highlight, rectangle.X, rectangle.Y, rectangle.Width - 1, rectangle.Height - 1);
            }
            int x = rectangle.X + rectangle.Width / 2;
            int y = rectangle.Y + rectangle.Height / 2;
            graphics.FillPolygon(SystemBrushes.ControlText, new Point[] {
                new Point(x - 4, y - 2), new Point(x + 4, y - 2), new Point(x, y + 2) });
        }

        protected bool ShouldDrawFallbackIcon(PersistRole.EnumRoleType roleType)
        {
            return roleType == PersistRole.EnumRoleType.NoRole;
        }

        /// <summary>
        /// A curved arrow turning back, at the right end of the first row's data area: the cell
        /// shows the programming of the shift it falls back to.
        /// </summary>
        protected void DrawFallbackIcon(Graphics graphics, Rectangle rectangle)
        {
            Rectangle data = AssignmentDataRectangle(rectangle);
            int size = EditHeight;
            Rectangle icon = new Rectangle(data.Right - size - 2, data.Y + (CellHeight - size) / 2, size, size);
            SmoothingMode mode = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(SystemColors.GrayText, 2))
            {
                graphics.DrawArc(pen, icon.X + 4, icon.Y + 3, icon.Width - 7, icon.Height - 7, 180, 270);
            }
            graphics.FillPolygon(SystemBrushes.GrayText, new Point[] {
                new Point(icon.X + 1, icon.Y + 7), new Point(icon.X + 8, icon.Y + 7), new Point(icon.X + 4, icon.Y + 12) });
            graphics.SmoothingMode = mode;
        }

        #endregion

        #region Commands

        protected Command FindCommand(Guid guid)
        {
            return SDDataManipulation.FindCommand(CommandList, guid);
        }

        /// <summary>
        /// Asks the grid to scroll the cell into view, and returns where the cell is then.
        /// </summary>
        protected Rectangle ScrollCellIntoView(Rectangle rectangle)
        {
            ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
            return ControlRectangle;
        }

        /// <summary>
        /// Edits the band's command in place; saving assigns the command to the band.
        /// </summary>
        protected void EditCommand(CommandAction command, Rectangle rectangle, Band band, EditFlags flags)
        {
            OpenCommandEditor(command, rectangle, flags, band, delegate(Guid guid) { band.Command = guid; });
        }

        /// <summary>
        /// Edits the command of one direction of the axis in place; saving assigns it to that
        /// direction.
        /// </summary>
        protected void EditCommand(CommandAction command, Rectangle rectangle, Directional directional, Direction direction, EditFlags flags)
        {
            OpenCommandEditor(command, rectangle, flags, directional, delegate(Guid guid)
            {
                if (direction == Direction.Up)
                {
                    directional.Up = guid;
                }
                else
                {
                    directional.Down = guid;
                }
            });
        }

        /// <summary>
        /// A built-in command of the device is not edited itself: the user is asked first (unless
        /// told to always copy) and then edits a copy, saved as a new command. Any other open
        /// in-place edit is saved and closed before the editor opens over the rectangle.
        /// </summary>
        private void OpenCommandEditor(CommandAction command, Rectangle rectangle, EditFlags flags, Base slot, Action<Guid> assign)
        {
            CommandAction current = command;
            if (command != null && command.Parent != CommandList)
            {
                if (!CopySeedCommand(command))
                {
                    return;
                }
                current = null;
            }

            InplaceCommandEditor editor = new InplaceCommandEditor(delegate(CommandAction edited)
            {
                CommandAction saved = SaveCommand(edited, current, flags);
                assign(saved.Guid);
                Notifications.CallDataChanged(slot);
            });
            if (command != null)
            {
                editor.Command = command;
            }
            OpenEditor(editor, rectangle);
        }

        /// <summary>
        /// Saves and closes any other open in-place edit, then opens the editor over the rectangle
        /// of the grid.
        /// </summary>
        protected void OpenEditor<T>(T editor, Rectangle rectangle) where T : Control, IInplaceEdit
        {
            InplaceEditManager.Instance.Close(false);
            InplaceEditManager.Instance.Register(editor);
            editor.Bounds = rectangle;
            Parent.Controls.Add(editor);
            editor.BringToFront();
            editor.Focus();
        }

        /// <summary>
        /// True when the user lets a built-in command be copied: always when the setting says so,
        /// else when the prompt is answered with Copy.
        /// </summary>
        private bool CopySeedCommand(CommandAction command)
        {
            using (RegistryKey key = SaiRegistry.OpenKey(EditorKey, false))
            {
                if (Convert.ToInt32(key.GetValue(AlwaysCopySeedCommandValue, 0)) == 1)
                {
                    return true;
                }
            }
            using (SeedCommandNotify notify = new SeedCommandNotify(command.Name))
            {
                return notify.ShowDialog(Parent) == DialogResult.OK;
            }
        }

        /// <summary>
        /// An existing command takes the edited name and keys as the flags say, and keeps its
        /// Guid. Otherwise the edited command joins the profile's commands under a new Guid, named
        /// after the control when left unnamed.
        /// </summary>
        private CommandAction SaveCommand(CommandAction edited, CommandAction current, EditFlags flags)
        {
            if (current != null)
            {
                if ((flags & EditFlags.Name) != 0)
                {
                    current.Name = edited.Name;
                }
                if ((flags & EditFlags.Command) != 0)
                {
                    List<Base> blocks = new List<Base>();
                    current.ForEach(delegate(Base child) { if (child is ActionBlock) blocks.Add(child); });
                    blocks.ForEach(delegate(Base child) { child.Parent = null; });
                    blocks.Clear();
                    edited.ForEach(delegate(Base child) { if (child is ActionBlock) blocks.Add(child); });
                    blocks.ForEach(delegate(Base child) { child.Parent = current; });
                }
                Notifications.CallDataChanged(current);
                return current;
            }

            if (string.IsNullOrEmpty(edited.Name))
            {
                edited.Name = TemplateName + " " + Localize.Untitled;
            }
            edited.Guid = Guid.NewGuid();
            // The list editor reports the change through the notifications it was made with.
            new CommandListEditor(Notifications);
            CommandListEditor.Instance.AddCommandToCommandList(edited);
            return edited;
        }

        #endregion

        #region Menus

        /// <summary>
        /// The menu for a band: the commands to choose from, then the control's roles.
        /// </summary>
        protected ColouredMenuStrip GetStandardMenu(ColouredMenuStrip menu, Guid command, MenuItemEventArgs e, bool isFallback, Band band)
        {
            return BuildStandardMenu(menu, command, e, isFallback);
        }

        /// <summary>
        /// The menu for a band of the shift a control falls back to. The command checked is the
        /// one that band holds.
        /// </summary>
        protected ColouredMenuStrip GetStandardMenu(ColouredMenuStrip menu, Guid command, MenuItemEventArgs e, bool isFallback, Band templateBand, Bands templateBands)
        {
            return BuildStandardMenu(menu, (templateBand == null) ? command : templateBand.Command, e, isFallback);
        }

        /// <summary>
        /// The menu for one direction of a directional axis.
        /// </summary>
        protected ColouredMenuStrip GetStandardMenu(ColouredMenuStrip menu, Guid command, MenuItemEventArgs e, bool isFallback, Directional directional, Direction direction)
        {
            return BuildStandardMenu(menu, command, e, isFallback);
        }

        /// <summary>
        /// Lists the profile's and the device's commands, the current one checked, then
        /// Unprogrammed and Fallback. A checked role item does nothing; Fallback is disabled when
        /// falling back would give a second mouse axis in the shift.
        /// </summary>
        private ColouredMenuStrip BuildStandardMenu(ColouredMenuStrip menu, Guid command, MenuItemEventArgs e, bool isFallback)
        {
            if (menu == null)
            {
                menu = new ColouredMenuStrip();
            }
            m_menuArgs = e;

            ContextMenuStrip strip = menu;
            CommandListEditor.Instance.AddCommandsTo(FindCommand(command), new EventHandler(OnAssignCommandClick), ref strip);
            if (menu.Items.Count > 0)
            {
                menu.Items.Add(new ToolStripSeparator());
            }

            AddRoleItems(menu, isFallback);
            return menu;
        }

        /// <summary>
        /// Takes an in-place editor off its grid; the grid takes the keys back once the editor is
        /// gone (they go to no window otherwise).
        /// </summary>
        internal static void RemoveEditor(Control editor)
        {
            Control grid = editor.Parent;
            grid.Controls.Remove(editor);
            grid.BeginInvoke((MethodInvoker)delegate { grid.Focus(); });
        }

        /// <summary>
        /// Adds Unprogrammed and Fallback to a menu; the current one is checked and does nothing,
        /// and Fallback is disabled where it would clash with a mouse axis.
        /// </summary>
        protected void AddRoleItems(ColouredMenuStrip menu, bool isFallback)
        {
            ToolStripMenuItem unprogrammed = new ToolStripMenuItem();
            unprogrammed.Text = Localize.Unprogrammed;
            if (CellControl.RoleType == PersistRole.EnumRoleType.Unprogrammed)
            {
                unprogrammed.CheckState = CheckState.Checked;
            }
            else
            {
                unprogrammed.Click += new EventHandler(OnMenuItemUnprogrammedClick);
            }

            ToolStripMenuItem fallback = new ToolStripMenuItem();
            fallback.Text = Localize.Fallback;
            if (isFallback)
            {
                fallback.CheckState = CheckState.Checked;
            }
            else if (RoleFallbackWouldClashWithMiceAxis(CellControl))
            {
                fallback.Enabled = false;
            }
            else
            {
                fallback.Click += new EventHandler(OnMenuItemFallbackClick);
            }

            menu.Items.Add(unprogrammed);
            menu.Items.Add(fallback);
        }

        /// <summary>
        /// True when the control, falling back, would take a mouse axis that another axis of the
        /// shift already moves.
        /// </summary>
        protected bool RoleFallbackWouldClashWithMiceAxis(ControlProgrammable control)
        {
            ControlProgrammable endPoint = SDDataManipulation.FallbackEndpoint(m_shiftList, m_shift, control.Template.Index,
                delegate(ControlProgrammable c) { return c == control || ControlProgrammable.RoleFallback(c); });
            if (endPoint == null || endPoint == control)
            {
                return false;
            }
            return (endPoint.RoleType == PersistRole.EnumRoleType.Mouse && MouseXTaken) ||
                (endPoint.RoleType == PersistRole.EnumRoleType.Mouse2 && MouseYTaken);
        }

        /// <summary>
        /// Another axis of the shift whose programming (its own, or the one it falls back to)
        /// has the role.
        /// </summary>
        private bool MouseAxisTaken(PersistRole.EnumRoleType role)
        {
            foreach (NodeControl node in m_shift.Controls)
            {
                ControlAxis axis = node as ControlAxis;
                if (axis != null && axis != m_control)
                {
                    ControlProgrammable programming = axis.RoleProgramming;
                    if (programming != null && programming.RoleType == role)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected void OnMenuItemUnprogrammedClick(object sender, EventArgs e)
        {
            SetRole(PersistRole.EnumRoleType.Unprogrammed);
        }

        protected void OnMenuItemFallbackClick(object sender, EventArgs e)
        {
            SetRole(PersistRole.EnumRoleType.NoRole);
        }

        protected void SetRole(PersistRole.EnumRoleType role)
        {
            CellControl.RoleType = role;
            Notifications.CallDataChanged(CellControl);
            Parent.Invalidate();
        }

        /// <summary>
        /// Assigns the chosen command to the slot of the last standard menu. A control that
        /// falls back first takes a copy of the bands it falls back to, so the command lands on
        /// the copy of the band chosen.
        /// </summary>
        protected void OnAssignCommandClick(object sender, EventArgs e)
        {
            Command command = ((ToolStripItem)sender).Tag as Command;
            Base changed;

            if (m_menuArgs.FallbackBands != null)
            {
                Bands own = CellControl.FindChild(Bands.StaticTag) as Bands;
                if (own != null)
                {
                    own.Parent = null;
                }
                own = (Bands)m_menuArgs.FallbackBands.CloneEnsureSave(CellControl);
                int index = 0;
                foreach (Base b in m_menuArgs.FallbackBands)
                {
                    if (b == m_menuArgs.FallbackBand)
                    {
                        break;
                    }
                    index++;
                }
                Band band = (Band)own.GetChild(index);
                band.Command = command.Guid;
                CellControl.RoleType = PersistRole.EnumRoleType.Bands;
                changed = band;
            }
            else if (m_menuArgs.Band != null)
            {
                m_menuArgs.Band.Command = command.Guid;
                CellControl.RoleType = PersistRole.EnumRoleType.Bands;
                changed = m_menuArgs.Band;
            }
            else
            {
                Directional directional = m_menuArgs.DirectionalUp;
                if (directional != null)
                {
                    directional.Up = command.Guid;
                }
                else
                {
                    directional = m_menuArgs.DirectionalDown;
                    directional.Down = command.Guid;
                }
                CellControl.RoleType = PersistRole.EnumRoleType.Directional;
                changed = directional;
            }

            Notifications.CallDataChanged(changed);
            Parent.Invalidate();
        }

        /// <summary>
        /// A sensitivity slider finished: a kept value is reported on the node it changed.
        /// </summary>
        protected void OnDataChanged(object sender, InplaceEditFinishedEventArgs e)
        {
            if (e.Oked)
            {
                Base changed = CellControl;
                switch (CellControl.RoleType)
                {
                    case PersistRole.EnumRoleType.Mouse:
                        changed = CellControl.FindChild(MouseX.StaticTag);
                        break;
                    case PersistRole.EnumRoleType.Mouse2:
                        changed = CellControl.FindChild(MouseY.StaticTag);
                        break;
                    case PersistRole.EnumRoleType.Directional:
                        changed = CellControl.FindChild(Directional.StaticTag);
                        break;
                }
                Notifications.CallDataChanged(changed);
            }
            Parent.Invalidate();
        }

        #endregion

        /// <summary>
        /// The command editor, opened in place and closed through the in-place edit manager.
        /// Saving hands a dirty edit to the save action.
        /// </summary>
        private sealed class InplaceCommandEditor : ActionCommandEditor, IInplaceEdit
        {
            private Action<CommandAction> m_save;
            private InplaceEditManager m_manager;

            public InplaceCommandEditor(Action<CommandAction> save)
            {
                m_save = save;
                InplaceFinished += new EventHandler<InplaceEditFinishedEventArgs>(OnInplaceFinished);
            }

            public void SaveInplaceEdits()
            {
                if (Dirty)
                {
                    m_save(Command);
                }
            }

            public void CloseInplaceEditor(bool cancelled)
            {
                RemoveEditor(this);
                Dispose();
            }

            public void SetManager(InplaceEditManager manager)
            {
                m_manager = manager;
            }

            private void OnInplaceFinished(object sender, InplaceEditFinishedEventArgs e)
            {
                m_manager.Close(!e.Oked);
            }
        }
    }
}
