using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BraveRia;
using BraveRia.Schema.SD;

namespace TorvavoEdit
{
    /// <summary>
    /// Shows and edits the buttons that select a shift: the ButtonHid nodes of the selection
    /// set's button combination. The menu adds buttons to the first combination, creating it
    /// when there is none.
    /// </summary>
    public static class SelectionSetEditor
    {
        /// <summary>
        /// Fills the rectangle with the brush and writes the names of the set's buttons, joined
        /// by " + ", each combination on its own row.
        /// </summary>
        public static void DrawData(Graphics graphics, Rectangle rectangle, SelectionSet selectionSet, ControlList controlList, Brush brush)
        {
            graphics.FillRectangle(brush, rectangle);
            Rectangle row = new Rectangle(rectangle.X + 2, rectangle.Y, rectangle.Width - 2, SystemFonts.DefaultFont.Height + 4);
            foreach (Base combo in selectionSet)
            {
                List<string> names = new List<string>();
                foreach (Base b in combo)
                {
                    ButtonHid hid = b as ButtonHid;
                    if (hid != null)
                    {
                        names.Add(ButtonName(hid.Value, controlList));
                    }
                }
                if (names.Count > 0)
                {
                    ActionCommandEditor.DrawText(graphics, row, string.Join(" + ", names.ToArray()), SystemColors.WindowText);
                    row.Y += row.Height;
                }
            }
        }

        /// <summary>
        /// Shows at point (screen coordinates) a menu of the controller's buttons, those in the
        /// set checked. Clicking one takes it out of the set or puts it in, then calls changed.
        /// </summary>
        public static void ShowMenu(Point point, SelectionSet selectionSet, ControlList controlList, EventHandler changed)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            List<ControlButton> buttons = new List<ControlButton>();
            FindButtons(controlList, buttons);
            foreach (ControlButton button in buttons)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(ButtonName(button.Hid, controlList));
                item.Checked = (FindHid(selectionSet, button.Hid) != null);
                uint value = button.Hid;
                item.Click += delegate (object sender, EventArgs e)
                {
                    Toggle(selectionSet, value);
                    changed(sender, e);
                };
                menu.Items.Add(item);
            }
            menu.Show(point);
        }

        private static void Toggle(SelectionSet selectionSet, uint value)
        {
            ButtonHid hid = FindHid(selectionSet, value);
            if (hid != null)
            {
                Base combo = hid.Parent;
                hid.Parent = null;
                if (!combo.HasChildren)
                {
                    combo.Parent = null;
                }
                return;
            }
            ButtonCombo first = selectionSet.FindChild(ButtonCombo.StaticTag) as ButtonCombo;
            if (first == null)
            {
                first = ButtonCombo.CreateNode(selectionSet);
            }
            // ButtonHid has no setter for its value; it is read in like a parsed node.
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            attributes.Add("hid", "0x" + value.ToString("X8"));
            hid = ButtonHid.CreateNode(first);
            hid.PersistNode(new PersistAttributes(attributes, false), null);
            // The new nodes and the set above them (made unsaved when the profile was loaded) are
            // written with the profile; a pending shift's stay unsaved.
            hid.UpSaveFlag(true);
        }

        private static ButtonHid FindHid(SelectionSet selectionSet, uint value)
        {
            foreach (Base combo in selectionSet)
            {
                foreach (Base b in combo)
                {
                    ButtonHid hid = b as ButtonHid;
                    if (hid != null && hid.Value == value)
                    {
                        return hid;
                    }
                }
            }
            return null;
        }

        private static void FindButtons(Base parent, List<ControlButton> buttons)
        {
            foreach (Base b in parent)
            {
                ControlButton button = b as ControlButton;
                if (button != null)
                {
                    buttons.Add(button);
                }
                if (b is NodeControl)
                {
                    FindButtons(b, buttons);
                }
            }
        }

        /// <summary>
        /// The control's name, or its hid in hex when the controller has no such control.
        /// </summary>
        private static string ButtonName(uint hid, ControlList controlList)
        {
            NodeControl control = NodeControl.FindControl(hid, controlList);
            if (control != null && !string.IsNullOrEmpty(control.Name))
            {
                return control.Name;
            }
            return "0x" + hid.ToString("X");
        }
    }
}
