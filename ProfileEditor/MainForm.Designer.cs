using System;

using System.Drawing;


using System.Windows;

using System.Windows.Forms;



using System.ComponentModel;






using MutantRegistry;


using Zalvazo.CustomArgs;


using Zalvazo.Hid;

using Zalvazo.MessageBox;

using Zalvazo.OutputWindow;

using BraveRia;

using BraveRia.Schema.SD;

using Zalvazo.DeviceSeeds;


using TorvavoPaint;

using ViewData;

using NorvaDor;





namespace ProfileEditor

{
	public partial class MainForm : System.Windows.Forms.Form

	{

		private ToolStripContainer m_toolStripContainer;



		private ToolStripContainer ToolStripContainer

		{

			get { return m_toolStripContainer; }

		}



		private ToolStrip m_toolStrip;



		private ToolStrip ToolStrip

		{

			get { return m_toolStrip; }

		}



		private ToolStripButton m_toolStripButtonNew;

		private ToolStripButton m_toolStripButtonOpen;



		private ToolStripComboBox m_toolStripCombo;



		private ToolStripComboBox ComboBoxSeeds

		{

			get { return m_toolStripCombo; }

		}



		private ToolStripButton m_toolStripButtonPrint;



		private ToolStripSplitButton m_toolStripButtonSave;

		private ToolStripMenuItem m_toolStripMenuItemSave;

		private ToolStripMenuItem m_toolStripMenuItemSaveAs;



		private ToolStripSplitButton m_toolStripButtonHelp;



		private ToolStripSplitButton ToolStripButtonHelp

		{

			get { return m_toolStripButtonHelp; }

		}



		private ToolStripMenuItem m_toolStripMenuItemHelp;

		private ToolStripMenuItem m_toolStripMenuItemAbout;



		private ToolStripSplitButton Views;

		private ToolStripButton toolStripTestButton;

		private ToolStripButton m_toolStripButtonPr0file;



		private void InitializeComponent()

		{

			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));

			this.m_toolStripContainer = new System.Windows.Forms.ToolStripContainer();

			this.m_toolStrip = new System.Windows.Forms.ToolStrip();

			this.m_toolStripButtonNew = new System.Windows.Forms.ToolStripButton();

			this.m_toolStripButtonOpen = new System.Windows.Forms.ToolStripButton();

			this.m_toolStripButtonSave = new System.Windows.Forms.ToolStripSplitButton();

			this.m_toolStripMenuItemSave = new System.Windows.Forms.ToolStripMenuItem();

			this.m_toolStripMenuItemSaveAs = new System.Windows.Forms.ToolStripMenuItem();

			this.m_toolStripCombo = new System.Windows.Forms.ToolStripComboBox();

			this.Views = new System.Windows.Forms.ToolStripSplitButton();

			this.m_toolStripButtonPr0file = new System.Windows.Forms.ToolStripButton();

			this.toolStripTestButton = new System.Windows.Forms.ToolStripButton();

			this.m_toolStripButtonPrint = new System.Windows.Forms.ToolStripButton();

			this.m_toolStripButtonHelp = new System.Windows.Forms.ToolStripSplitButton();

			this.m_toolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();

			this.m_toolStripMenuItemAbout = new System.Windows.Forms.ToolStripMenuItem();

			this.displayTipsAtStartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();

			this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();

			this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();

			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();

			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();

			this.m_toolStripContainer.TopToolStripPanel.SuspendLayout();

			this.m_toolStripContainer.SuspendLayout();

			this.m_toolStrip.SuspendLayout();

			this.SuspendLayout();

			// 

			// m_toolStripContainer.BottomToolStripPanelVisible

			// 

			this.m_toolStripContainer.BottomToolStripPanelVisible = false;

			// 

			// m_toolStripContainer.ContentPanel

			// 

			resources.ApplyResources(this.m_toolStripContainer.ContentPanel, "m_toolStripContainer.ContentPanel");

			resources.ApplyResources(this.m_toolStripContainer, "m_toolStripContainer");

			// 

			// m_toolStripContainer.LeftToolStripPanelVisible

			// 

			this.m_toolStripContainer.LeftToolStripPanelVisible = false;

			this.m_toolStripContainer.Name = "m_toolStripContainer";

