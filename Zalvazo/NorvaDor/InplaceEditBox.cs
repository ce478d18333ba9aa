/*
 * Abstract text box that edits a value in place. Return asks its manager to commit and Escape asks
 * it to cancel. The manager then calls back to save, if committing, and to remove and dispose this
 * box. Subclasses decide how the text is saved.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace NorvaDor
{
    public abstract class InplaceEditBox : TextBox, IInplaceEdit
    {
        private ICloseInplaceEdits m_inplaceManager;

        public abstract void SaveInplaceEdits();

        public InplaceEditBox()
        {
            InitializeComponent();
        }

        public void CloseInplaceEditor(bool cancelled)
        {
            // Detaches from the parent container first so it disappears from the form, then
            // disposes the control.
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

        /// <summary>
        /// Assigns the manager directly, with no null check, unlike SetManager.
        /// </summary>
        public ICloseInplaceEdits InplaceManager
        {
            get
            {
                return m_inplaceManager;
            }
            set
            {
                m_inplaceManager = value;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    m_inplaceManager.Close(false);
                    break;
                case Keys.Escape:
                    m_inplaceManager.Close(true);
                    break;
            }

            base.OnKeyDown(e);
        }

        #region Designer logic

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Also disposes the designer component container when called with disposing set to true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

    } // class InplaceEditBox
} // namespace NorvaDor
