/*
 * Lets the user choose USB, Ethernet or parallel and writes the choice to context.CommType. On
 * entry the radio that matches the stored type is checked. On exit the checked radio is mapped
 * back, with parallel as the fallback. Unlike the USB/Ethernet page, this page leaves
 * CreateEthernetPort unchanged.
 */
namespace DriverInstallWizard.InstallUI.Pages
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DriverInstallWizard.InstallUI;

    public class CommEthUsbLptPage : BasePage
    {
        private RadioButton usbRadio;
        private RadioButton ethernetRadio;
        private RadioButton lptRadio;
        private IContainer components;

        public CommEthUsbLptPage()
        {
            this.InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
        }

        /// <summary>
        /// Any type other than Ethernet or USB shows parallel.
        /// </summary>
        protected override void DoEntering(InstallerDataSet context)
        {
            if (context.CommType == CommunicationType.Ethernet)
            {
                this.ethernetRadio.Checked = true;
                this.usbRadio.Checked = false;
                this.lptRadio.Checked = false;
            }
            else if (context.CommType == CommunicationType.USB)
            {
                this.ethernetRadio.Checked = false;
                this.usbRadio.Checked = true;
                this.lptRadio.Checked = false;
            }
            else
            {
                this.usbRadio.Checked = false;
                this.ethernetRadio.Checked = false;
                this.lptRadio.Checked = true;
            }
        }

        /// <summary>
        /// USB is tested first, then Ethernet; if neither is checked, the type becomes Parallel.
        /// </summary>
        protected override void DoExiting(InstallerDataSet context)
        {
            if (this.usbRadio.Checked)
            {
                context.CommType = CommunicationType.USB;
            }
            else if (this.ethernetRadio.Checked)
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

        /// <summary>
        /// The designer checks USB at first, and DoEntering overrides it each time the page is
        /// entered.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CommEthUsbLptPage));
            this.usbRadio = new RadioButton();
            this.ethernetRadio = new RadioButton();
            this.lptRadio = new RadioButton();
            this.SuspendLayout();
            resources.ApplyResources(this.usbRadio, "usbRadio");
            this.usbRadio.BackColor = Color.Transparent;
            this.usbRadio.Checked = true;
            this.usbRadio.Name = "usbRadio";
            this.usbRadio.TabStop = true;
            this.usbRadio.UseVisualStyleBackColor = false;
            resources.ApplyResources(this.ethernetRadio, "ethernetRadio");
            this.ethernetRadio.BackColor = Color.Transparent;
            this.ethernetRadio.Name = "ethernetRadio";
            this.ethernetRadio.UseVisualStyleBackColor = false;
            resources.ApplyResources(this.lptRadio, "lptRadio");
            this.lptRadio.BackColor = Color.Transparent;
            this.lptRadio.Name = "lptRadio";
            this.lptRadio.TabStop = true;
            this.lptRadio.UseVisualStyleBackColor = false;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lptRadio);
            this.Controls.Add(this.usbRadio);
            this.Controls.Add(this.ethernetRadio);
            this.Name = "CommEthUsbLptPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
