/*
 * Keeps the editors opened for one edit session and ends them together. A commit saves every
 * registered editor before any is closed, then all are closed and the list is emptied. Instance
 * returns one shared manager created with the type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

namespace NorvaDor
{
    public class InplaceEditManager : ICloseInplaceEdits
    {
        private List<IInplaceEdit> m_list = new List<IInplaceEdit>();
        private static InplaceEditManager s_instance = new InplaceEditManager();

        public void Close(bool cancelled)
        {
            if (!cancelled)
            {
                // save edits
                foreach (IInplaceEdit editor in m_list.ToArray())
                {
                    editor.SaveInplaceEdits();
                }
            }

            //close editors
            foreach (IInplaceEdit editor in m_list.ToArray())
            {
                editor.CloseInplaceEditor(cancelled);
            }
            // Emptying the list makes Active false until another editor registers.
            m_list.Clear();
        }

        public bool Active
        {
            get
            {
                return (m_list.Count > 0);
            }
        }

        public void Register(IInplaceEdit editor)
        {
            // A null editor is ignored, and an editor registered twice is saved and closed twice.
            if (editor != null)
            {
                m_list.Add(editor);
                editor.SetManager(this);
            }
        }

        public static InplaceEditManager Instance
        {
            get
            {
                return s_instance;
            }
        }
    }
}
