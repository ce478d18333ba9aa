/*
 * A base dialog for choosing the buttons that select a shift state, meant to be subclassed: the
 * subclass overrides Clash, PaintShiftButtons and ShowMenu, and the base class calls them. The
 * panel's Paint event goes to PaintShiftButtons and the Buttons... click goes to ShowMenu.
 * UpdateClash reads Clash when the form loads and again whenever the subclass reports a change
 * through ShiftButtonChangeHandler. It writes the warning text and turns the OK button off while a
 * clash exists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pr0fileEditorForms
{
    /// <summary>
    /// Shows the buttons that select a shift state and lets the user choose them from a menu.
    /// The subclass paints the buttons, shows the menu and names the shift whose buttons clash;
    /// OK stays disabled while there is a clash.
    /// </summary>
    public class ButtonComboDialog : Form
    {
        private Label m_labelButtons;
        private Panel m_panelButtons;
        private Button m_buttonChoose;
        private Label m_labelClash;
        private Button m_buttonOK;
        private Button m_buttonCancel;

        public ButtonComboDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The name of the shift state that already uses the same buttons; null or empty when
        /// there is none.
        /// </summary>
        protected virtual string Clash
        {
            // The base class returns null, so the dialog shows no clash and OK stays enabled
            // unless a subclass overrides this.
            get { return null; }
        }

        protected virtual void PaintShiftButtons(Graphics graphics, Rectangle rectangle)
        {
        }

        protected virtual void ShowMenu()
        {
        }

        /// <summary>
        /// Called when the buttons were changed: repaints them and checks the clash again.
        /// </summary>
        protected void ShiftButtonChangeHandler(object sender, EventArgs e)
        {
            // The panel is repainted first, then Clash is read again, so the warning and OK state
            // match the new buttons.
            m_panelButtons.Invalidate();
            UpdateClash();
        }

        protected override void OnLoad(EventArgs e)
        {
            // The clash state is set before base.OnLoad raises Load, so any Load handlers and the
            // first display already see the correct label and OK state.
            UpdateClash();
            base.OnLoad(e);
        }

        private void UpdateClash()
        {
            string clash = Clash;
            // Null and empty both count as no clash. For example, Clash returning "Fire" gives a
            // red warning naming "Fire" and a disabled OK button.
            bool clashes = !string.IsNullOrEmpty(clash);
            m_labelClash.Text = clashes ? string.Format("These buttons already select the shift state \"{0}\". Choose other buttons.", clash) : "";
            m_buttonOK.Enabled = !clashes;
        }

        private void m_panelButtons_Paint(object sender, PaintEventArgs e)
        {
            PaintShiftButtons(e.Graphics, m_panelButtons.ClientRectangle);
        }

        private void m_buttonChoose_Click(object sender, EventArgs e)
        {
            ShowMenu();
        }

        /// <summary>
        /// OK and Cancel carry DialogResult values, so a click closes a modal dialog with that
        /// result. Esc maps to Cancel, and no AcceptButton is set, so Enter does not press OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelButtons = new Label();
            this.m_panelButtons = new Panel();
            this.m_buttonChoose = new Button();
            this.m_labelClash = new Label();
            this.m_buttonOK = new Button();
            this.m_buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // m_labelButtons
            // 
            this.m_labelButtons.Location = new Point(12, 12);
            this.m_labelButtons.Name = "m_labelButtons";
            this.m_labelButtons.Size = new Size(336, 20);
            this.m_labelButtons.Text = "Buttons that select this shift state:";
            // 
            // m_panelButtons
            // 
            this.m_panelButtons.BorderStyle = BorderStyle.Fixed3D;
            this.m_panelButtons.Location = new Point(12, 34);
            this.m_panelButtons.Name = "m_panelButtons";
            this.m_panelButtons.Size = new Size(255, 60);
            this.m_panelButtons.Paint += new PaintEventHandler(this.m_panelButtons_Paint);
            // 
            // m_buttonChoose
            // 
            this.m_buttonChoose.Location = new Point(273, 34);
            this.m_buttonChoose.Name = "m_buttonChoose";
            this.m_buttonChoose.Size = new Size(75, 24);
            this.m_buttonChoose.Text = "Buttons...";
            this.m_buttonChoose.Click += new EventHandler(this.m_buttonChoose_Click);
            // 
            // m_labelClash
            // 
            this.m_labelClash.ForeColor = Color.Red;
            this.m_labelClash.Location = new Point(12, 100);
            this.m_labelClash.Name = "m_labelClash";
            this.m_labelClash.Size = new Size(336, 32);
            // 
            // m_buttonOK
            // 
            this.m_buttonOK.DialogResult = DialogResult.OK;
            this.m_buttonOK.Location = new Point(192, 138);
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.Size = new Size(75, 24);
            this.m_buttonOK.Text = "OK";
            // 
            // m_buttonCancel
            // 
            this.m_buttonCancel.DialogResult = DialogResult.Cancel;
            this.m_buttonCancel.Location = new Point(273, 138);
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.Size = new Size(75, 24);
            this.m_buttonCancel.Text = Localize.Cancel;
            // 
            // ButtonComboDialog
            // 
            this.CancelButton = this.m_buttonCancel;
            this.ClientSize = new Size(360, 174);
            this.Controls.Add(this.m_labelButtons);
            this.Controls.Add(this.m_panelButtons);
            this.Controls.Add(this.m_buttonChoose);
            this.Controls.Add(this.m_labelClash);
            this.Controls.Add(this.m_buttonOK);
            this.Controls.Add(this.m_buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ButtonComboDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Shift State Buttons";
            this.ResumeLayout(false);
        }
    }
}
