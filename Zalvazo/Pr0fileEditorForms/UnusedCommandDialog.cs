/*
 * A base dialog whose list and buttons are exposed to subclasses through protected getters. It
 * sets up only the layout and the DialogResult values of OK and Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pr0fileEditorForms
{
    /// <summary>
    /// Lists the commands nothing uses. The subclass fills ListView (grouped by command type) and
    /// handles the buttons: the delete buttons take commands off the list, OK deletes them.
    /// </summary>
    public class UnusedCommandDialog : Form
    {
        private Label m_labelMessage;
        private ListView m_listView;
        private Button m_buttonDeleteAll;
        private Button m_buttonDeleteSelected;
        private Button m_buttonOk;
        private Button m_buttonCancel;

        public UnusedCommandDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These getters are how a subclass reaches the controls, to fill the list and attach Click
        /// handlers.
        /// </summary>
        protected ListView ListView
        {
            get { return m_listView; }
        }

        protected Button ButtonDeleteAll
        {
            get { return m_buttonDeleteAll; }
        }

        protected Button ButtonDeleteSelected
        {
            get { return m_buttonDeleteSelected; }
        }

        protected Button ButtonOk
        {
            get { return m_buttonOk; }
        }

        /// <summary>
        /// The delete buttons get no handlers here. OK and Cancel close a modal dialog through
        /// their DialogResult.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelMessage = new Label();
            this.m_listView = new ListView();
            this.m_buttonDeleteAll = new Button();
            this.m_buttonDeleteSelected = new Button();
            this.m_buttonOk = new Button();
            this.m_buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // m_labelMessage
            // 
            this.m_labelMessage.Location = new Point(12, 12);
            this.m_labelMessage.Name = "m_labelMessage";
            this.m_labelMessage.Size = new Size(376, 32);
            this.m_labelMessage.Text = "No control uses these commands. Take the ones to delete off the list; " +
                "they are deleted when you press OK.";
            // 
            // m_listView
            // 
            this.m_listView.HideSelection = false;
            this.m_listView.Location = new Point(12, 48);
            this.m_listView.MultiSelect = true;
            this.m_listView.Name = "m_listView";
            this.m_listView.Size = new Size(376, 220);
            this.m_listView.View = View.SmallIcon;
            // 
            // m_buttonDeleteAll
            // 
            this.m_buttonDeleteAll.Location = new Point(12, 280);
            this.m_buttonDeleteAll.Name = "m_buttonDeleteAll";
            this.m_buttonDeleteAll.Size = new Size(90, 24);
            this.m_buttonDeleteAll.Text = "Delete All";
            // 
            // m_buttonDeleteSelected
            // 
            this.m_buttonDeleteSelected.Location = new Point(108, 280);
            this.m_buttonDeleteSelected.Name = "m_buttonDeleteSelected";
            this.m_buttonDeleteSelected.Size = new Size(100, 24);
            this.m_buttonDeleteSelected.Text = "Delete Selected";
            // 
            // m_buttonOk
            // 
            this.m_buttonOk.DialogResult = DialogResult.OK;
            this.m_buttonOk.Location = new Point(232, 280);
            this.m_buttonOk.Name = "m_buttonOk";
            this.m_buttonOk.Size = new Size(75, 24);
            this.m_buttonOk.Text = "OK";
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.DialogResult = DialogResult.Cancel;
            this.m_buttonCancel.Location = new Point(313, 280);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new Size(75, 24);
            this.m_buttonCancel.Text = Localize.Cancel;
            // 
            // UnusedCommandDialog
            // 
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new Size(400, 316);
            this.Controls.Add(this.m_labelMessage);
            this.Controls.Add(this.m_listView);
            this.Controls.Add(this.m_buttonDeleteAll);
            this.Controls.Add(this.m_buttonDeleteSelected);
            this.Controls.Add(this.m_buttonOk);
            this.Controls.Add(this.m_buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UnusedCommandDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Unused Commands";
            this.ResumeLayout(false);
        }
    }
}
