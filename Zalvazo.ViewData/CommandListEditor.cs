/*
 * Keeps one shared editable command list and builds context menu items from it and from the
 * current seed's command list. AddCommandToCommandList moves a command into the editable list by
 * reparenting it and raising a data-changed notification. The menu overload gathers items through
 * the list overload, sorts them by text and appends them to the menu. The list overload walks the
 * editable list first and then the seed list, skipping any command whose Guid is already present.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Zalvazo.DeviceSeeds;
using BraveRia.Schema.SD;
using BraveRia;

namespace Zalvazo.ViewData
{
    public class CommandListEditor
    {
        /// <summary>
        /// This field is static and every constructor call overwrites it, so Instance builds its
        /// object with whichever Notifications was last passed to a constructor.
        /// </summary>
        private static Notifications Notifications;

        private static CommandListEditor s_instance = null;

        public CommandListEditor(Notifications notify)
        {
            Notifications = notify;
        }

        /// <summary>
        /// Gets the single instance of the command list editor
        /// </summary>
        public static CommandListEditor Instance
        {
            get
            {
                if (s_instance == null)
                {
                    // The instance is created on first read only. Objects made with the public
                    // constructor are not stored here, so they are distinct from Instance.
                    s_instance = new CommandListEditor(Notifications);
                }
                return s_instance;
            }
        }

        // This is the command list we'll use for changes, adds or deletes
        private CommandList m_commandList;
        public CommandList CommandList
        {
            get { return m_commandList; }
            set { m_commandList = value; }
        }

        public void AddCommandToCommandList(Base command)
        {
            if (command == null)
            {
                return;
            }

            // Without a command list nothing happens. A command already parented to the list is
            // left alone and raises no notification, so adding it again is harmless.
            if (CommandList != null)
            {
                if (command.Parent != CommandList)
                {
                    command.Parent = CommandList;
                    Notifications.CallDataChanged(CommandList);
                }
            }
        }
        public void AddCommandsTo(Command currentCommand, EventHandler menuItemClickHandler, ref ContextMenuStrip menu)
        {
            List<System.Windows.Forms.ToolStripMenuItem> list = null;
            // The list overload creates the list only when it finds at least one CommandAction, so
            // a null list here means nothing is added to the menu.
            AddCommandsTo(currentCommand, menuItemClickHandler, ref list);
            if(list != null)
            {
                list.Sort(delegate (System.Windows.Forms.ToolStripMenuItem lhs, System.Windows.Forms.ToolStripMenuItem rhs)
                    {
                        // Items are sorted by display text under the current UI culture, so menu
                        // order follows locale rules and not the order of commands in either list.
                        return string.Compare(lhs.Text, rhs.Text, System.Threading.Thread.CurrentThread.CurrentUICulture, System.Globalization.CompareOptions.None);
                    });

                foreach(System.Windows.Forms.ToolStripMenuItem item in list)
                {
                    menu.Items.Add(item);
                }
                // The items now belong to the menu, and clearing only empties the local list.
                list.Clear();
            }
        }
        public void AddCommandsTo(Command currentCommand, EventHandler menuItemClickHandler, ref List<System.Windows.Forms.ToolStripMenuItem> list)
        {
            if (menuItemClickHandler == null)
            {
                throw new ArgumentNullException("menuItemClickHandler");
            }

            // We add the commands we own
            CommandList commandList = this.CommandList;
            // The editable list is walked before the seed list, so when both hold the same Guid
            // the editable list's entry is the one kept.
            if (commandList != null)
            {
                AddCommandsFrom(commandList, currentCommand, menuItemClickHandler, ref list);
            }

            // Now we search for more commands we might be able to use.
            // Check for commands in the seed:
            commandList = Seeds.Instance.CurSeed.CommandList;
            // The seed list is added whether or not an editable command list is set.
            if (commandList != null)
            {
                AddCommandsFrom(commandList, currentCommand, menuItemClickHandler, ref list);
            }
        }

        private static void AddCommandsFrom(CommandList commandlist, Command currentCommand, EventHandler menuItemClickHandler, ref List<System.Windows.Forms.ToolStripMenuItem> list)
        {
            if (commandlist != null)
            {
                foreach (Base b in commandlist)
                {
                    // Only CommandAction entries become menu items, and any other node in the list
                    // is skipped.
                    CommandAction command = b as CommandAction;
                    if (command != null)
                    {
                        if (list == null)
                        {
                            list = new List<System.Windows.Forms.ToolStripMenuItem>();
                        }

                        // make sure this isn't a duplicate of another command in the list
                        bool unique = true;
                        // This is a linear scan by Guid over the items gathered so far, including
                        // any already in a list the caller passed in. Each item's Tag is the
                        // command it was built for.
                        foreach (System.Windows.Forms.ToolStripMenuItem item in list)
                        {
                            BraveRia.Schema.SD.Command dupeCommand = item.Tag as BraveRia.Schema.SD.Command;
                            if (dupeCommand.Guid == command.Guid)
                            {
                                unique = false;
                                break;
                            }
                        }

                        if (unique)
                        {
                            // Not a duplicate, add it
                            System.Windows.Forms.ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem();
                            item.Text = command.Name;
                            item.Tag = command;
                            item.Click += menuItemClickHandler;
                            // The item whose Guid matches currentCommand is shown checked, and
                            // with a null currentCommand no item is.
                            if (currentCommand != null)
                            {
                                if (command.Guid == currentCommand.Guid)
                                {
                                    item.CheckState = CheckState.Checked;
                                }
                            }
                            list.Add(item);
                        }
                    }
                }
            }
        }
    }
}
