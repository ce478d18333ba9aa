/*
 * A small dialog for editing a shift state's name, which goes through the virtual ShiftName
 * property so that a subclass can link it to its own data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pr0fileEditorForms
{
    /// <summary>
    /// Asks for a shift's name. The box starts with ShiftName when the dialog opens; the text is
    /// written back to ShiftName only when the dialog closes with OK.
    /// </summary>
    public class NameShift : Form
    {
        private Label m_labelName;
        private TextBox m_textName;
        private Button m_buttonOK;
        private Button m_buttonCancel;
        private string m_shiftName;

        public NameShift()
        {
            InitializeComponent();
        }

        protected virtual string ShiftName
        {
            get { return m_shiftName; }
            set { m_shiftName = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The box is filled at load time rather than in the constructor, so a ShiftName set
            // after construction still appears in it. SelectAll lets typing replace the old name.
            m_textName.Text = ShiftName;
            m_textName.SelectAll();
            base.OnLoad(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close with OK writes the name back. Cancel, Esc and the close box leave
            // ShiftName as it was.
            if (DialogResult == DialogResult.OK)
            {
                ShiftName = m_textName.Text;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Enter presses OK and Esc presses Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelName = new Label();
            this.m_textName = new TextBox();
            this.m_buttonOK = new Button();
            this.m_buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // m_labelName
            // 
            this.m_labelName.Location = new Point(12, 12);
            this.m_labelName.Name = "m_labelName";
            this.m_labelName.Size = new Size(276, 20);
            this.m_labelName.Text = "Shift state name:";
            // 
            // m_textName
            // 
            this.m_textName.Location = new Point(12, 34);
            this.m_textName.Name = "m_textName";
            this.m_textName.Size = new Size(276, 20);
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.DialogResult = DialogResult.OK;
            this.m_buttonOK.Location = new Point(132, 66);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new Size(75, 24);
            this.m_buttonOK.Text = "OK";
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.DialogResult = DialogResult.Cancel;
            this.m_buttonCancel.Location = new Point(213, 66);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new Size(75, 24);
            this.m_buttonCancel.Text = Localize.Cancel;
            // 
            // NameShift
            // 
            this.AcceptButton = this.m_buttonOK;
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new Size(300, 102);
            this.Controls.Add(this.m_labelName);
            this.Controls.Add(this.m_textName);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NameShift";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Name Shift State";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
