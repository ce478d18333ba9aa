/*
 * Abstract drop-down list that edits a value in place. Return commits, Escape cancels, and closing
 * the drop-down commits; each asks the registered manager to close all editors. Subclasses decide
 * how the selection is saved.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace NorvaDor
{
    public abstract class InplaceDropList : ComboBox, IInplaceEdit
    {
        protected ICloseInplaceEdits m_inplaceManager;
        /// <summary>
        /// Set once Return or Escape has asked the manager to close, so the drop-down closing
        /// afterwards does not request a second commit.
        /// </summary>
        private bool closing = false;

        public abstract void SaveInplaceEdits();

        public void CloseInplaceEditor(bool cancelled)
        {
            Parent.Controls.Remove(this);
            this.Dispose();
        }

        public void SetManager(InplaceEditManager manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }

            m_inplaceManager = manager;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    closing = true;
                    m_inplaceManager.Close(false);
                    break;
                case Keys.Escape:
                    closing = true;
                    m_inplaceManager.Close(true);
                    break;
            }

            base.OnKeyDown(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);

            // Picking an item or dismissing the list by mouse commits the edit.
            if (!closing)
            {
                m_inplaceManager.Close(false);
            }
        }
    }
}
