/*
 * A dialog that lists every command in a command list that no shift assignment of the profile
 * refers to, and lets the user queue some or all of them for removal. FillListView first walks the
 * profile's assignments, recording each referenced command Guid from shift commands, bands and
 * axis directionals. It then lists each unreferenced command under one of five groups. The delete
 * buttons only take items out of the list view and add them to m_deletes. The command list itself
 * changes only when OK detaches each queued command and raises one data-changed notification.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BraveRia;
using BraveRia.Schema.SD;
using System.Drawing.Text;
using TorvavoEdit;

namespace Zalvazo.ViewData
{
    internal class DeleteUnusedCommandDlg : Pr0fileEditorForms.UnusedCommandDialog
    {
        private Notifications Notifications;
        /// <summary>
        /// The keys are the Guids of commands in use. Each value is an insertion counter taken from
        /// m_counter, and only the keys are read in this class.
        /// </summary>
        private Dictionary<System.Guid, int> m_usedCommands = new Dictionary<Guid, int>();
        /// <summary>
        /// Items queued for deletion, kept until OK. Each item's Tag holds the command to detach.
        /// </summary>
        private List<ListViewItem> m_deletes = new List<ListViewItem>();

        private Profile m_profile;
        private CommandList m_commandlist;
        /// <summary>
        /// Created lazily by EnumBands and reused for the band walk of every control.
        /// </summary>
        private EnumNodes m_enumBands;
        private int m_counter;

        public DeleteUnusedCommandDlg(Profile profile, CommandList commandlist, Notifications Notify)
        {
            m_profile = profile;
            m_commandlist = commandlist;
            Notifications = Notify; // Need this to get the event when we change and add something
            // The list is built before the click handlers are attached, from the profile and
            // command list given here.
            FillListView();

            // Setup event handlers
            ButtonDeleteAll.Click += ButtonDeleteAll_Click;
            ButtonDeleteSelected.Click += ButtonDeleteSelected_Click;
            ButtonOk.Click += ButtonOk_Click;
        }


        private void FillListView()
        {
            ListView.Clear();
            List<string> groups = new List<string>();
            // The order of these names matters, so adding or reordering one changes which group
            // each image index lands in.
            groups.Add("Key Presses");
            groups.Add("Advanced Commands");
            groups.Add("Macros");
            groups.Add("Cycle Commands");
            groups.Add("Temporal Commands");

            foreach (string g in groups)
            {
                ListView.Groups.Add(new ListViewGroup(g));
            }

            // Go through the profile and find commands used...
            m_usedCommands.Clear();

            {
                EnumNodes enumNodes = new EnumNodes();
                // Each node the path matches is passed to FindCommandsInShiftsAndBands, which
                // records command Guids into m_usedCommands.
                enumNodes.Enum(m_profile, FindCommandsInShiftsAndBands, "controllers/controller/shifts/shift/assignments/*");
                // FindCommandsInOtherCommands only returns Continue, so this pass adds nothing to
                // m_usedCommands, and a command referenced only from other commands is not
                // recorded.
                enumNodes.Enum(m_commandlist, FindCommandsInOtherCommands, "*");
            }
            // Search the commandlist and add a new listview item for every command that isn't used...
            {
                foreach (Base node in m_commandlist)
                {
                    BraveRia.Schema.SD.Command command = node as BraveRia.Schema.SD.Command;
                    if (command != null)
                    {
                        // A command counts as unused when its Guid was not recorded by the walks
                        // above.
                        if (!m_usedCommands.ContainsKey(command.Guid))
                        {
                            ListViewItem lvi = new ListViewItem();
                            lvi.Tag = command;
                            lvi.Text = command.Name;
                            lvi.ImageIndex = CommandImageIndex(command);
                            // Image index 0 to 4 also selects the group: key press,
                            // advanced, macro, cycle, temporal.
                            lvi.Group = ListView.Groups[lvi.ImageIndex];
                            ListView.Items.Add(lvi);
                        }
                    }
                }
            }
        }

        private void ButtonDeleteSelected_Click(object sender, EventArgs e)
        {
            if (ListView.SelectedItems.Count > 0)
            {
                foreach (ListViewItem selectedItem in ListView.SelectedItems)
                {
                    BraveRia.Schema.SD.Command command = selectedItem.Tag as BraveRia.Schema.SD.Command;
                    if (command != null)
                    {
                        // m_deletes grows across clicks and is never cleared, so items removed
                        // earlier are only removed again, which does no harm, and everything
                        // queued is deleted on OK.
                        m_deletes.Add(selectedItem);
                    }
                }
                // Removal runs over m_deletes in a second loop, because removing items while
                // enumerating SelectedItems would change the collection being walked.
                foreach (ListViewItem removeItem in m_deletes)
                {
                    ListView.Items.Remove(removeItem);
                }
            }
        }

        private void ButtonDeleteAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem allItem in ListView.Items)
            {
                BraveRia.Schema.SD.Command command = allItem.Tag as BraveRia.Schema.SD.Command;
                if (command != null)
                {
                    m_deletes.Add(allItem);
                }
            }

            // This uses the same two-step pattern as Delete Selected, because removing items while
            // enumerating Items would change the collection mid-loop.
            foreach (ListViewItem removeItem in m_deletes)
            {
                ListView.Items.Remove(removeItem);
            }
        }

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            // Remove all items in the m_deletes list from the command list...
            foreach (ListViewItem command in m_deletes)
            {
                BraveRia.Schema.SD.Command deletingCommand = command.Tag as BraveRia.Schema.SD.Command;
                if (deletingCommand != null)
                {
                    // Setting Parent to null is what takes the command out of m_commandlist.
                    // Closing the dialog without OK leaves the command list untouched.
                    deletingCommand.Parent = null;
                }
            }

            // A single notification is raised after all the detachments, even when nothing was
            // queued.
            Notifications.CallDataChanged(m_commandlist);

            Close();
        }

        /// <summary>
        /// Maps a command to an image and group index: 0 for Key Presses, 1 for Advanced Commands,
        /// 2 for a macro, 3 for a cycle and 4 for a temporal command. A simple CommandAction
        /// returns at its first KeyBlock, giving 0 for Press and 1 for any other playback, and a
        /// non-simple action gives 2. A simple action with no key block, or a command of none of
        /// these kinds, falls through to the type checks and otherwise ends at the default of 3.
        /// </summary>
        private static int CommandImageIndex(BraveRia.Schema.SD.Command command)
        {
            int image = 3;
            CommandAction action = command as CommandAction;

            if (action != null)
            {
                if (ActionCommandEditor.IsSimpleCommand(action))
                {
                    foreach (Base b in command)
                    {
                        ActionBlock block = b as ActionBlock;
                        if (block != null)
                        {
                            if (block.BlockType == ActionBlock.EnumBlockType.KeyBlock)
                            {
                                return block.PlaybackType == ActionBlock.EnumPlaybackType.Press ? 0 : 1;
                            }
                        }
                    }
                }
                else
                {
                    return 2; // macro
                }
            }
            if (command is CommandCycle)
            {
                return 3;
            }
            if (command is CommandTemporal)
            {
                return 4;
            }
            return image;
        }

        private EnumNodesState FindCommandsInShiftsAndBands(Base node)
        {
            // Assignments only contain commands
            if (node is Shift)
            {
                foreach (Base b in node)
                {
                    ShiftCommand cmd = b as ShiftCommand;
                    if (cmd != null)
                    {
                        if (!m_usedCommands.ContainsKey(cmd.Command))
                        {
                            m_usedCommands.Add(cmd.Command, m_counter++);
                        }
                    }
                }
            }
            else if (node is ControlMiniStick || node is ControlSlider)
            {
                foreach (Base b in node)
                {
                    // Stick and slider nodes hold sub-controls, so each child is passed back
                    // through this method and handled according to its own type.
                    FindCommandsInShiftsAndBands(b);
                }
            }
            else if (node is ControlAxis)
            {
                // An axis contributes its bands, plus the Up and Down command Guids of its
                // Directional child when it has one.
                EnumRoleBands(node);
                Directional directional = node.FindChild(Directional.StaticTag) as Directional;
                if (directional != null)
                {
                    if (directional.Up != Guid.Empty)
                    {
                        if (!m_usedCommands.ContainsKey(directional.Up))
                        {
                            m_usedCommands.Add(directional.Up, m_counter++);
                        }
                    }
                    if (directional.Down != Guid.Empty)
                    {
                        if (!m_usedCommands.ContainsKey(directional.Down))
                        {
                            m_usedCommands.Add(directional.Down, m_counter++);
                        }
                    }
                }
            }
            else if (node is ControlButton)
            {
                EnumRoleBands(node);
            }
            else if (node is ControlHat)
            {
                EnumRoleBands(node);
            }

            return EnumNodesState.Continue;
        }

        private void EnumRoleBands(Base node)
        {
            // Walks the node's bands/band children with the shared enumerator and hands each
            // visited band to EnumStartBand.
            EnumBands.Enum(node, EnumStartBand, "bands/band");
        }
        private EnumNodesState EnumStartBand(Base node)
        {
            BraveRia.Schema.SD.Band band = node as BraveRia.Schema.SD.Band;
            if (band != null)
            {
                if (!m_usedCommands.ContainsKey(band.Command))
                {
                    m_usedCommands.Add(band.Command, m_counter++);
                }
            }
            return EnumNodesState.Continue;
        }

        /// <summary>
        /// Returns Continue for every node without recording anything.
        /// </summary>
        private EnumNodesState FindCommandsInOtherCommands(Base node)
        {
            return EnumNodesState.Continue;
        }

        private EnumNodes EnumBands
        {
            get
            {
                if (m_enumBands == null)
                {
                    m_enumBands = new EnumNodes();
                }
                return m_enumBands;
            }
        }
    }
}
