/*
 * Runs the given printer's Uninstall on a background thread each time StartUninstall is called and
 * handles the result on the UI thread. Success closes the form. Failure asks the user: Yes starts
 * another attempt, and No closes with success still false.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DriverInstallWizard.InstallUI
{
    /// <summary>
    /// Runs the model's uninstall when shown, off the UI thread, and closes when it is done.
    /// success tells the caller the outcome; a failure asks whether to try again.
    /// </summary>
    public class UninstallDialog : Form
    {
        public bool success;

        private Printer.Info _printerInfo;
        private Label statusLabel;
        private ProgressBar uninstallBar;

        public UninstallDialog(Printer.Info printerInfo)
        {
            _printerInfo = printerInfo;
            InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            StartUninstall();
        }

        private void StartUninstall()
        {
            Thread uninstallThread = new Thread(this.Uninstall);
            uninstallThread.IsBackground = true;
            uninstallThread.Start();
        }

        private void Uninstall()
        {
            bool result = _printerInfo.Uninstall();
            // result is captured by the delegate, so UninstallDone receives it on the UI thread.
            this.BeginInvoke((MethodInvoker)delegate { UninstallDone(result); });
        }

        private void UninstallDone(bool result)
        {
            success = result;
            // success is overwritten on every attempt, so after the form closes it holds the
            // result of the last attempt.
            if (!success && MessageBox.Show(Messages.UninstallFailed, Messages.DriverUninstall, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                StartUninstall();
                return;
            }
            Close();
        }

        private void InitializeComponent()
        {
            this.statusLabel = new Label();
            this.uninstallBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new Point(12, 12);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(296, 20);
            this.statusLabel.Text = "Uninstalling the printer driver...";
            // 
            // uninstallBar
            // 
            this.uninstallBar.Location = new Point(12, 40);
            this.uninstallBar.Name = "uninstallBar";
            this.uninstallBar.Size = new Size(296, 23);
            this.uninstallBar.Style = ProgressBarStyle.Marquee;
            // 
            // UninstallDialog
            // 
            this.ClientSize = new Size(320, 80);
            this.ControlBox = false;
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.uninstallBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "UninstallDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Messages.DriverUninstall;
            this.ResumeLayout(false);
        }
    }
}
