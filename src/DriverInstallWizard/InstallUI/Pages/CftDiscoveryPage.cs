/*
 * Finds printers on the network and lets the user pick one. A full scan runs once in DoInit and
 * again on Refresh. The find button runs a scan narrowed by an IP or MAC address entered in a
 * dialog. Each scan replaces the shared discovered-printer array and rebuilds the list with one
 * row per element, in array order, so a row index is also an array index. On exit the selected
 * index is stored, and the chosen printer's DHCP flag, address, netmask and gateway are copied
 * into lanParams for later pages to read.
 */
namespace DriverInstallWizard.InstallUI.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using DriverInstallWizard.InstallUI;
    using DriverInstallWizard.InstallUI.Dialogs;
    using DriverInstallWizard.Interop;

    public class CftDiscoveryPage : BasePage
    {
        /// <summary>
        /// Kept from DoInit because the click handlers get no context argument, so the buttons
        /// depend on DoInit having run.
        /// </summary>
        private InstallerDataSet _ids;
        private Button findSpecificPrinterButton;
        private Button refreshButton;
        private ListView printerList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader3;
        private IContainer components;

        public CftDiscoveryPage()
        {
            this.InitializeComponent();
        }

        protected override void DoInit(InstallerDataSet context)
        {
            this._ids = context;

            ScanPrinters();
       }

        protected override void DoEntering(InstallerDataSet context)
        {
        }

        protected override void DoExiting(InstallerDataSet context)
        {
            // With no row selected, the index is -1, which the installers' Next guard refuses, so
            // the page stays.
            if (printerList.SelectedItems.Count == 0)
            {
                context.CftNetworkDiscovery.iDiscoveryListSelectedIndex = -1;
                return;
            }

            // Row index equals array index only because FillPrinterList adds rows in array order
            // into a list that was cleared first.
            context.CftNetworkDiscovery.iDiscoveryListSelectedIndex = printerList.SelectedItems[0].Index;

            InteropWrapper.DISCOVERY_INFO di = context.CftNetworkDiscovery.arrDiscoveredKiaroPrinters[context.CftNetworkDiscovery.iDiscoveryListSelectedIndex].di;

            // A fresh struct drops any values a later page wrote on an earlier pass; only the four
            // fields below are filled.
            context.CftNetworkDiscovery.lanParams = new InteropWrapper.LANPARAM();
            // Normalises the flag: 1 stays 1, and every other value becomes 0.
            if (di.dwDHCP == 1)
            {
                context.CftNetworkDiscovery.lanParams.dwDHCP = 1;
            }
            else
            {
                context.CftNetworkDiscovery.lanParams.dwDHCP = 0;
            }
            context.CftNetworkDiscovery.lanParams.dwIPAddress = di.dwIPAddress;
            context.CftNetworkDiscovery.lanParams.dwNetmask = di.dwNetmask;
            context.CftNetworkDiscovery.lanParams.dwDefaultGW = di.dwDefaultGW;
        }

      

        protected void ScanPrinters()
        {
            // Clearing before the scan keeps old rows from pointing into the replaced array, and
            // Refresh repaints the empty list before the modal dialog blocks.
            this.printerList.Items.Clear();
            this.printerList.Refresh();

            DiscoveryProgress progressDialog = new DiscoveryProgress(this._ids.Installer.ModelName);
            progressDialog.ShowDialog();
            // The result may be null or empty; NoPrinters covers both cases.
            this._ids.CftNetworkDiscovery.arrDiscoveredKiaroPrinters = progressDialog.GetDiscoveredPrinters();
            progressDialog.Close();
            progressDialog.Dispose();

            // N.B. We should check first if we have any printers:

            if (NoPrinters())
            {
                MessageBox.Show(Messages.NoPrinters);
            }
            else
            {
                FillPrinterList();
            }
        }

        /// <summary>
        /// Adds one row per printer with the IP address, serial and MAC columns. It needs at least
        /// one element because it selects Items[0], so callers check NoPrinters first.
        /// </summary>
        private void FillPrinterList()
        {
            foreach (InteropWrapper.DISCOVERY_INFO_LIST di in this._ids.CftNetworkDiscovery.arrDiscoveredKiaroPrinters)
            {
                this.printerList.Items.Add(InteropWrapper.GetIPAddressFromDiscoveryInfo(di.di));
                this.printerList.Items[this.printerList.Items.Count - 1].SubItems.Add(di.sSerial);
                this.printerList.Items[this.printerList.Items.Count - 1].SubItems.Add(InteropWrapper.GetMACAddressFromDiscoveryInfo(di.di));
            }

            // Select first item:
            this.printerList.Items[0].Selected = true;
            printerList.Select();
            // Keeps the highlight visible after focus leaves the list, for example when the user
            // clicks Next.
            printerList.HideSelection = false;
        }

        protected bool NoPrinters()
        {
            return (this._ids.CftNetworkDiscovery.arrDiscoveredKiaroPrinters == null || this._ids.CftNetworkDiscovery.arrDiscoveredKiaroPrinters.Length == 0);
        }


        private void refreshButton_Click(object sender, EventArgs e)
        {
            ScanPrinters();
        }

        private void findSpecificPrinterButton_Click(object sender, EventArgs e)
        {
			FindKiaroPrinter fp = new FindKiaroPrinter();

            // A rescan happens only on OK; Cancel leaves the current list and array untouched.
            if (fp.ShowDialog() == DialogResult.OK)
            {
                this.printerList.Items.Clear();
                this.printerList.Refresh();

                DiscoveryProgress progressDialog = new DiscoveryProgress(this._ids.Installer.ModelName, fp.sIPAddress, fp.sMACAddress);
                progressDialog.ShowDialog();
                this._ids.CftNetworkDiscovery.arrDiscoveredKiaroPrinters = progressDialog.GetDiscoveredPrinters();

                // N.B. We should check first if we have any printers:
                if (NoPrinters())
                {
                    MessageBox.Show(Messages.NoPrinters);
                }
                else
                {
                    FillPrinterList();
                }

                // True whenever the dialog returned an IP address, whether or not a printer was
                // found; a later Refresh does not reset it.
                this._ids.UseIpCom = (fp.sIPAddress != null);
                progressDialog.Close();
                progressDialog.Dispose();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CftDiscoveryPage));
            this.findSpecificPrinterButton = new Button();
            this.refreshButton = new Button();
            this.printerList = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.SuspendLayout();
            resources.ApplyResources(this.findSpecificPrinterButton, "findSpecificPrinterButton");
            this.findSpecificPrinterButton.Name = "findSpecificPrinterButton";
            this.findSpecificPrinterButton.UseVisualStyleBackColor = true;
            this.findSpecificPrinterButton.Click += new EventHandler(this.findSpecificPrinterButton_Click);
            resources.ApplyResources(this.refreshButton, "refreshButton");
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new EventHandler(this.refreshButton_Click);
            resources.ApplyResources(this.printerList, "printerList");
            this.printerList.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader4, this.columnHeader3 });
            this.printerList.FullRowSelect = true;
            this.printerList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.printerList.MultiSelect = false;
            this.printerList.Name = "printerList";
            this.printerList.UseCompatibleStateImageBehavior = false;
            this.printerList.View = View.Details;
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.findSpecificPrinterButton);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.printerList);
            this.Name = "CftDiscoveryPage";
            this.ResumeLayout(false);
        }
    }
}
