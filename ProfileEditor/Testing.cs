/*
 * A fixed notice shown during a profile test. Its Stop Testing button returns DialogResult.OK,
 * which closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ProfileEditor
{
	/// <summary>
	/// Shown modally while the device runs the profile under test; its button ends the test.
	/// </summary>
	public class Testing : Form
	{
		private Label m_labelMessage;
		private Button m_buttonStop;

		public Testing()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.m_labelMessage = new Label();
			this.m_buttonStop = new Button();
			this.SuspendLayout();
			// 
			// m_labelMessage
			// 
			this.m_labelMessage.Location = new Point(12, 12);
			this.m_labelMessage.Name = "m_labelMessage";
			this.m_labelMessage.Size = new Size(296, 48);
			this.m_labelMessage.Text = "The profile is being tested on the device. Try its controls now; " +
				"press Stop Testing to go back to the editor and the device's earlier profile.";
			// 
			// m_buttonStop
			// 
			this.m_buttonStop.DialogResult = DialogResult.OK;
			this.m_buttonStop.Location = new Point(208, 70);
			this.m_buttonStop.Name = "m_buttonStop";
			this.m_buttonStop.Size = new Size(100, 24);
			this.m_buttonStop.Text = "Stop Testing";
			// 
			// Testing
			// 
			this.ClientSize = new Size(320, 106);
			this.Controls.Add(this.m_labelMessage);
			this.Controls.Add(this.m_buttonStop);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Testing";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Pr0fileEditorForms.Localize.ToolStrip_TestProfile;
			this.ResumeLayout(false);
		}
	}
}
