/*
 * Starts a printer driver installation wizard: it shows a busy dialog on a worker thread, works
 * out which printer model the bundled INF files belong to, and builds that model's installer and
 * info objects. It then stops if the print spooler is not running or required files are missing.
 * When a driver is already fully or partly present it asks the user what to do, and finally runs
 * the main form, an uninstall dialog, or nothing. Each window or message box shown in
 * LaunchInstaller is preceded by a CancelAsync call, which is what hides the busy dialog.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using Solid.State;
using DriverInstallWizard.InstallUI;
using DriverInstallWizard.Printer;
using System.IO;
using System.ServiceProcess;
using DriverInstallWizard.Printer._4100Xe;
using System.ComponentModel;

namespace DriverInstallWizard
{
    static class Program
    {
        /// <summary>
        /// Detected printer model; None means no recognised INF file was found beside the
        /// executable or in its parent folder.
        /// </summary>
        private enum PrinterType
        {
            QL111,
            Kiaro50,
            Kiaro200,
            Kiaro,
            VivoTouch,
            _4100Xe,
            _8100Xe,
            None
        }

        /// <summary>
        /// Form used for installing, assigned by LaunchInstaller; its boolean argument is true when
        /// the info object reports a full install and false when nothing is installed. It is never
        /// assigned on the partial-install path, which only leads to uninstalling or exiting.
        /// </summary>
        public static MainForm MainForm;
        

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Any exception escaping the install flow, including a TimeoutException from the
            // spooler wait, lands here and is shown with its type, message and stack trace instead
            // of ending the process unhandled.
            try
            {
                LaunchInstaller();
            }
            catch (Exception ex)
            {
                string message = Messages.WizardProblem + "\n\n";
                message += ex.GetType() + "\n";
                message += ex.Message + "\n";
                message += ex.StackTrace;

                MessageBox.Show(message, "Installation Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void LaunchInstaller()
        {
            // The worker only hosts the busy dialog. WorkerSupportsCancellation must be true, or
            // the later CancelAsync calls throw, and those calls are the only thing that ends
            // bw_DisplayForm's loop.
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(bw_DisplayForm);
            bw.RunWorkerAsync();

            string rootPath;
            Printer.Installer installer;
            Printer.Info printerInfo;

            // Executable folder with a trailing backslash, so file names can be appended directly;
            // an executable at C:\Setup\Wizard.exe gives C:\Setup\.
            rootPath = Path.GetDirectoryName(Application.ExecutablePath) + @"\";

            PrinterType t = GetPrinterType(rootPath);

            // Each model pairs an Installer, used below for the missing-file and version checks
            // and handed to the main form, with an Info object that inspects what is already
            // installed and is passed to the uninstall dialog.
            switch (t)
            {
                case PrinterType.QL111:
                    installer = new Printer.QL111.Installer(rootPath);
                    printerInfo = new Printer.QL111.Info();
                    break;

                case PrinterType.Kiaro50:
                    installer = new Printer.Kiaro50.Installer(rootPath);
                    printerInfo = new Printer.Kiaro50.Info();
                    break;

                case PrinterType.Kiaro200:
                    installer = new Printer.Kiaro200.Installer(rootPath);
                    printerInfo = new Printer.Kiaro200.Info();
                    break;

                case PrinterType.Kiaro:
                    installer = new Printer.Kiaro.Installer(rootPath);
                    printerInfo = new Printer.Kiaro.Info();
                    break;

                case PrinterType.VivoTouch:
                    installer = new Printer.VivoTouch.Installer(rootPath);
                    printerInfo = new Printer.VivoTouch.Info();
                    break;

                case PrinterType._4100Xe:
                    installer = new Printer._4100Xe.Installer(rootPath);
                    printerInfo = new Printer._4100Xe.Info();
                    break;

                case PrinterType._8100Xe:
                    installer = new Printer._8100Xe.Installer(rootPath);
                    printerInfo = new Printer._8100Xe.Info();
                    break;

                // No known INF was found.
                default:
                    bw.CancelAsync();
                    MessageBox.Show("No INF file", "Installation Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
            }
            

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // At most one of these flags is set by the decisions below, and together they pick the
            // final step: uninstall runs the uninstall dialog, continuee runs the main form,
            // selection exits with no form, and none set (nothing installed) also runs the main
            // form.
            bool uninstall = false;
            bool continuee = false;
            bool selection = false;

           // The wizard goes no further unless IsSpoolerRunning reports the Spooler service as
           // running, which may mean waiting up to 30 seconds for it to start.
           if (!IsSpoolerRunning())
            {
                bw.CancelAsync();
                MessageBox.Show(Messages.NoSpooler, "Installation Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
           
            List<string> missingFiles = installer.GetMissingFiles();
            if (missingFiles.Count > 0)
            {
                // The heading is followed by a blank line and then one name per line; two missing
                // files A and B give heading, blank line, A, B.
                string missing = Messages.CouldNotFindFiles + "\n";
                foreach (string s in missingFiles)
                {
                    missing += "\n" + s;
                }
                bw.CancelAsync();
                MessageBox.Show(missing, Messages.MissingFiles, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

             // Three cases follow. With a full existing install, a matching version offers add or
             // uninstall and a different version offers only uninstall. A partial or legacy
             // install offers uninstall and lists the components found. Nothing installed goes
             // straight to the main form.
             if (printerInfo.IsFullInstall())
            {
            	MainForm = new MainForm(installer, true);
                if (installer.IsInstalledDriverThisVersion())
                {
                    MainForm = new MainForm(installer, true);
                    bw.CancelAsync();
                    AddPrinter ap = new AddPrinter();
                    ap.ShowDialog();
                    // Any result other than the add-printer or uninstall button sets selection,
                    // which exits without running a form.
                    if (ap.selection == AddPrinter.ButtonPressed.AddPrinter)
                    {
                        continuee = true;
                    }
                    else if (ap.selection == AddPrinter.ButtonPressed.Uninstall)
                    {
                        uninstall = true;
                    }
                    else
                    {
                        selection = true;
                    }
                    
                }
                else
                {
                    bw.CancelAsync();
                    // With a different driver version installed, uninstalling first is the only
                    // way forward offered; answering No exits the wizard.
                    DialogResult result = MessageBox.Show(Messages.DifferentVersion, Messages.DriverUninstall, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        uninstall = true;
                    }
                    else
                    {

                        selection = true;
                    }
                }

            }
            else if (printerInfo.IsPartialInstall() || printerInfo.AreLegacyComponentsInstalled())
            {
                // Built the same way as the missing-files message: heading, blank line, then one
                // installed component name per line.
                string partial = Messages.PartialInstall + "\n";

                foreach (string s in printerInfo.InstalledComponentNames())
                {
                    partial += "\n" + s;
                }
                bw.CancelAsync();
                DialogResult result = MessageBox.Show(partial, Messages.DriverUninstall, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    uninstall = true;
                }
                else
                {
                    selection = true;
                }

            }
            else
            {
                MainForm = new MainForm(installer, false);
            }

            // The uninstall path returns after reporting its outcome, so the main form is never
            // run in the same session, even after a successful uninstall.
            if (uninstall)
            {

                UninstallDialog ud = new UninstallDialog(printerInfo);
                Application.Run(ud);
                if (ud.success)
                {
                    bw.CancelAsync();
                    MessageBox.Show(Messages.SuccessfulUninstall, Messages.DriverUninstall, MessageBoxButtons.OK, MessageBoxIcon.None);
                }
                else
                {
                    bw.CancelAsync();
                    MessageBox.Show(Messages.UnsuccessfulUninstall, Messages.DriverUninstall, MessageBoxButtons.OK, MessageBoxIcon.None);
                }
                return;
            }
            else if (continuee)
            {
               
                bw.CancelAsync();
                // Application.Run blocks on this form's message loop until it closes, after which
                // LaunchInstaller returns and the program ends.
                Application.Run(MainForm);
            }
            else if (selection)
            {
                return;
            }
            else
            {
                bw.CancelAsync();
                Application.Run(MainForm);
            }
            
        }

        /// <summary>
        /// Checks the Spooler service on the local computer. Running returns true. Start-pending
        /// and continue-pending wait up to 30 seconds for Running and then recheck. Paused,
        /// stopped, their pending states and any other status return false. If the wait runs out,
        /// WaitForStatus throws a TimeoutException instead of returning, and that exception reaches
        /// Main's handler.
        /// </summary>
        private static bool IsSpoolerRunning()
        {
            TimeSpan timeout = new TimeSpan(0, 0, 30);
            ServiceController controller = new ServiceController();
            controller.ServiceName = "Spooler";
            controller.MachineName = SystemInformation.ComputerName;

            switch (controller.Status)
            {
                case ServiceControllerStatus.ContinuePending:
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    return controller.Status == ServiceControllerStatus.Running;
                
                case ServiceControllerStatus.Paused:
                    return false;
                
                case ServiceControllerStatus.PausePending:
                    return false;
                
                case ServiceControllerStatus.Running:
                    return true;
                
                case ServiceControllerStatus.StartPending:
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    return controller.Status == ServiceControllerStatus.Running;
                
                case ServiceControllerStatus.Stopped:
                    return false;
                
                case ServiceControllerStatus.StopPending:
                    return false;
                
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the first model whose INF file exists, testing in a fixed order, so when files
        /// for several models are present the earlier check wins. Two models look for their INF one
        /// folder above the executable's folder. The others accept either a 32-bit or a 64-bit INF
        /// in the folder itself, so a model is still detected when only its 64-bit file is present.
        /// </summary>
        private static PrinterType GetPrinterType(string path)
        {
            if (File.Exists(path + @"..\QuickLabel-QL-111.inf"))
            {
                return PrinterType.QL111;
            }
            else if (File.Exists(path + @"Kiaro50-32-bit.inf") ||
                File.Exists(path + @"Kiaro50-64-bit.inf"))
            {
                return PrinterType.Kiaro50;
            }
            else if (File.Exists(path + @"Kiaro200-32-bit.inf") ||
                File.Exists(path + @"Kiaro200-64-bit.inf"))
            {
                return PrinterType.Kiaro200;
            }
            else if (File.Exists(path + @"..\QuickLabel-Kiaro.inf"))
            {
                return PrinterType.Kiaro;
            }
            else if (File.Exists(path + @"VivoTouch-32-bit.inf") ||
                File.Exists(path + @"VivoTouch-64-bit.inf"))
            {
                return PrinterType.VivoTouch;
            }
            else if (File.Exists(path + @"4100Xe-32-bit.inf") ||
                File.Exists(path + @"4100Xe-64-bit.inf"))
            {
                return PrinterType._4100Xe;
            }
            else if (File.Exists(path + @"8100Xe-32-bit.inf") ||
                File.Exists(path + @"8100Xe-64-bit.inf"))
            {
                return PrinterType._8100Xe;
            }

            return PrinterType.None;
        }
        /// <summary>
        /// Runs on the worker thread: it shows a busy dialog and keeps pumping its messages with
        /// DoEvents in a tight loop until LaunchInstaller calls CancelAsync, then hides the dialog.
        /// </summary>
        static void bw_DisplayForm(object sender, DoWorkEventArgs e)
        {
            // Mono's text drawing is not safe on two threads at once, and the main thread builds
            // its own windows while this one runs, so under Mono no busy dialog is shown.
            if (Type.GetType("Mono.Runtime") != null)
                return;
            BackgroundWorker worker = sender as BackgroundWorker;
            BusyDialog bd = new BusyDialog();
            bd.Show();
            while (!worker.CancellationPending)
             {
                 Application.DoEvents();
             }
            bd.Hide();
}
    }
}
