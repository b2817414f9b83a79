/*
 * Shows the network printer picked on an earlier step and lets the user name it and mark it as the
 * default printer. On entry it reads the selected discovery entry and the LAN parameters from the
 * shared context, so the selection index and lanParams must already be set before this page is
 * entered. The static IP row is shown only when DHCP is off. On exit it stores the name and the
 * default flag, and asks for an Ethernet port in every case.
 */
namespace DriverInstallWizard.InstallUI.Pages
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DriverInstallWizard.InstallUI;
    using DriverInstallWizard.Interop;

    public class CftConfirmPage : BasePage
    {
        private GroupBox groupBox1;
        private Label lblStaticIP;
        private Label lblDHCP;
        private Label lblMACAddress;
        private Label lblStaticIPPrompt;
        private Label label12;
        private Label label11;
        private CheckBox defaultPrinterChkBoxKiaro;
        private TextBox printerNameBoxKiaro;
        private Label label1;
        private IContainer components;

        public CftConfirmPage()
        {
            this.InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
        }

        protected override void DoEntering(InstallerDataSet context)
        {
            // The stored selection must be a valid index into the discovered array; an index of -1
            // or a null array would throw here.
            InteropWrapper.DISCOVERY_INFO di = context.CftNetworkDiscovery.arrDiscoveredKiaroPrinters[context.CftNetworkDiscovery.iDiscoveryListSelectedIndex].di;

            this.printerNameBoxKiaro.Text = context.CftNetworkDiscovery.GetModelName();

            this.lblMACAddress.Text = DriverInstallWizard.Interop.InteropWrapper.GetMACAddressFromDiscoveryInfo(di);
            // Only a value of exactly 1 counts as DHCP on; any other value shows Off and the
            // static address.
            if (context.CftNetworkDiscovery.lanParams.dwDHCP == 1)
            {
                this.lblDHCP.Text = Messages.On;
                this.lblStaticIP.Visible = false;
                this.lblStaticIPPrompt.Visible = false;
            }
            else
            {
                this.lblDHCP.Text = Messages.Off;
                this.lblStaticIP.Visible = true;
                this.lblStaticIPPrompt.Visible = true;

                this.lblStaticIP.Text = ConvertIpAddressToString(context.CftNetworkDiscovery.lanParams.dwIPAddress);
            }
        }

        private static string ConvertIpAddressToString(int ip)
        {
            string ips = ip.ToString("X8");
            return Convert.ToInt32(ips.Substring(6, 2), 16) + "." + Convert.ToInt32(ips.Substring(4, 2), 16) + "." + Convert.ToInt32(ips.Substring(2, 2), 16) + "." + Convert.ToInt32(ips.Substring(0, 2), 16);
        }

        protected override void DoExiting(InstallerDataSet context)
        {
            context.SetAsDefault = this.defaultPrinterChkBoxKiaro.Checked;
            context.PrinterFriendlyName = this.printerNameBoxKiaro.Text;
            // Set whatever the DHCP mode is.
            context.CreateEthernetPort = true;
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so it stays null and only
            // base.Dispose runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CftConfirmPage));
            this.groupBox1 = new GroupBox();
            this.lblStaticIP = new Label();
            this.lblDHCP = new Label();
            this.lblMACAddress = new Label();
            this.lblStaticIPPrompt = new Label();
            this.label12 = new Label();
            this.label11 = new Label();
            this.defaultPrinterChkBoxKiaro = new CheckBox();
            this.printerNameBoxKiaro = new TextBox();
            this.label1 = new Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackColor = Color.Transparent;
            this.groupBox1.Controls.Add(this.lblStaticIP);
            this.groupBox1.Controls.Add(this.lblDHCP);
            this.groupBox1.Controls.Add(this.lblMACAddress);
            this.groupBox1.Controls.Add(this.lblStaticIPPrompt);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            resources.ApplyResources(this.lblStaticIP, "lblStaticIP");
            this.lblStaticIP.Name = "lblStaticIP";
            resources.ApplyResources(this.lblDHCP, "lblDHCP");
            this.lblDHCP.Name = "lblDHCP";
            resources.ApplyResources(this.lblMACAddress, "lblMACAddress");
            this.lblMACAddress.Name = "lblMACAddress";
            resources.ApplyResources(this.lblStaticIPPrompt, "lblStaticIPPrompt");
            this.lblStaticIPPrompt.Name = "lblStaticIPPrompt";
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            resources.ApplyResources(this.defaultPrinterChkBoxKiaro, "defaultPrinterChkBoxKiaro");
            this.defaultPrinterChkBoxKiaro.BackColor = Color.Transparent;
            this.defaultPrinterChkBoxKiaro.Name = "defaultPrinterChkBoxKiaro";
            this.defaultPrinterChkBoxKiaro.UseVisualStyleBackColor = false;
            resources.ApplyResources(this.printerNameBoxKiaro, "printerNameBoxKiaro");
            this.printerNameBoxKiaro.Name = "printerNameBoxKiaro";
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = Color.Transparent;
            this.label1.Name = "label1";
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.defaultPrinterChkBoxKiaro);
            this.Controls.Add(this.printerNameBoxKiaro);
            this.Controls.Add(this.label1);
            this.Name = "CftConfirmPage";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
