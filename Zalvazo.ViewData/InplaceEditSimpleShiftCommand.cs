/*
 * Edits a shift's command in place and writes the result back into the profile data. The
 * constructor takes the command list, the command being replaced (null for a new one), the shift
 * and the notifier, and it hooks the finish event so that the manager given by SetManager closes
 * the editor. On save, a dirty edit either moves the edited action blocks into the existing
 * command or adds the edited command to the list as a new entry. It then assigns the command to
 * the shift and raises data-changed for both.
 */
using TorvavoEdit;
using TorvavoEdit.Utils;
using NorvaDor;
using BraveRia;
using BraveRia.Schema.SD;
using System;
using System.Collections.Generic;
using System.Text;

namespace Zalvazo.ViewData
{
    internal class InplaceEditSimpleShiftCommand : ActionCommandEditor, IInplaceEdit
    {
        Notifications Notifications;
        CommandList m_commandlist;
        Shift m_shift;
        /// <summary>
        /// Null makes SaveInplaceEdits create a new command instead of updating this one.
        /// </summary>
        CommandAction m_currentCommand;
        /// <summary>
        /// Set by SetManager and used by the finish handler, so it must be set before editing
        /// finishes.
        /// </summary>
        ICloseInplaceEdits m_inplaceManager;


        #region IInplaceEdit Members

        public void CloseInplaceEditor(bool cancelled)
        {
            // The host control is detached before disposal, the same way for a cancel as for an
            // accept.
            Parent.Controls.Remove(this);
            Dispose();
        }

        public void SaveInplaceEdits()
        {
            // A clean editor saves nothing and raises no notifications.
            if (Dirty)
            {
                CommandAction action = Command;

                if (m_currentCommand != null)
                {
                    // The existing command keeps its object identity and its parent. Only its
                    // ActionBlock children are swapped for the edited copy's, and the name is
                    // copied across.
                    List<Base> list = new List<Base>();
                    Action<Base> collect = (child) =>
                    {
                        ActionBlock actionBlock = child as ActionBlock;
                        if (actionBlock != null)
                        {
                            list.Add(actionBlock);
                        }
                    };
                    Action<Base> remove = (child) => { child.Parent = null; };
                    Action<Base> moveUnder = (child) => { child.Parent = m_currentCommand; };

                    m_currentCommand.ForEach(collect);
                    list.ForEach(remove);
                    // The list is cleared so the old blocks, already detached, are not moved back
                    // under the command.
                    list.Clear();
                    action.ForEach(collect);
                    list.ForEach(moveUnder);

                    m_currentCommand.Name = action.Name;
                    action = m_currentCommand;
                }
                else
                {
                    // A new command with no name gets a default. For example, controller "Pad" and
                    // shift "Shift 1" give "Pad Shift 1 Untitled", and with no Controller ancestor
                    // the name is "Shift 1 Untitled".
                    if (String.IsNullOrEmpty(action.Name))
                    {
                        StringBuilder commandName = new StringBuilder();
                        Controller controller = m_shift.FindAncestor(Controller.StaticTag) as Controller;
                        if (controller != null)
                        {
                            commandName.Append(controller.ToString());
                            commandName.Append(' ');
                        }
                        commandName.Append(m_shift.Name);
                        commandName.Append(' ');
                        commandName.Append("Untitled");
                        action.Name = commandName.ToString();
                    }
                    // Each new command gets a fresh Guid and joins the command list before it is
                    // assigned to the shift.
                    action.Guid = Guid.NewGuid();
                    action.Parent = m_commandlist;
                }

                if (m_shift != null)
                {
                    m_shift.AssignShiftCommand(action);
                }

                Notifications.CallDataChanged(action);
                Notifications.CallDataChanged(m_shift);
            }
        }

        public void SetManager(NorvaDor.InplaceEditManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException("manager");

            m_inplaceManager = manager;
        }

        #endregion

        public InplaceEditSimpleShiftCommand(CommandList commandlist,
                                        CommandAction currentCommand,
                                        Shift shift, Notifications Notify)
        {
            m_commandlist = commandlist;
            m_currentCommand = currentCommand;
            m_shift = shift;
            this.Notifications = Notify;

            this.InplaceFinished += InplaceEditSimpleShiftCommand_InplaceFinished;
        }

        void InplaceEditSimpleShiftCommand_InplaceFinished(object sender, InplaceEditFinishedEventArgs e)
        {
            // Oked is false on cancel, so it is inverted for Close.
            m_inplaceManager.Close(!e.Oked);
        }
    }
}
