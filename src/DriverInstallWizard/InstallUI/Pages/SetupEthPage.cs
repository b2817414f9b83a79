/*
 * Gathers network printer settings: DoEntering copies the friendly name and default-printer flag
 * from the InstallerDataSet into the controls, and DoExiting writes them back along with the text
 * of the IP address control, which DoEntering does not fill from the context.
 */
using System.Windows.Forms;

namespace DriverInstallWizard.InstallUI.Pages
{
    public class SetupEthPage : BasePage
    {
        private System.ComponentModel.IContainer components;
        private FlexFieldControls.IPAddressControl ipAddressBox;
        private CheckBox defaultPrinterCheckBox;
        private TextBox printerNameBox;
        private Label label5;
        private Label label2;

        public SetupEthPage()
        {
            InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
        }

        protected override void DoEntering(InstallerDataSet context)
        {
            // Refilled on each entry, so the boxes show whatever the context holds at that moment,
            // including values stored by an earlier DoExiting.
            printerNameBox.Text = context.PrinterFriendlyName;
            defaultPrinterCheckBox.Checked = context.SetAsDefault;
        }

        protected override void DoExiting(InstallerDataSet context)
        {
            // The address is stored as the control's raw Text, built from its four fields; no
            // format check is made here.
            context.IP = ipAddressBox.Text;
            context.PrinterFriendlyName = printerNameBox.Text;
            context.SetAsDefault = defaultPrinterCheckBox.Checked;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupEthPage));
            this.ipAddressBox = new FlexFieldControls.IPAddressControl();
            this.defaultPrinterCheckBox = new CheckBox();
            this.printerNameBox = new TextBox();
            this.label5 = new Label();
            this.label2 = new Label();
            this.SuspendLayout();
            // 
            // ipAddressBox
            // 
            resources.ApplyResources(this.ipAddressBox, "ipAddressBox");
            this.ipAddressBox.AllowInternalTab = false;
            this.ipAddressBox.AutoHeight = true;
            this.ipAddressBox.BackColor = System.Drawing.SystemColors.Window;
            this.ipAddressBox.BorderStyle = BorderStyle.Fixed3D;
            this.ipAddressBox.Cursor = Cursors.IBeam;
            this.ipAddressBox.FieldCount = 4;
            this.ipAddressBox.Name = "ipAddressBox";
            this.ipAddressBox.ReadOnly = false;
            // 
            // defaultPrinterCheckBox
            // 
            resources.ApplyResources(this.defaultPrinterCheckBox, "defaultPrinterCheckBox");
            this.defaultPrinterCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.defaultPrinterCheckBox.Name = "defaultPrinterCheckBox";
            this.defaultPrinterCheckBox.UseVisualStyleBackColor = false;
            // 
            // printerNameBox
            // 
            resources.ApplyResources(this.printerNameBox, "printerNameBox");
            this.printerNameBox.Name = "printerNameBox";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Name = "label5";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Name = "label2";
            // 
            // SetupEthPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ipAddressBox);
            this.Controls.Add(this.defaultPrinterCheckBox);
            this.Controls.Add(this.printerNameBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label2);
            this.Name = "SetupEthPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
