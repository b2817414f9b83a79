/*
 * Lets the user choose USB or Ethernet. On entry it restores the radios from context.CommType. On
 * exit it stores the type together with whether an Ethernet port must be created.
 */
namespace DriverInstallWizard.InstallUI.Pages
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DriverInstallWizard.InstallUI;

    public class CommEthUsbPage : BasePage
    {
        private RadioButton usbRadio;
        private RadioButton ethernetRadio;
        private IContainer components;

        public CommEthUsbPage()
        {
            this.InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
        }

        /// <summary>
        /// Any type other than Ethernet, including Parallel, shows USB.
        /// </summary>
        protected override void DoEntering(InstallerDataSet context)
        {
            if (context.CommType == CommunicationType.Ethernet)
            {
                this.usbRadio.Checked = false;
                this.ethernetRadio.Checked = true;
            }
            else
            {
                this.usbRadio.Checked = true;
                this.ethernetRadio.Checked = false;
            }
        }

        protected override void DoExiting(InstallerDataSet context)
        {
            if (this.usbRadio.Checked)
            {
                context.CommType = CommunicationType.USB;
                // CreateEthernetPort is kept in step with the type: false for USB and true for
                // Ethernet.
                context.CreateEthernetPort = false;
            }
            else
            {
                context.CommType = CommunicationType.Ethernet;
                context.CreateEthernetPort = true;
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CommEthUsbPage));
            this.usbRadio = new RadioButton();
            this.ethernetRadio = new RadioButton();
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
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.usbRadio);
            this.Controls.Add(this.ethernetRadio);
            this.Name = "CommEthUsbPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
