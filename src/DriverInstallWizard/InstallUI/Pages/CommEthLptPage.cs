/*
 * Lets the user choose between an Ethernet and a parallel connection. On entry the radios mirror
 * context.CommType, and on exit the choice is written back.
 */
namespace DriverInstallWizard.InstallUI.Pages
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DriverInstallWizard.InstallUI;

    public class CommEthLptPage : BasePage
    {
        private RadioButton lptRadio;
        private RadioButton ethernetRadio;
        private IContainer components;

        public CommEthLptPage()
        {
            this.InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
        }

        /// <summary>
        /// A USB value has no radio here, so both radios are left unchecked.
        /// </summary>
        protected override void DoEntering(InstallerDataSet context)
        {
            if (context.CommType == CommunicationType.Ethernet)
            {
                this.ethernetRadio.Checked = true;
                this.lptRadio.Checked = false;
            }
            else if (context.CommType == CommunicationType.USB)
            {
                this.ethernetRadio.Checked = false;
                this.lptRadio.Checked = false;
            }
            else
            {
                this.ethernetRadio.Checked = false;
                this.lptRadio.Checked = true;
            }
        }

        protected override void DoExiting(InstallerDataSet context)
        {
            // Anything other than Ethernet is stored as Parallel, including the case where neither
            // radio is checked after entering with USB.
            if (this.ethernetRadio.Checked)
            {
                context.CommType = CommunicationType.Ethernet;
            }
            else
            {
                context.CommType = CommunicationType.Parallel;
            }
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CommEthLptPage));
            this.lptRadio = new RadioButton();
            this.ethernetRadio = new RadioButton();
            this.SuspendLayout();
            resources.ApplyResources(this.lptRadio, "lptRadio");
            this.lptRadio.BackColor = Color.Transparent;
            this.lptRadio.Name = "lptRadio";
            this.lptRadio.TabStop = true;
            this.lptRadio.UseVisualStyleBackColor = false;
            resources.ApplyResources(this.ethernetRadio, "ethernetRadio");
            this.ethernetRadio.BackColor = Color.Transparent;
            this.ethernetRadio.Name = "ethernetRadio";
            this.ethernetRadio.UseVisualStyleBackColor = false;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lptRadio);
            this.Controls.Add(this.ethernetRadio);
            this.Name = "CommEthLptPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
