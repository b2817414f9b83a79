/*
 * Prepares and runs the Kiaro 200 driver install. The constructor picks the INF and the
 * required-file list for the OS bitness. The wizard state machine picks the pages, and
 * GetBackground supplies a bitmap for each page. Install runs the prerequisites, optionally
 * creates a network port and printer, installs the Plug and Play driver, records its INF location
 * and version, and finally runs the utilities and media setup. AddingNewPrinter skips the
 * prerequisite and post-install steps and shortens the wizard to the network pages;
 * CreateEthernetPort adds port and printer creation.
 */
using System;
using System.Drawing;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using DriverInstallWizard.Interop;
using DriverInstallWizard.InstallUI;
using DriverInstallWizard.InstallUI.Pages;
using DriverInstallWizard.InstallUI.States;
using Solid.State;

namespace DriverInstallWizard.Printer.Kiaro200
{
    class Installer : DriverInstallWizard.Printer.Installer
    {
        /// <summary>
        /// Shell folder identifier for the 32-bit system directory, which on 64-bit Windows is the
        /// WOW64 folder; PostInstall copies the 32-bit DLL there.
        /// </summary>
        private const int CSIDL_SYSTEMX86 = 0x0029;

        public Installer(String exePath) : base()
        {
            // exePath is used as a prefix that file names are appended to directly, so it must end
            // in a directory separator or every derived path, infPath included, fuses folder and
            // file name.
            this.exePath = exePath;

            modelName = "FenmeNo Kiaro 200";
            displayName = "FenmeNo Kiaro! 200";

            // The INF, the redistributable and the DIFx library follow the OS bitness, and the
            // 64-bit list also carries two DLLs from the sibling 32-bit folder, so
            // VersionInfo.json sits at position 11 there but 9 in the 32-bit list.
            if (Utility.Is64BitOS())
            {
                infPath = exePath + "Kiaro200-64-bit.inf";
                neededFiles = new String[] {
                    "Kiaro200-64-bit.inf",                      // 0
                    "cftnwif_ql.dll",                           // 1
                    @"..\shared\FenmeNo Kiaro! 200 Utilities.exe",   // 2
                    @"..\shared\FenmeNoMedia.exe",                   // 3
                    "DriverInstallWizard.ini",                  // 4
                    "FlexFieldControlLib.dll",                  // 5
                    "RENMEVANControls.dll",                          // 6
                    "vcredist_x64.exe",                           // 7
                    "DIFxAPI64.dll",                              // 8
                    @"..\32-bit\cftnwif_ql.dll",                 // 9
                    @"..\32-bit\CFSCC2_k200_ql.dll",             // 10
                    "VersionInfo.json",                         // 11

                };
            }
            else
            {
                infPath = exePath + "Kiaro200-32-bit.inf";
                neededFiles = new String[] {
                    "Kiaro200-32-bit.inf",                      // 0
                    "cftnwif_ql.dll",                           // 1
                    @"..\shared\FenmeNo Kiaro! 200 Utilities.exe",   // 2
                    @"..\shared\FenmeNoMedia.exe",                   // 3
                    "DriverInstallWizard.ini",                  // 4
                    "FlexFieldControlLib.dll",                  // 5
                    "RENMEVANControls.dll",                          // 6
                    "vcredist_x86.exe",                           // 7
                    "DIFxAPI32.dll",                              // 8
                    "VersionInfo.json",                         // 9
                };
            }
        }

        public override Boolean MakeVersionsVisible
        {
            get { return true; }
        }

        public override CommunicationType DefaultCommunication
        {
            get { return CommunicationType.USB; }
        }

        public override Boolean UseCftNetworkDiscovery()
        {
            return true;
        }

