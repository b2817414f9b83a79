/*
 * Shows version labels for the driver, utilities and media on the welcome page. DoEntering chooses
 * from context.Installer which labels are shown: with MakeVersionsVisible false all three are
 * hidden; otherwise the driver label shows DisplayName and DriverDisplayVersion, while two
 * particular display names hide the utilities label and one of them also hides the media label.
 * Nothing is written back to the context.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace DriverInstallWizard.InstallUI.Pages
{
    public class WelcomePage : BasePage
    {
        private IContainer components;
        private Label mediaVersion;
        private Label utilitiesVersion;
        private Label driverVersion;

        public WelcomePage()
        {
            InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
            
        }

        /// <summary>
        /// The media and utilities labels are rebuilt from their designer text and the version, and
        /// the driver label from DisplayName, each time.
        /// </summary>
        protected override void DoEntering(InstallerDataSet context)
        {
            if (context.Installer.MakeVersionsVisible)
            {
                // Assigned rather than appended, so entering again does not pile up text; a
                // DisplayName of X with version 2.1 gives "X Driver v2.1".
                driverVersion.Text = context.Installer.DisplayName + " Driver v";
                driverVersion.Text += context.Installer.DriverDisplayVersion;
                // Only exact, case-sensitive matches count. For the first name only the utilities
                // label is hidden; for the second both it and the media label are, leaving only
                // the driver line.
                if ((context.Installer.DisplayName == "FenmeNo Kiaro!") || (context.Installer.DisplayName == "FenmeNo QL-111"))
                {
                    // No code here sets Visible back to true, so a label hidden on one entry stays
                    // hidden on every later entry.
                    utilitiesVersion.Visible = false;
                }
                else {
                    utilitiesVersion.Text = "FenmeNo Kiaro Utilities v" + context.Installer.UtilitesDisplayVersion;
                }
                if (context.Installer.DisplayName == "FenmeNo QL-111")
                {
                    mediaVersion.Visible = false;
                }
                else
                {
                    mediaVersion.Text = "FenmeNo Media v" + context.Installer.MediaDisplayVersion;
                }

            }
            else
            {
                // The labels keep their designer text, but hidden labels do not show it.
                driverVersion.Visible = false;
                mediaVersion.Visible = false;
                utilitiesVersion.Visible = false;
            }
        }

        protected override void DoExiting(InstallerDataSet context)
        {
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
            this.mediaVersion = new Label();
            this.utilitiesVersion = new Label();
            this.driverVersion = new Label();
            this.SuspendLayout();
            // 
            // mediaVersion
            // 
            this.mediaVersion.AutoSize = true;
            this.mediaVersion.BackColor = Color.Transparent;
            this.mediaVersion.ImeMode = ImeMode.NoControl;
            this.mediaVersion.Location = new Point(45, 145);
            this.mediaVersion.Name = "mediaVersion";
            this.mediaVersion.Size = new Size(102, 13);
            this.mediaVersion.TabIndex = 6;
            this.mediaVersion.Text = "FenmeNo Media v";
            // 
            // utilitiesVersion
            // 
            this.utilitiesVersion.AutoSize = true;
            this.utilitiesVersion.BackColor = Color.Transparent;
            this.utilitiesVersion.ImeMode = ImeMode.NoControl;
            this.utilitiesVersion.Location = new Point(45, 176);
            this.utilitiesVersion.Name = "utilitiesVersion";
            this.utilitiesVersion.Size = new Size(133, 13);
            this.utilitiesVersion.TabIndex = 5;
            this.utilitiesVersion.Text = "FenmeNo Kiaro Utilities v";
            // 
            // driverVersion
            // 
            this.driverVersion.AutoSize = true;
            this.driverVersion.BackColor = Color.Transparent;
            this.driverVersion.ImeMode = ImeMode.NoControl;
            this.driverVersion.Location = new Point(45, 114);
            this.driverVersion.Name = "driverVersion";
            this.driverVersion.Size = new Size(128, 13);
            this.driverVersion.TabIndex = 4;
            this.driverVersion.Text = "FenmeNo Kiaro Driver v";
            // 
            // WelcomePage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.Controls.Add(this.mediaVersion);
            this.Controls.Add(this.utilitiesVersion);
            this.Controls.Add(this.driverVersion);
            this.Name = "WelcomePage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
