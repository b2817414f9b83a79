/*
 * Displays a fixed "Please wait..." label with no control box and no taskbar entry, so the user
 * cannot close it; it does no work itself.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DriverInstallWizard.InstallUI
{
    /// <summary>
    /// A small please-wait window, shown and hidden by Program's worker thread while the start
    /// checks run.
    /// </summary>
    public class BusyDialog : Form
    {
        private Label waitLabel;

        public BusyDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.waitLabel = new Label();
            this.SuspendLayout();
            // 
            // waitLabel
            // 
            this.waitLabel.Dock = DockStyle.Fill;
            this.waitLabel.Name = "waitLabel";
            this.waitLabel.Text = "Please wait...";
            this.waitLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // BusyDialog
            // 
            this.ClientSize = new Size(200, 60);
            this.ControlBox = false;
            this.Controls.Add(this.waitLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "BusyDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Installation Wizard";
            this.ResumeLayout(false);
        }
    }
}
