using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BraveRia;
using BraveRia.Schema.SD;
using TorvavoEdit.Utils;

namespace TorvavoEdit
{
    /// <summary>
    /// In-place editor for a simple key-press command: a name box and a keys box. The keys box
    /// records every key pressed in it, once per press (a held key does not repeat); Backspace
    /// takes the last key back and Delete clears them all. Enter finishes the edit as OKed and
    /// Escape as cancelled; Tab moves between the boxes. The keys box has the focus first.
    /// </summary>
    public class ActionCommandEditor : UserControl
    {
        private TextBox m_name = new TextBox();
        private TextBox m_keys = new TextBox();
        private List<Keys> m_keyList = new List<Keys>();
        private List<Keys> m_held = new List<Keys>();
        private Guid m_guid = Guid.Empty;
        private bool m_dirty = false;
        private bool m_loading = false;

        public event EventHandler<InplaceEditFinishedEventArgs> InplaceFinished;

        public ActionCommandEditor()
        {
            BackColor = SystemColors.Window;

            m_keys.ReadOnly = true;
            m_keys.BackColor = SystemColors.Window;
            m_keys.TabIndex = 0;
            m_keys.KeyDown += new KeyEventHandler(OnKeysKeyDown);
            m_keys.KeyUp += new KeyEventHandler(OnKeysKeyUp);
            m_keys.Leave += new EventHandler(OnKeysLeave);

            m_name.TabIndex = 1;
            m_name.TextChanged += new EventHandler(OnNameChanged);

            Controls.Add(m_name);
            Controls.Add(m_keys);
        }

        /// <summary>
        /// True once the name or the keys changed since construction or the last load.
        /// </summary>
        public bool Dirty
        {
            get { return m_dirty; }
        }

        /// <summary>
        /// Get: a new command with no parent, holding the edited name and one key block per key,
        /// with the Guid of the loaded command (empty when none was loaded). Set: loads a
        /// command's Guid, name and the keys of its key blocks to edit; null clears them.
        /// </summary>
        public CommandAction Command
        {
            get
            {
                CommandAction action = new CommandAction(null);
                action.Guid = m_guid;
                action.Name = m_name.Text;
                action.Save = true;
                foreach (Keys key in m_keyList)
                {
                    ActionBlock block = ActionBlock.CreateNode(action);
                    block.Key = key.ToString();
                    block.Save = true;
                }
                return action;
            }
            set
            {
                m_loading = true;
                m_guid = (value == null) ? Guid.Empty : value.Guid;
                m_name.Text = (value == null) ? string.Empty : value.Name;
                m_keyList.Clear();
                if (value != null)
                {
                    foreach (Base b in value)
                    {
                        ActionBlock block = b as ActionBlock;
                        Keys key;
                        if (block != null && block.BlockType == ActionBlock.EnumBlockType.KeyBlock &&
                            block.Key != null && Enum.TryParse<Keys>(block.Key, out key))
                        {
                            m_keyList.Add(key);
                        }
                    }
                }
                ShowKeys();
                m_loading = false;
                m_dirty = false;
            }
        }

        /// <summary>
        /// A command is simple when every block it holds is a key block.
        /// </summary>
        public static bool IsSimpleCommand(CommandAction action)
        {
            foreach (Base b in action)
            {
                ActionBlock block = b as ActionBlock;
                if (block != null && block.BlockType != ActionBlock.EnumBlockType.KeyBlock)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the rectangle with the brush and writes the command into it. With room for two
        /// rows of the given height the name goes on the first and the keys on the second;
        /// otherwise only the keys are written (the name when there are none).
        /// </summary>
        public static void DrawData(Graphics graphics, Rectangle rectangle, int height, CommandAction action, Brush brush)
        {
            graphics.FillRectangle(brush, rectangle);
            string keys = KeysText(action);
            Rectangle row = new Rectangle(rectangle.X + 2, rectangle.Y, rectangle.Width - 2, rectangle.Height);
            if (height > 0 && rectangle.Height >= 2 * height)
            {
                row.Height = height;
                DrawText(graphics, row, action.Name, SystemColors.WindowText);
                row.Y += height;
                DrawText(graphics, row, keys, SystemColors.WindowText);
            }
            else
            {
                DrawText(graphics, row, keys.Length > 0 ? keys : action.Name, SystemColors.WindowText);
            }
        }

        /// <summary>
        /// The keys of the command's key blocks, joined by " + ".
        /// </summary>
        internal static string KeysText(CommandAction action)
        {
            List<string> keys = new List<string>();
            foreach (Base b in action)
            {
                ActionBlock block = b as ActionBlock;
                if (block != null && block.BlockType == ActionBlock.EnumBlockType.KeyBlock && !string.IsNullOrEmpty(block.Key))
                {
                    keys.Add(block.Key);
                }
            }
            return string.Join(" + ", keys.ToArray());
        }

        internal static void DrawText(Graphics graphics, Rectangle rectangle, string text, Color color)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, rectangle, color,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int nameWidth = ClientSize.Width * 2 / 5;
            m_name.SetBounds(0, 0, nameWidth, ClientSize.Height);
            m_keys.SetBounds(nameWidth, 0, ClientSize.Width - nameWidth, ClientSize.Height);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            m_keys.Focus();
        }

        /// <summary>
        /// Enter and Escape finish the edit from either box, before the boxes or the grid see them.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Return:
                    OnInplaceFinished(true);
                    return true;
                case Keys.Escape:
                    OnInplaceFinished(false);
                    return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void OnInplaceFinished(bool oked)
        {
            if (InplaceFinished != null)
            {
                InplaceFinished(this, new InplaceEditFinishedEventArgs(oked));
            }
        }

        private void OnKeysKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            e.SuppressKeyPress = true;
            switch (e.KeyCode)
            {
                case Keys.Back:
                    if (m_keyList.Count > 0)
                    {
                        m_keyList.RemoveAt(m_keyList.Count - 1);
                        KeysChanged();
                    }
                    break;
                case Keys.Delete:
                    if (m_keyList.Count > 0)
                    {
                        m_keyList.Clear();
                        KeysChanged();
                    }
                    break;
                default:
                    // Auto-repeat sends more key downs for a held key; only the first counts.
                    if (!m_held.Contains(e.KeyCode))
                    {
                        m_held.Add(e.KeyCode);
                        m_keyList.Add(e.KeyCode);
                        KeysChanged();
                    }
                    break;
            }
        }

        private void OnKeysKeyUp(object sender, KeyEventArgs e)
        {
            m_held.Remove(e.KeyCode);
        }

        private void OnKeysLeave(object sender, EventArgs e)
        {
            m_held.Clear();
        }

        private void OnNameChanged(object sender, EventArgs e)
        {
            if (!m_loading)
            {
                m_dirty = true;
            }
        }

        private void KeysChanged()
        {
            m_dirty = true;
            ShowKeys();
        }

        private void ShowKeys()
        {
            List<string> keys = new List<string>();
            foreach (Keys key in m_keyList)
            {
                keys.Add(key.ToString());
            }
            m_keys.Text = string.Join(" + ", keys.ToArray());
            m_keys.SelectionStart = m_keys.Text.Length;
        }
    }
}
