/*
 * Shows a progress bar in marquee style; the bar has no value or range set, so it marks that work
 * is under way rather than how far it has got, and all three page hooks leave the InstallerDataSet
 * untouched.
 */
using System.Windows.Forms;

namespace DriverInstallWizard.InstallUI.Pages
{
    public class InstallingPage : BasePage
    {
        private System.ComponentModel.IContainer components;
        private ProgressBar installBar;

        public InstallingPage()
        {
            InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
        }

        protected override void DoEntering(InstallerDataSet context)
        {
        }

        protected override void DoExiting(InstallerDataSet context)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent here never assigns components, so this branch is skipped;
            // base.Dispose disposes the progress bar as a child in Controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.installBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // installBar
            // 
            this.installBar.ImeMode = ImeMode.NoControl;
            this.installBar.Location = new System.Drawing.Point(12, 63);
            this.installBar.MarqueeAnimationSpeed = 45;
            this.installBar.Name = "installBar";
            this.installBar.Size = new System.Drawing.Size(304, 23);
            this.installBar.Style = ProgressBarStyle.Marquee;
            this.installBar.TabIndex = 2;
            // 
            // InstallingPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.installBar);
            this.Name = "InstallingPage";
            this.ResumeLayout(false);
        }
    }
}
