/*
 * Lets the user choose DHCP or static addressing and edit the IP address, subnet mask and gateway.
 * On entry it fills the three address boxes from lanParams, which the discovery page set, and
 * checks the radio that matches the DHCP flag. Both radios share one handler, which enables the
 * address boxes only in static mode. On exit it builds a new lanParams from the controls, so later
 * steps read what was entered here.
 */
namespace DriverInstallWizard.InstallUI.Pages
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DriverInstallWizard.InstallUI;
    using DriverInstallWizard.Interop;

    public class CftSetupPage : BasePage
    {
        private RadioButton radStatic;
        private RadioButton radDHCP;
        private Label label10;
        private Label label9;
        private Label label3;
        private FlexFieldControls.IPAddressControl kiaroDefaultGatewayBox;
        private FlexFieldControls.IPAddressControl kiaroSubnetMaskBox;
        private FlexFieldControls.IPAddressControl kiaroIPAddressBox;
        private IContainer components;

        public CftSetupPage()
        {
            this.InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
        }

        protected override void DoEntering(InstallerDataSet context)
        {
            // All three boxes are filled even under DHCP, so switching to static starts from the
            // discovered values.
            this.kiaroIPAddressBox.Text = ConvertIpAddressToString(context.CftNetworkDiscovery.lanParams.dwIPAddress);
            this.kiaroDefaultGatewayBox.Text = ConvertIpAddressToString(context.CftNetworkDiscovery.lanParams.dwDefaultGW);
            this.kiaroSubnetMaskBox.Text = ConvertIpAddressToString(context.CftNetworkDiscovery.lanParams.dwNetmask);
            if (context.CftNetworkDiscovery.lanParams.dwDHCP == 1)
            {
                DisableStaticSettings();
            }
            else
            {
                EnableStaticSettings();
            }
        }

        protected override void DoExiting(InstallerDataSet context)
        {
            // All three addresses are taken from the boxes even when DHCP is chosen, because
            // disabled boxes still hold their text.
            context.CftNetworkDiscovery.lanParams = new InteropWrapper.LANPARAM();
            if (this.radDHCP.Checked)
            {
                context.CftNetworkDiscovery.lanParams.dwDHCP = 1;
            }
            else
            {
                context.CftNetworkDiscovery.lanParams.dwDHCP = 0;
            }
            context.CftNetworkDiscovery.lanParams.dwIPAddress = InteropWrapper.ConvertIPAddressToInt(this.kiaroIPAddressBox.Text);
            context.CftNetworkDiscovery.lanParams.dwNetmask = InteropWrapper.ConvertIPAddressToInt(this.kiaroSubnetMaskBox.Text);
            context.CftNetworkDiscovery.lanParams.dwDefaultGW = InteropWrapper.ConvertIPAddressToInt(this.kiaroDefaultGatewayBox.Text);
        }

        /// <summary>
        /// Setting Checked raises CheckedChanged, which calls back into this method or
        /// DisableStaticSettings. The recursion ends because assigning an unchanged Checked raises
        /// no event.
        /// </summary>
        private void EnableStaticSettings()
        {
            this.radDHCP.Checked = false;
            this.radStatic.Checked = true;
            this.kiaroDefaultGatewayBox.Enabled = true;
            this.kiaroSubnetMaskBox.Enabled = true;
            this.kiaroIPAddressBox.Enabled = true;
        }

        private void DisableStaticSettings()
        {
            this.radDHCP.Checked = true;
            this.radStatic.Checked = false;
            this.kiaroDefaultGatewayBox.Enabled = false;
            this.kiaroSubnetMaskBox.Enabled = false;
            this.kiaroIPAddressBox.Enabled = false;
        }

        private static string ConvertIpAddressToString(int ip)
        {
            string ips = ip.ToString("X8");
            return Convert.ToInt32(ips.Substring(6, 2), 16) + "." + Convert.ToInt32(ips.Substring(4, 2), 16) + "." + Convert.ToInt32(ips.Substring(2, 2), 16) + "." + Convert.ToInt32(ips.Substring(0, 2), 16);
        }

        /// <summary>
        /// Wired to both radios and fires on uncheck as well as on check. Only radDHCP decides the
        /// outcome, so either event leads to the same state.
        /// </summary>
        private void CheckedChanged(object sender, EventArgs e)
        {
            if (this.radDHCP.Checked)
            {
                DisableStaticSettings();
            }
            else
            {
                EnableStaticSettings();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CftSetupPage));
            this.radStatic = new RadioButton();
            this.radDHCP = new RadioButton();
            this.label10 = new Label();
            this.label9 = new Label();
            this.label3 = new Label();
            this.kiaroDefaultGatewayBox = new FlexFieldControls.IPAddressControl();
            this.kiaroSubnetMaskBox = new FlexFieldControls.IPAddressControl();
            this.kiaroIPAddressBox = new FlexFieldControls.IPAddressControl();
            this.SuspendLayout();
            resources.ApplyResources(this.radStatic, "radStatic");
            this.radStatic.BackColor = Color.Transparent;
            this.radStatic.Name = "radStatic";
            this.radStatic.TabStop = true;
            this.radStatic.UseVisualStyleBackColor = false;
            this.radStatic.CheckedChanged += new EventHandler(this.CheckedChanged);
            resources.ApplyResources(this.radDHCP, "radDHCP");
            this.radDHCP.BackColor = Color.Transparent;
            this.radDHCP.Name = "radDHCP";
            this.radDHCP.TabStop = true;
            this.radDHCP.UseVisualStyleBackColor = false;
            this.radDHCP.CheckedChanged += new EventHandler(this.CheckedChanged);
            resources.ApplyResources(this.label10, "label10");
            this.label10.BackColor = Color.Transparent;
            this.label10.Name = "label10";
            resources.ApplyResources(this.label9, "label9");
            this.label9.BackColor = Color.Transparent;
            this.label9.Name = "label9";
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = Color.Transparent;
            this.label3.Name = "label3";
            resources.ApplyResources(this.kiaroDefaultGatewayBox, "kiaroDefaultGatewayBox");
            this.kiaroDefaultGatewayBox.AllowInternalTab = false;
            this.kiaroDefaultGatewayBox.AutoHeight = true;
            this.kiaroDefaultGatewayBox.BackColor = SystemColors.Window;
            this.kiaroDefaultGatewayBox.BorderStyle = BorderStyle.Fixed3D;
            this.kiaroDefaultGatewayBox.Cursor = Cursors.IBeam;
            this.kiaroDefaultGatewayBox.FieldCount = 4;
            this.kiaroDefaultGatewayBox.Name = "kiaroDefaultGatewayBox";
            this.kiaroDefaultGatewayBox.ReadOnly = false;
            resources.ApplyResources(this.kiaroSubnetMaskBox, "kiaroSubnetMaskBox");
            this.kiaroSubnetMaskBox.AllowInternalTab = false;
            this.kiaroSubnetMaskBox.AutoHeight = true;
            this.kiaroSubnetMaskBox.BackColor = SystemColors.Window;
            this.kiaroSubnetMaskBox.BorderStyle = BorderStyle.Fixed3D;
            this.kiaroSubnetMaskBox.Cursor = Cursors.IBeam;
            this.kiaroSubnetMaskBox.FieldCount = 4;
            this.kiaroSubnetMaskBox.Name = "kiaroSubnetMaskBox";
            this.kiaroSubnetMaskBox.ReadOnly = false;
            resources.ApplyResources(this.kiaroIPAddressBox, "kiaroIPAddressBox");
            this.kiaroIPAddressBox.AllowInternalTab = false;
            this.kiaroIPAddressBox.AutoHeight = true;
            this.kiaroIPAddressBox.BackColor = SystemColors.Window;
            this.kiaroIPAddressBox.BorderStyle = BorderStyle.Fixed3D;
            this.kiaroIPAddressBox.Cursor = Cursors.IBeam;
            this.kiaroIPAddressBox.FieldCount = 4;
            this.kiaroIPAddressBox.Name = "kiaroIPAddressBox";
            this.kiaroIPAddressBox.ReadOnly = false;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.radStatic);
            this.Controls.Add(this.radDHCP);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.kiaroDefaultGatewayBox);
            this.Controls.Add(this.kiaroSubnetMaskBox);
            this.Controls.Add(this.kiaroIPAddressBox);
            this.Name = "CftSetupPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
