/*
 * Shows a fixed two-button prompt whose buttons each record a choice in selection and close the
 * form. A caller that waits on the dialog reads selection afterwards to choose between adding a
 * printer and uninstalling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DriverInstallWizard.InstallUI
{
    /// <summary>
    /// Asked when this driver version is already installed: add another printer, or uninstall.
    /// Closing the dialog leaves selection at None.
    /// </summary>
    public class AddPrinter : Form
    {
        public enum ButtonPressed
        {
            None,
            AddPrinter,
            Uninstall
        }

        /// <summary>
        /// Only the two click handlers change this, each just before Close, so its value is final
        /// once the form has closed.
        /// </summary>
        public ButtonPressed selection = ButtonPressed.None;

        private Label promptLabel;
        private Button addPrinterButton;
        private Button uninstallButton;

        public AddPrinter()
        {
            InitializeComponent();
        }

        private void addPrinterButton_Click(object sender, EventArgs e)
        {
            selection = ButtonPressed.AddPrinter;
            Close();
        }

        private void uninstallButton_Click(object sender, EventArgs e)
        {
            selection = ButtonPressed.Uninstall;
            Close();
        }

        private void InitializeComponent()
        {
            this.promptLabel = new Label();
            this.addPrinterButton = new Button();
            this.uninstallButton = new Button();
            this.SuspendLayout();
            // 
            // promptLabel
            // 
            this.promptLabel.Location = new Point(12, 12);
            this.promptLabel.Name = "promptLabel";
            this.promptLabel.Size = new Size(296, 40);
            this.promptLabel.Text = "This driver is already installed. Add another printer, or uninstall the driver?";
            // 
            // addPrinterButton
            // 
            this.addPrinterButton.Location = new Point(52, 62);
            this.addPrinterButton.Name = "addPrinterButton";
            this.addPrinterButton.Size = new Size(100, 23);
            this.addPrinterButton.TabIndex = 0;
            this.addPrinterButton.Text = "Add Printer";
            this.addPrinterButton.Click += new EventHandler(this.addPrinterButton_Click);
            // 
            // uninstallButton
            // 
            this.uninstallButton.Location = new Point(168, 62);
            this.uninstallButton.Name = "uninstallButton";
            this.uninstallButton.Size = new Size(100, 23);
            this.uninstallButton.TabIndex = 1;
            this.uninstallButton.Text = "Uninstall";
            this.uninstallButton.Click += new EventHandler(this.uninstallButton_Click);
            // 
            // AddPrinter
            // 
            this.ClientSize = new Size(320, 100);
            this.Controls.Add(this.promptLabel);
            this.Controls.Add(this.addPrinterButton);
            this.Controls.Add(this.uninstallButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddPrinter";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Installation Wizard";
            this.ResumeLayout(false);
        }
    }
}
