/*
 * Collects an optional IP address and MAC. OK, clicked or pressed with Enter, copies each box's
 * text into the public fields, giving null for a blank box, and the button's DialogResult then
 * closes the form. Cancel never sets the fields, so on a fresh form they stay null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DriverInstallWizard.InstallUI.Dialogs
{
    /// <summary>
    /// Asks for the address and/or MAC of one printer to look for. A box left blank gives null.
    /// </summary>
    public class FindKiaroPrinter : Form
    {
        public string sIPAddress;
        public string sMACAddress;

        private Label label1;
        private Label label2;
        private FlexFieldControls.IPAddressControl ipAddressBox;
        private FlexFieldControls.MACAddressControl macAddressBox;
        private Button okButton;
        private Button cancelButton;

        public FindKiaroPrinter()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            sIPAddress = EnteredText(ipAddressBox.Text, '.');
            sMACAddress = EnteredText(macAddressBox.Text, ':');
        }

        /// <summary>
        /// The boxes always hold their separators, so only digits count as an entry.
        /// </summary>
        private static string EnteredText(string text, char separator)
        {
            // For example, "..." strips to "" and gives null, while "10.0.." is returned whole,
            // separators included.
            return text.Replace(separator.ToString(), "").Trim().Length == 0 ? null : text;
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.ipAddressBox = new FlexFieldControls.IPAddressControl();
            this.macAddressBox = new FlexFieldControls.MACAddressControl();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new Size(100, 20);
            this.label1.Text = "IP Address:";
            // 
            // ipAddressBox
            // 
            this.ipAddressBox.Location = new Point(120, 12);
            this.ipAddressBox.Name = "ipAddressBox";
            this.ipAddressBox.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Location = new Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Size = new Size(100, 20);
            this.label2.Text = "MAC Address:";
            // 
            // macAddressBox
            // 
            this.macAddressBox.Location = new Point(120, 42);
            this.macAddressBox.Name = "macAddressBox";
            this.macAddressBox.TabIndex = 1;
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(152, 80);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(233, 80);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = Messages.Cancel;
            // 
            // FindKiaroPrinter
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(320, 115);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ipAddressBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.macAddressBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindKiaroPrinter";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Find Printer";
            this.ResumeLayout(false);
        }
    }
}
