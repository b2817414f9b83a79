/*
 * Lets the user pick a parallel port for a printer. DoInit fills portList from
 * InteropWrapper.GetLptPorts, keeping only each port's name string; DoEntering loads the friendly
 * name and default flag from the InstallerDataSet, and DoExiting stores them back along with the
 * selected port name. The list holds plain strings, so DoExiting can read the selection directly
 * as the port name.
 */
using System;
using System.Windows.Forms;
using DriverInstallWizard.Interop;

namespace DriverInstallWizard.InstallUI.Pages
{
    public class SetupLptPage : BasePage
    {
        private System.ComponentModel.IContainer components;
        private CheckBox defaultPrinterCheckBox;
        private TextBox printerNameBox;
        private Label label5;
        private ListBox portList;

        public SetupLptPage()
        {
            InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
            // The list shows each port by its pPortName, and the first port, if any, starts out
            // selected.
            foreach (InteropWrapper.PORT_INFO_2 portInfo in InteropWrapper.GetLptPorts())
            {
                portList.Items.Add(portInfo.pPortName);
            }
            // SetSelected(0, true) throws ArgumentOutOfRangeException on an empty list, so the
            // count check guards it; with no ports SelectedItem stays null.
            if (portList.Items.Count > 0)
                portList.SetSelected(0, true);
        }

        protected override void DoEntering(InstallerDataSet context)
        {
            // Read from the context each time the page is entered, so the values DoExiting last
            // stored reappear here.
            printerNameBox.Text = context.PrinterFriendlyName;
            defaultPrinterCheckBox.Checked = context.SetAsDefault;
        }

        protected override void DoExiting(InstallerDataSet context)
        {
            // The stored port name is the text of the selected item, which is the pPortName added
            // in DoInit, or empty with no port, for which no printer can be created.
            context.LptPortName = Convert.ToString(portList.SelectedItem);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupLptPage));
            this.defaultPrinterCheckBox = new CheckBox();
            this.printerNameBox = new TextBox();
            this.label5 = new Label();
            this.portList = new ListBox();
            this.SuspendLayout();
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
            // portList
            // 
            resources.ApplyResources(this.portList, "portList");
            this.portList.FormattingEnabled = true;
            this.portList.Name = "portList";
            // 
            // SetupLptPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.portList);
            this.Controls.Add(this.defaultPrinterCheckBox);
            this.Controls.Add(this.printerNameBox);
            this.Controls.Add(this.label5);
            this.Name = "SetupLptPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