        /// <summary>
        /// Each step depends on the ones before it: a false result from CreatePrinter,
        /// InstallPlugNPlay or RecordInfLocation throws, so later steps such as PostInstall do not
        /// run; RecordDriverVersion's result is not checked.
        /// </summary>
        public override void Install(InstallerDataSet ids)
        {
            if (!ids.AddingNewPrinter)
            {
                // Install components for driver, but only if not just adding
                // another printer.
                Preinstall();
            }

            if (ids.CreateEthernetPort)
            {
                Components.PortMonitor portMonitor = new Components.PortMonitor();
                portMonitor.Install();
                ids.CftNetworkDiscovery.AdjustEthernetSettings(ids.UseIpCom);
                // The port is named with the "Kiaro200_" prefix and kept in portName; the printer
                // is created with the friendly name and the model name that discovery reports.
                portName = ids.CftNetworkDiscovery.CreateEthernetPortKiaro("Kiaro200_");
                if (!CreatePrinter(ids.PrinterFriendlyName, ids.CftNetworkDiscovery.GetModelName()))
                    throw new Exception(Messages.PrinterCreateError);
            }
            
            // The default is set only when a friendly name was supplied; without
            // CreateEthernetPort no printer is created in this method, so the name must refer to
            // one made elsewhere.
            if (ids.SetAsDefault && ids.PrinterFriendlyName != null)
                InteropWrapper.SetDefaultPrinter(ids.PrinterFriendlyName);

            if (!InstallPlugNPlay())
                throw new Exception(Messages.DriverInstallError);

            if (!RecordInfLocation())
                throw new Exception(Messages.DriverInstallError);
            RecordDriverVersion();

            if (!ids.AddingNewPrinter)
            {
                // Don't install these components unless we want a full install
                PostInstall();
            }
        }

        /// <summary>
        /// Runs the Visual C++ redistributable for the OS bitness with the quiet switch; the result
        /// of RunCommand is ignored, so Install continues either way.
        /// </summary>
        protected override void Preinstall()
        {
            if (Utility.Is64BitOS())
            {
                String vcRedist = exePath + "vcredist_x64.exe";
                Utility.RunCommand(vcRedist, "/q");
            }
            else
            {
                String vcRedist = exePath + "vcredist_x86.exe";
                Utility.RunCommand(vcRedist, "/q");
            }
        }

        protected override void PostInstall()
        {
            // Install Utilities
            String util = exePath + @"..\shared\FenmeNo Kiaro! 200 Utilities.exe";
            // Both installers come from the shared folder beside the executable folder, and only
            // the utilities run with +silent; their results are ignored.
            Utility.RunCommand(util, "+driver +silent");

            // Install Media
            String media = exePath + @"..\shared\FenmeNoMedia.exe";
            Utility.RunCommand(media, "+driver");

            // Fix registry so user is not warned about no roll media profiles
            RegistryKey regKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\FenmeNo Systems\\" + modelName);
            regKey.SetValue("MediaProfiles", "1");
            regKey.Close();

            // Only 64-bit systems get this copy, taken from the sibling 32-bit folder; the 32-bit
            // file list has no such DLL.
            if (Utility.Is64BitOS())
            {
                StringBuilder path = new StringBuilder(255);
                InteropWrapper.SHGetSpecialFolderPath(IntPtr.Zero, path, CSIDL_SYSTEMX86, 0);
                String dllSrc = exePath + @"..\32-bit\CFSCC2_k200_ql.dll";
                // Concatenating the StringBuilder uses its current text, so path holds the folder
                // filled in by SHGetSpecialFolderPath and the DLL name is appended after a
                // backslash.
                String dllDst = path + @"\CFSCC2_k200_ql.dll";
                Utility.CopyFile(dllSrc, dllDst);
            }
        }

        /// <summary>
        /// Stops the spooler so the destination file is not held open, waits an extra second after
        /// the stopped state, then replaces the file and restarts it, even when the copy throws.
        /// </summary>
        protected static void StoppedSpoolerCopy(String src, String dest)
        {
            ServiceController sc = new ServiceController();
            sc.ServiceName = "Spooler";
            // Setting MachineName to this computer's name targets the local Spooler service.
            sc.MachineName = SystemInformation.ComputerName;
            sc.Stop();
            // WaitForStatus has no timeout here, so the call blocks until the service reports
            // Stopped.
            sc.WaitForStatus(ServiceControllerStatus.Stopped);
            Thread.Sleep(1000);
            try
            {
                Utility.DeleteFile(dest);
                File.Copy(src, dest, true);
            }
            finally
            {
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running);
                sc.Dispose();
            }
        }