			// 

			// m_toolStripContainer.RightToolStripPanelVisible

			// 

			this.m_toolStripContainer.RightToolStripPanelVisible = false;

			// 

			// m_toolStripContainer.TopToolStripPanel

			// 

			this.m_toolStripContainer.TopToolStripPanel.BackColor = SystemColors.Control;

			this.m_toolStripContainer.TopToolStripPanel.Controls.Add(this.m_toolStrip);

			// 

			// m_toolStrip

			// 

			resources.ApplyResources(this.m_toolStrip, "m_toolStrip");

			this.m_toolStrip.BackColor = SystemColors.Control;

			this.m_toolStrip.GripMargin = new System.Windows.Forms.Padding(0);

			this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;

			this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {

            this.m_toolStripButtonNew,

            this.m_toolStripButtonOpen,

            this.m_toolStripButtonSave,

            this.m_toolStripCombo,

            this.Views,

            this.m_toolStripButtonPr0file,

            this.toolStripTestButton,

            this.m_toolStripButtonPrint,

            this.m_toolStripButtonHelp,

            this.toolStripDropDownButton1});

			this.m_toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;

			this.m_toolStrip.Name = "m_toolStrip";

			this.m_toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.m_toolStrip.Stretch = true;
			// 

			// m_toolStripButtonNew

			// 

			this.m_toolStripButtonNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;

			resources.ApplyResources(this.m_toolStripButtonNew, "m_toolStripButtonNew");

			this.m_toolStripButtonNew.Name = "m_toolStripButtonNew";

			this.m_toolStripButtonNew.Click += new System.EventHandler(this.OnFileNew);

			// 

			// m_toolStripButtonOpen

			// 

			this.m_toolStripButtonOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;

			resources.ApplyResources(this.m_toolStripButtonOpen, "m_toolStripButtonOpen");

			this.m_toolStripButtonOpen.Name = "m_toolStripButtonOpen";

			this.m_toolStripButtonOpen.Click += new System.EventHandler(this.OnFileOpen);

			// 

			// m_toolStripButtonSave

			// 

			resources.ApplyResources(this.m_toolStripButtonSave, "m_toolStripButtonSave");

			this.m_toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;

			this.m_toolStripButtonSave.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {

            this.m_toolStripMenuItemSave,

            this.m_toolStripMenuItemSaveAs});

			this.m_toolStripButtonSave.Name = "m_toolStripButtonSave";

			this.m_toolStripButtonSave.ButtonClick += new System.EventHandler(this.OnFileSave);

			// 

			// m_toolStripMenuItemSave

			// 

			this.m_toolStripMenuItemSave.Name = "m_toolStripMenuItemSave";

			resources.ApplyResources(this.m_toolStripMenuItemSave, "m_toolStripMenuItemSave");

			this.m_toolStripMenuItemSave.Click += new System.EventHandler(this.OnFileSave);

			// 

			// m_toolStripMenuItemSaveAs

			// 

			this.m_toolStripMenuItemSaveAs.Name = "m_toolStripMenuItemSaveAs";

			resources.ApplyResources(this.m_toolStripMenuItemSaveAs, "m_toolStripMenuItemSaveAs");

			this.m_toolStripMenuItemSaveAs.Click += new System.EventHandler(this.OnFileSaveAs);

			// 

			// m_toolStripCombo

			// 

			this.m_toolStripCombo.BackColor = SystemColors.Window;

			this.m_toolStripCombo.DropDownHeight = 500;

			this.m_toolStripCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

			resources.ApplyResources(this.m_toolStripCombo, "m_toolStripCombo");

			this.m_toolStripCombo.Name = "m_toolStripCombo";

			this.m_toolStripCombo.SelectedIndexChanged += new System.EventHandler(this.OnSeedComboSelectedIndexChanged);

			// 

			// Views

			// 

			this.Views.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;

			resources.ApplyResources(this.Views, "Views");

			this.Views.Name = "Views";

			this.Views.Click += new System.EventHandler(this.Views_Click);

			// 

			// m_toolStripButtonPr0file

			// 

			this.m_toolStripButtonPr0file.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;

			resources.ApplyResources(this.m_toolStripButtonPr0file, "m_toolStripButtonPr0file");

			this.m_toolStripButtonPr0file.Name = "m_toolStripButtonPr0file";

			this.m_toolStripButtonPr0file.Click += new System.EventHandler(this.OnPr0file);

			// 

			// toolStripTestButton

			// 

			this.toolStripTestButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;

			resources.ApplyResources(this.toolStripTestButton, "toolStripTestButton");

			this.toolStripTestButton.Name = "toolStripTestButton";

			this.toolStripTestButton.Click += new System.EventHandler(this.OnTestProfile);

			// 

			// m_toolStripButtonPrint

			// 

			this.m_toolStripButtonPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;

			resources.ApplyResources(this.m_toolStripButtonPrint, "m_toolStripButtonPrint");

			this.m_toolStripButtonPrint.Name = "m_toolStripButtonPrint";

			this.m_toolStripButtonPrint.Click += new System.EventHandler(this.OnPrint);

			// 

			// m_toolStripButtonHelp

			// 

			this.m_toolStripButtonHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;

			this.m_toolStripButtonHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {

            this.m_toolStripMenuItemHelp,

            this.m_toolStripMenuItemAbout,

            this.displayTipsAtStartToolStripMenuItem});

			resources.ApplyResources(this.m_toolStripButtonHelp, "m_toolStripButtonHelp");

			this.m_toolStripButtonHelp.Name = "m_toolStripButtonHelp";

			this.m_toolStripButtonHelp.ButtonClick += new System.EventHandler(this.ShowManual);

			// 

			// m_toolStripMenuItemHelp

			// 

			this.m_toolStripMenuItemHelp.Name = "m_toolStripMenuItemHelp";

			resources.ApplyResources(this.m_toolStripMenuItemHelp, "m_toolStripMenuItemHelp");

			this.m_toolStripMenuItemHelp.Click += new System.EventHandler(this.ShowManual);

			// 

			// m_toolStripMenuItemAbout

			// 

			this.m_toolStripMenuItemAbout.Name = "m_toolStripMenuItemAbout";

			resources.ApplyResources(this.m_toolStripMenuItemAbout, "m_toolStripMenuItemAbout");

			this.m_toolStripMenuItemAbout.Click += new System.EventHandler(this.OnAbout);

			// 

			// displayTipsAtStartToolStripMenuItem

			// 

			this.displayTipsAtStartToolStripMenuItem.Name = "displayTipsAtStartToolStripMenuItem";

			resources.ApplyResources(this.displayTipsAtStartToolStripMenuItem, "displayTipsAtStartToolStripMenuItem");

			this.displayTipsAtStartToolStripMenuItem.Click += new System.EventHandler(this.displayTipsAtStartToolStripMenuItem_Click);

			// 

			// toolStripDropDownButton1

			// 

			this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;

			this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {

            this.printToolStripMenuItem,

            this.openToolStripMenuItem,

            this.newToolStripMenuItem});

			resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");

			this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";

			// 

			// printToolStripMenuItem

			// 

			this.printToolStripMenuItem.Name = "printToolStripMenuItem";

			resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");

			this.printToolStripMenuItem.Click += new System.EventHandler(this.OnPrint);

			// 

			// openToolStripMenuItem

			// 

			this.openToolStripMenuItem.Name = "openToolStripMenuItem";

			resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");

			this.openToolStripMenuItem.Click += new System.EventHandler(this.OnFileOpen);

			// 

			// newToolStripMenuItem

			// 

			this.newToolStripMenuItem.Name = "newToolStripMenuItem";

			resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");

			this.newToolStripMenuItem.Click += new System.EventHandler(this.OnFileNew);

			// 

			// MainForm

			// 

			resources.ApplyResources(this, "$this");

		  this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_toolStripContainer);

			this.DoubleBuffered = true;
			this.KeyPreview = true;

			this.Name = "MainForm";

			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);

			this.m_toolStripContainer.TopToolStripPanel.ResumeLayout(false);

			this.m_toolStripContainer.TopToolStripPanel.PerformLayout();

			this.m_toolStripContainer.ResumeLayout(false);

			this.m_toolStripContainer.PerformLayout();

			this.m_toolStrip.ResumeLayout(false);

			this.m_toolStrip.PerformLayout();

			this.ResumeLayout(false);

		}

	}

}
