/*
 * Hosts the install wizard. The constructor fills an InstallerDataSet and asks the installer for
 * its state machine, and every transition puts the new state's page into pagePanel and sets the
 * buttons to match. Next, Cancel and Finish only fire triggers, and the machine decides where they
 * lead. InstallingPage runs the installer's Install on a background thread; success fires
 * AutoNext, and failure shows the error and closes the window.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Solid.State;
using DriverInstallWizard.InstallUI.Pages;

namespace DriverInstallWizard.InstallUI
{
    /// <summary>
    /// The wizard window. The constructor builds the data set and the state machine but shows
    /// nothing; the machine starts when the window is shown, and each page entered is shown with
    /// the model's background behind it.
    /// </summary>
    public class MainForm : Form
    {
        private Printer.Installer _installer;
        /// <summary>
        /// This is shared context: the same object goes to the state machine, whose guards read
        /// CommType, and to Install.
        /// </summary>
        private InstallerDataSet _ids;
        private Panel pagePanel;
        private Button nextButton;
        private Button cancelButton;

        public MainForm(Printer.Installer installer, bool addingNewPrinter)
        {
            InitializeComponent();
            this.Text = installer.DisplayName;

            _installer = installer;
            _ids = new InstallerDataSet();
            _ids.Installer = installer;
            _ids.AddingNewPrinter = addingNewPrinter;
            _ids.CommType = installer.DefaultCommunication;
            _ids.StateMachine = installer.GetInstallWizardStateMachine(_ids);
            // The handler is attached here, before OnShown calls Start, so transitions raised from
            // the start already reach it.
            _ids.StateMachine.Transitioned += new EventHandler<TransitionedEventArgs>(this.StateMachine_Transitioned);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _ids.StateMachine.Start();
        }

        private void StateMachine_Transitioned(object sender, TransitionedEventArgs e)
        {
            // ShutdownApplicationState is no page; entering it has already ended the program.
            BasePage page = _ids.StateMachine.CurrentState as BasePage;
            if (page == null)
                return;

            page.BackgroundImage = _installer.GetBackground(e.TargetState);
            page.BackgroundImageLayout = ImageLayout.Stretch;
            page.Dock = DockStyle.Fill;
            // Clear only detaches the previous page; it is not disposed here.
            pagePanel.Controls.Clear();
            pagePanel.Controls.Add(page);

            nextButton.Text = (page is FinishPage) ? Messages.Finish : "Next >";
            // Both buttons stay disabled while installing, so no user trigger can fire while the
            // worker runs. Cancel is also off on the finish page.
            nextButton.Enabled = !(page is InstallingPage);
            cancelButton.Enabled = !(page is InstallingPage) && !(page is FinishPage);

            if (page is InstallingPage)
            {
                Thread installThread = new Thread(this.Install);
                installThread.IsBackground = true;
                installThread.Start();
            }
        }

        /// <summary>
        /// Runs off the UI thread; the outcome goes back to it.
        /// </summary>
        private void Install()
        {
            try
            {
                _installer.Install(_ids);
            }
            catch (Exception ex)
            {
                // MessageBox and Close must run on the UI thread. Closing here ends the wizard
                // without reaching the finish page.
                this.BeginInvoke((MethodInvoker)delegate
                {
                    MessageBox.Show(ex.Message, "Installation Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                });
                return;
            }
            // This is also marshalled to the UI thread, since the transition swaps controls on the
            // form.
            this.BeginInvoke((MethodInvoker)delegate { _ids.StateMachine.Trigger(WizardTrigger.AutoNext); });
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            if (_ids.StateMachine.CurrentState is FinishPage)
                _ids.StateMachine.Trigger(WizardTrigger.Finish);
            else
                _ids.StateMachine.Trigger(WizardTrigger.Next);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            _ids.StateMachine.Trigger(WizardTrigger.Cancel);
        }

        private void InitializeComponent()
        {
            this.pagePanel = new Panel();
            this.nextButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // pagePanel
            // 
            this.pagePanel.Location = new Point(0, 0);
            this.pagePanel.Name = "pagePanel";
            this.pagePanel.Size = new Size(500, 300);
            // 
            // nextButton
            // 
            this.nextButton.Location = new Point(332, 310);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new Size(75, 23);
            this.nextButton.TabIndex = 0;
            this.nextButton.Click += new EventHandler(this.nextButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(413, 310);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = Messages.Cancel;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // MainForm
            // 
            this.ClientSize = new Size(500, 345);
            this.Controls.Add(this.pagePanel);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
