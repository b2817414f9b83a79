/*
 * Configures the base installer for one printer model, choosing the INF and required file list by
 * OS bitness, and installs the matching runtime before the shared install steps. It also defines
 * the wizard's page flow. Adding a new printer starts at the Ethernet/parallel choice, while a
 * general install starts at the welcome page and also offers USB. GetBackground supplies the
 * bitmap for each page type. StoppedSpoolerCopy replaces a file while the print spooler is
 * stopped.
 */
using System;
using DriverInstallWizard.InstallUI;
using DriverInstallWizard.InstallUI.Pages;
using DriverInstallWizard.InstallUI.States;
using Solid.State;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.ServiceProcess;

namespace DriverInstallWizard.Printer._4100Xe
{
    class Installer : Printer.Installer
    {
        /// <summary>
        /// exePath is concatenated directly with file names, so it has to end with a path
        /// separator.
        /// </summary>
        public Installer(string exePath)
        {
            this.exePath = exePath;

            modelName = "RENMEVAN-4100 Xe";
            displayName = "RENMEVAN-4100 Xe";
            portPrefix = "RENMEVAN4100Xe_";

            // The 64-bit and 32-bit branches differ only in the INF, runtime installer and DIFx
            // DLL names. Both lists include VersionInfo.json, which the version properties read.
            if (Utility.Is64BitOS())
            {
                infPath = exePath + "4100Xe-64-bit.inf";
                neededFiles = new string[] {
                    "4100Xe-64-bit.inf",
                    "FlexFieldControlLib.dll",
                    "RENMEVANControls.dll",
                    "vcredist_x64.exe",
                    "DIFxAPI64.dll",
                    "VersionInfo.json"
                };
            }
            else
            {
                infPath = exePath + "4100Xe-32-bit.inf";
                neededFiles = new string[] {
                    "4100Xe-32-bit.inf",
                    "FlexFieldControlLib.dll",
                    "RENMEVANControls.dll",
                    "vcredist_x86.exe",
                    "DIFxAPI32.dll",
                    "VersionInfo.json"

                };
            }
        }

        /// <summary>
        /// Runs the runtime installer that matches the OS bitness with /q before any port, printer
        /// or driver step in Install.
        /// </summary>
        protected override void Preinstall()
        {
            if (Utility.Is64BitOS())
            {
                var vcredist = exePath + "vcredist_x64.exe";
                Utility.RunCommand(vcredist, "/q");
            }
            else
            {
                var vcredist = exePath + "vcredist_x86.exe";
                Utility.RunCommand(vcredist, "/q");
            }
        }

        protected static void StoppedSpoolerCopy(string src, string dest)
        {
            var spooler = new ServiceController();
            spooler.ServiceName = "Spooler";
            spooler.MachineName = SystemInformation.ComputerName;

            // The copy waits until the spooler reports Stopped, then sleeps one more second for
            // the file to be released.
            spooler.Stop();
            spooler.WaitForStatus(ServiceControllerStatus.Stopped);

            // need delay as the spooler does not immediately release the file on stop.
            //
            Thread.Sleep(1000);
            // The finally block restarts the spooler and waits for Running even if the delete or
            // copy throws. The exception still propagates after that.
            try
            {
                Utility.DeleteFile(dest);
                File.Copy(src, dest, true);
            }
            finally
            {
                spooler.Start();
                spooler.WaitForStatus(ServiceControllerStatus.Running);
                spooler.Dispose();
            }
        }

        /// <summary>
        /// Transitions are set up only for the flow that context.AddingNewPrinter selects. Next
        /// from a communication page picks its target by testing context.CommType when the trigger
        /// fires.
        /// </summary>
        public override Solid.State.SolidMachine<WizardTrigger> GetInstallWizardStateMachine(InstallerDataSet context)
        {
            SolidMachine<WizardTrigger> machine = new Solid.State.SolidMachine<WizardTrigger>(context);
            #region New Printer Install
            if (context.AddingNewPrinter)
            {
                // In the new-printer flow only Ethernet and Parallel are offered, so every path
                // reaches InstallingPage through a setup page.
                machine.State<CommEthLptPage>()
                .On(WizardTrigger.Next, () => context.CommType == CommunicationType.Ethernet).GoesTo<SetupEthPage>()
                .On(WizardTrigger.Next, () => context.CommType == CommunicationType.Parallel).GoesTo<SetupLptPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine.State<SetupEthPage>()
                    .On(WizardTrigger.Next).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine.State<SetupLptPage>()
                    .On(WizardTrigger.Next).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine.State<InstallingPage>()
                    .On(WizardTrigger.AutoNext).GoesTo<FinishPage>();
                machine.State<FinishPage>()
                    .On(WizardTrigger.Finish).GoesTo<ShutdownApplicationState>();
            }
            #endregion New Printer Install
            // installing general/default printer...
            else
            {
                machine.State<WelcomePage>()
                    .On(WizardTrigger.Next).GoesTo<CommEthUsbLptPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                // USB needs no port settings, so Next goes directly to InstallingPage.
                machine.State<CommEthUsbLptPage>()
                    .On(WizardTrigger.Next, () => context.CommType == CommunicationType.Ethernet).GoesTo<SetupEthPage>()
                    .On(WizardTrigger.Next, () => context.CommType == CommunicationType.USB).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Next, () => context.CommType == CommunicationType.Parallel).GoesTo<SetupLptPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine.State<SetupEthPage>()
                    .On(WizardTrigger.Next).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine.State<SetupLptPage>()
                    .On(WizardTrigger.Next).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine.State<InstallingPage>()
                    .On(WizardTrigger.AutoNext).GoesTo<FinishPage>();
                machine.State<FinishPage>()
                    .On(WizardTrigger.Finish).GoesTo<ShutdownApplicationState>();
            }

                return machine;
        }

        /// <summary>
        /// CommEthUsbLptPage and CommEthLptPage share the same background. Page types not listed
        /// here return null.
        /// </summary>
        public override System.Drawing.Bitmap GetBackground(Type page)
        {
            if (page == typeof(WelcomePage))
                return Backgrounds.WelcomePage;
            if (page == typeof(CommEthUsbLptPage))
                return Backgrounds.CommPage;
            if (page == typeof(CommEthLptPage))
                return Backgrounds.CommPage;
            else if (page == typeof(SetupEthPage))
                return Backgrounds.EthernetSetup;
            else if (page == typeof(SetupLptPage))
                return Backgrounds.ParallelPage;
            else if (page == typeof(InstallingPage))
                return Backgrounds.InstallingPage;
            else if (page == typeof(FinishPage))
                return Backgrounds.SuccessPage;
            return null;
        }

    }
}