        /// <summary>
        /// Builds one of two page graphs over the install data. Adding a printer runs only
        /// discovery, setup, confirm, installing and finish; a full install places the welcome and
        /// communication pages in front. Cancel on any input page leads to
        /// ShutdownApplicationState, InstallingPage advances only on AutoNext, and FinishPage exits
        /// on Finish.
        /// </summary>
        public override Solid.State.SolidMachine<WizardTrigger> GetInstallWizardStateMachine(InstallerDataSet context)
        {
            if (context.AddingNewPrinter)
            {
                SolidMachine<WizardTrigger> machine = new SolidMachine<WizardTrigger>(context);

                // Next leaves discovery only when iDiscoveryListSelectedIndex is 0 or more; at -1
                // the guard fails and no transition applies.
                machine
                    .State<CftDiscoveryPage>()
                    .On(WizardTrigger.Next, () => context.CftNetworkDiscovery.iDiscoveryListSelectedIndex >= 0).GoesTo<CftSetupPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine
                    .State<CftSetupPage>()
                    .On(WizardTrigger.Next).GoesTo<CftConfirmPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine
                    .State<CftConfirmPage>()
                    .On(WizardTrigger.Next).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine
                    .State<InstallingPage>()
                    .On(WizardTrigger.AutoNext).GoesTo<FinishPage>();

                machine
                    .State<FinishPage>()
                    .On(WizardTrigger.Finish).GoesTo<ShutdownApplicationState>();

                return machine;
            }
            else
            {
                SolidMachine<WizardTrigger> machine = new SolidMachine<WizardTrigger>(context);

                machine
                    .State<WelcomePage>()
                    .On(WizardTrigger.Next).GoesTo<CommEthUsbPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                // CommType picks the branch: Ethernet goes to discovery and USB goes straight to
                // InstallingPage. A CommType that is neither has no Next transition from this
                // page.
                machine
                    .State<CommEthUsbPage>()
                    .On(WizardTrigger.Next, () => context.CommType == CommunicationType.Ethernet).GoesTo<CftDiscoveryPage>()
                    .On(WizardTrigger.Next, () => context.CommType == CommunicationType.USB).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine
                    .State<CftDiscoveryPage>()
                    .On(WizardTrigger.Next, () => context.CftNetworkDiscovery.iDiscoveryListSelectedIndex >= 0).GoesTo<CftSetupPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine
                    .State<CftSetupPage>()
                    .On(WizardTrigger.Next).GoesTo<CftConfirmPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine
                    .State<CftConfirmPage>()
                    .On(WizardTrigger.Next).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();

                machine
                    .State<InstallingPage>()
                    .On(WizardTrigger.AutoNext).GoesTo<FinishPage>();

                machine
                    .State<FinishPage>()
                    .On(WizardTrigger.Finish).GoesTo<ShutdownApplicationState>();

                return machine;
            }
        }

        /// <summary>
        /// Matches by exact type equality, so a subclass of one of these pages gets no background.
        /// </summary>
        public override Bitmap GetBackground(Type page)
        {
            if (page == typeof(WelcomePage))
                return Printer.Kiaro200.Backgrounds.WelcomePage;
            if (page == typeof(CommEthUsbPage))
                return Printer.Kiaro200.Backgrounds.CommPage;
            if (page == typeof(CftDiscoveryPage))
                return Printer.Kiaro200.Backgrounds.PrinterDiscovery;
            if (page == typeof(CftSetupPage))
                return Printer.Kiaro200.Backgrounds.EthernetSetup;
            if (page == typeof(CftConfirmPage))
                return Printer.Kiaro200.Backgrounds.SetupConfirm;
            if (page == typeof(InstallingPage))
                return Printer.Kiaro200.Backgrounds.InstallingPage;
            if (page == typeof(FinishPage))
                return Printer.Kiaro200.Backgrounds.SuccessPage;
            // Any page type not listed above, such as ShutdownApplicationState, gets null.
            return null;
        }
    }
}
