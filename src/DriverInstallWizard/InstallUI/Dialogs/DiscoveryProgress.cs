/*
 * Runs one network scan each time it is shown. OnShown starts a background thread that calls
 * InteropWrapper.Scan with the model and the optional address and MAC, stores the result, and then
 * posts Close back to the UI thread. A caller shows the form modally and reads
 * GetDiscoveredPrinters after it returns; with no control box, the end of the scan is what closes
 * it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DriverInstallWizard.Interop;

namespace DriverInstallWizard.InstallUI.Dialogs
{
    /// <summary>
    /// Scans the network for the model's printers when shown, off the UI thread, and closes itself
    /// when the scan ends. An address or MAC limits the scan to that printer.
    /// </summary>
    public class DiscoveryProgress : Form
    {
        private string _model;
        private string _ip;
        private string _mac;
        private InteropWrapper.DISCOVERY_INFO_LIST[] _discoveredPrinters;
        private Label statusLabel;
        private ProgressBar discoveryBar;

        public DiscoveryProgress(string model)
            : this(model, null, null)
        {
        }

        public DiscoveryProgress(string model, string ip, string mac)
        {
            _model = model;
            _ip = ip;
            _mac = mac;
            InitializeComponent();
        }

        public InteropWrapper.DISCOVERY_INFO_LIST[] GetDiscoveredPrinters()
        {
            // This is null until the scan thread has stored its result.
            return _discoveredPrinters;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Thread scanThread = new Thread(this.Scan);
            scanThread.IsBackground = true;
            scanThread.Start();
        }

        private void Scan()
        {
            _discoveredPrinters = InteropWrapper.Scan(_model, _ip, _mac);
            // Close is posted only after the assignment, so the result is already stored when the
            // form closes.
            this.BeginInvoke((MethodInvoker)Close);
        }

        private void InitializeComponent()
        {
            this.statusLabel = new Label();
            this.discoveryBar = new ProgressBar();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new Point(12, 12);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(296, 20);
            this.statusLabel.Text = "Searching the network for printers...";
            // 
            // discoveryBar
            // 
            this.discoveryBar.Location = new Point(12, 40);
            this.discoveryBar.Name = "discoveryBar";
            this.discoveryBar.Size = new Size(296, 23);
            this.discoveryBar.Style = ProgressBarStyle.Marquee;
            // 
            // DiscoveryProgress
            // 
            this.ClientSize = new Size(320, 80);
            this.ControlBox = false;
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.discoveryBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "DiscoveryProgress";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Printer Discovery";
            this.ResumeLayout(false);
        }
    }
}
