/*
 * Shows a fixed-size modal dialog telling the user that a built-in command cannot be edited, and
 * asks whether to copy it. The constructor fills in the message with the command name, then
 * replaces the designer's English text with localized strings. Copy stores the always-copy choice
 * in the registry and closes with OK. Cancel closes with Cancel and leaves the registry alone.
 */
using Microsoft.Win32;
using Pr0fileEditorForms;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalvazo.Helpers;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Modal prompt shown before a built-in command is edited. OK means make a copy, Cancel means
    /// leave it.
    /// </summary>
    public class SeedCommandNotify : Form
    {
        private IContainer components;
        private CheckBox alwaysCopySeed;
        private Button copySeed;
        private Button cancel;
        private TextBox information;



        public SeedCommandNotify(string command)
        {
            this.InitializeComponent();
            // The localized text takes the command name as its format argument and replaces the
            // designer's placeholder text.
            this.information.Text = string.Format(Localize.DefaultCommandText, command);
            // This runs after InitializeComponent, which creates these controls and sets their
            // designer text. If it ran earlier, the controls would still be null.
            this.ApplyLocalizationStrings();
        }

        private void ApplyLocalizationStrings()
        {
            this.alwaysCopySeed.Text = Localize.AlwaysCopyDefaultCommand;
            this.copySeed.Text = Localize.Copy;
            this.cancel.Text = Localize.Cancel;
            this.Text = Localize.DefaultCommand;
        }

        private void copySeed_Click(object sender, System.EventArgs e)
        {
            // The "always copy" choice is stored as 1 or 0 only when Copy is pressed. Cancel
            // leaves the stored setting as it was.
            RegistryKey editorKey = SaiRegistry.OpenKey("Software\\Zalvazo\\ProfileEditor", true);
            // An int value is written as a registry DWORD, so a later read gets back 1 or 0.
            editorKey.SetValue("AlwaysCopySeedCommand", this.alwaysCopySeed.Checked ? 1 : 0);
            editorKey.Close();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void cancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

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
            this.alwaysCopySeed = new System.Windows.Forms.CheckBox();
            this.copySeed = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.information = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // alwaysCopySeed
            // 
            this.alwaysCopySeed.AutoSize = true;
            this.alwaysCopySeed.Location = new System.Drawing.Point(11, 59);
            this.alwaysCopySeed.Name = "alwaysCopySeed";
            this.alwaysCopySeed.Size = new System.Drawing.Size(187, 17);
            this.alwaysCopySeed.TabIndex = 0;
            this.alwaysCopySeed.Text = "Always copy the default command";
            this.alwaysCopySeed.UseVisualStyleBackColor = true;
            // 
            // copySeed
            // 
            this.copySeed.Location = new System.Drawing.Point(115, 86);
            this.copySeed.Name = "copySeed";
            this.copySeed.Size = new System.Drawing.Size(75, 23);
            this.copySeed.TabIndex = 1;
            this.copySeed.Text = "Copy";
            this.copySeed.UseVisualStyleBackColor = true;
            this.copySeed.Click += new System.EventHandler(this.copySeed_Click);
            // 
            // cancel
            // 
            this.cancel.Location = new System.Drawing.Point(196, 86);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 2;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
            // information
            // 
            this.information.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.information.Cursor = System.Windows.Forms.Cursors.Default;
            this.information.Location = new System.Drawing.Point(12, 12);
            this.information.Multiline = true;
            this.information.Name = "information";
            this.information.ReadOnly = true;
            this.information.Size = new System.Drawing.Size(260, 42);
            this.information.TabIndex = 3;
            this.information.Text = "You cannot edit a default command. if you want to make a copy of the selected de" +
                "fault command press the \'Copy\' button. Otherwise press \'Cancel\'.";
            // 
            // SeedCommandNotify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(283, 120);
            this.ControlBox = false;
            this.Controls.Add(this.information);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.copySeed);
            this.Controls.Add(this.alwaysCopySeed);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SeedCommandNotify";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Default Command";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
