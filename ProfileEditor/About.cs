/*
 * A fixed-size dialog that names the program and its assembly version. OK closes the dialog
 * whether it is clicked, Enter is pressed or Escape is pressed.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ProfileEditor
{
	/// <summary>
	/// Shows the program's name and version, read from the assembly.
	/// </summary>
	public class About : Form
	{
		private Label m_labelName;
		private Label m_labelVersion;
		private Button m_buttonOK;

		public About()
		{
			InitializeComponent();

			Assembly assembly = Assembly.GetExecutingAssembly();
			string name = Pr0fileEditorForms.Localize.ProfileEditor;
			AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
			// An absent or empty product attribute keeps the localized editor name.
			if (product != null && !string.IsNullOrEmpty(product.Product))
				name = product.Product;

			this.Text = Pr0fileEditorForms.Localize.ToolStrip_About + " " + name;
			m_labelName.Text = name;
			m_labelVersion.Text = "Version " + assembly.GetName().Version;
		}

		private void InitializeComponent()
		{
			this.m_labelName = new Label();
			this.m_labelVersion = new Label();
			this.m_buttonOK = new Button();
			this.SuspendLayout();
			// 
			// m_labelName
			// 
			this.m_labelName.Font = new Font(SystemFonts.DialogFont, FontStyle.Bold);
			this.m_labelName.Location = new Point(12, 12);
			this.m_labelName.Name = "m_labelName";
			this.m_labelName.Size = new Size(276, 20);
			// 
			// m_labelVersion
			// 
			this.m_labelVersion.Location = new Point(12, 36);
			this.m_labelVersion.Name = "m_labelVersion";
			this.m_labelVersion.Size = new Size(276, 20);
			// 
			// m_buttonOK
			// 
			this.m_buttonOK.DialogResult = DialogResult.OK;
			this.m_buttonOK.Location = new Point(213, 66);
			this.m_buttonOK.Name = "m_buttonOK";
			this.m_buttonOK.Size = new Size(75, 24);
			this.m_buttonOK.Text = "OK";
			// 
			// About
			// 
			this.AcceptButton = this.m_buttonOK;
			this.CancelButton = this.m_buttonOK;
			this.ClientSize = new Size(300, 102);
			this.Controls.Add(this.m_labelName);
			this.Controls.Add(this.m_labelVersion);
			this.Controls.Add(this.m_buttonOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
	}
}
