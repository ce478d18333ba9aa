/*
 * A tips dialog whose check box stores, under the current user's registry key, whether the page
 * should appear at start. ShowStartupPage reports the box's current state rather than the stored
 * value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;

namespace ProfileEditor
{
	/// <summary>
	/// Tips shown at start. Its "Display tips at start" check box is the setting that decides
	/// whether the page is shown at start; it is kept in the registry and is on by default.
	/// </summary>
	public class StartupPage : Form
	{
		private const string RegistryKeyName = "Software\\Zalvazo\\ProfileEditor";
		private const string RegistryValueName = "ShowStartupPage";

		private const string Tips =
			"Choose your device in the list on the toolbar; the views show its controls.\r\n\r\n" +
			"Click a control in a view to give it commands, for each shift.\r\n\r\n" +
			"Save your profile, then press Profile to make it the active profile of the plugged-in device.\r\n\r\n" +
			"Press Test to try the profile on the device without changing the profile it had.\r\n\r\n" +
			"Print lists each control and its commands, shift by shift.";

		private Label m_labelTips;
		private CheckBox m_checkBoxShowAtStart;
		private Button m_buttonOK;

		public StartupPage()
		{
			InitializeComponent();
			m_checkBoxShowAtStart.Checked = ReadSetting();
			// The handler is attached only after Checked is loaded, so reading the setting does
			// not write it straight back.
			m_checkBoxShowAtStart.CheckedChanged += new EventHandler(OnShowAtStartChanged);
		}

		public bool ShowStartupPage
		{
			get { return m_checkBoxShowAtStart.Checked; }
		}

		private void InitializeComponent()
		{
			this.m_labelTips = new Label();
			this.m_checkBoxShowAtStart = new CheckBox();
			this.m_buttonOK = new Button();
			this.SuspendLayout();
			// 
			// m_labelTips
			// 
			this.m_labelTips.Location = new Point(12, 12);
			this.m_labelTips.Name = "m_labelTips";
			this.m_labelTips.Size = new Size(396, 200);
			this.m_labelTips.Text = Tips;
			// 
			// m_checkBoxShowAtStart
			// 
			this.m_checkBoxShowAtStart.Location = new Point(12, 222);
			this.m_checkBoxShowAtStart.Name = "m_checkBoxShowAtStart";
			this.m_checkBoxShowAtStart.Size = new Size(300, 24);
			this.m_checkBoxShowAtStart.Text = Pr0fileEditorForms.Localize.ToolStrip_ShowTips;
			// 
			// m_buttonOK
			// 
			this.m_buttonOK.DialogResult = DialogResult.OK;
			this.m_buttonOK.Location = new Point(333, 222);
			this.m_buttonOK.Name = "m_buttonOK";
			this.m_buttonOK.Size = new Size(75, 24);
			this.m_buttonOK.Text = "OK";
			// 
			// StartupPage
			// 
			this.AcceptButton = this.m_buttonOK;
			this.CancelButton = this.m_buttonOK;
			this.ClientSize = new Size(420, 258);
			this.Controls.Add(this.m_labelTips);
			this.Controls.Add(this.m_checkBoxShowAtStart);
			this.Controls.Add(this.m_buttonOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StartupPage";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Tips";
			this.ResumeLayout(false);
		}

		private void OnShowAtStartChanged(object sender, EventArgs e)
		{
			try
			{
				// CreateSubKey opens the key, or creates it when it is absent.
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyName))
				{
					key.SetValue(RegistryValueName, m_checkBoxShowAtStart.Checked ? 1 : 0, RegistryValueKind.DWord);
				}
			}
			catch (Exception)
			{
				// The choice then lasts until the editor closes.
			}
		}

		private static bool ReadSetting()
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyName))
				{
					object value = key == null ? null : key.GetValue(RegistryValueName);
					// A missing key, a missing value or a non-integer value all count as on, and
					// only a stored 0 turns it off. For example, DWORD 0 gives false and DWORD 5
					// gives true.
					return !(value is int) || (int)value != 0;
				}
			}
			catch (Exception)
			{
				// Any failure while reading the registry also shows the page.
				return true;
			}
		}
	}
}
