/*
 * Installs the driver and its add-ons for one printer model. The constructor chooses the INF and
 * the list of files the package must contain, based on whether the OS is 64-bit.
 * GetInstallWizardStateMachine defines the pages the user moves through, and GetBackground
 * supplies the artwork for each page. Install works in a fixed order: prerequisites, an optional
 * network port and printer, the default printer, the Plug and Play driver, then recording the INF
 * location and version, and finally the add-on programs. The AddingNewPrinter flag skips
 * Preinstall and PostInstall, and it also picks a shorter wizard that starts at network discovery.
 */
using System;
using System.IO;
using System.Text;
using System.ServiceProcess;
using Solid.State;
using DriverInstallWizard.InstallUI;
using DriverInstallWizard.InstallUI.Pages;
using DriverInstallWizard.InstallUI.States;
using DriverInstallWizard.Printer.Kiaro50.Components;
using DriverInstallWizard.Interop;

using FlexFieldControlLib;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;
using DriverInstallWizard.Printer;

namespace DriverInstallWizard.Printer.Kiaro50
{
    class Installer : Printer.Installer
    {
        /// <summary>
        /// Shell folder ID passed to SHGetSpecialFolderPath in PostInstall to get the 32-bit system
        /// directory on a 64-bit OS.
        /// </summary>
        private const int CSIDL_SYSTEMX86 = 0x29;

        /// <summary>
        /// exePath is joined to file names by plain string concatenation, so it must already end
        /// with a directory separator; for example "D:\\setup\\" yields "D:\\setup\\" followed by
        /// the INF name, while "D:\\setup" would run the two together.
        /// </summary>
        public Installer(string exePath)
        {
            this.exePath = exePath;
            modelName = "FenmeNo Kiaro 50";
            displayName = "FenmeNo Kiaro! 50";
            if (Utility.Is64BitOS())
            {
                infPath = exePath + @"Kiaro50-64-bit.inf";
                // The 64-bit list has twelve entries, two more than the 32-bit list: it also
                // carries DLLs from the sibling 32-bit folder, one of which PostInstall copies
                // into the 32-bit system directory.
                neededFiles = new string[] { "Kiaro50-64-bit.inf", "cftnwif_ql.dll", "..\\shared\\FenmeNo Kiaro! 50 Utilities.exe", "..\\shared\\FenmeNoMedia.exe",
                     "DriverInstallWizard.ini", "FlexFieldControlLib.dll", "RENMEVANControls.dll", "vcredist_x64.exe", "DIFxAPI64.dll", "..\\32-bit\\cftnwif_ql.dll",
                     "..\\32-bit\\CFSCC2_k50_ql.dll", "VersionInfo.json" };
            }
            else
            {
                infPath = exePath + @"Kiaro50-32-bit.inf";
                neededFiles = new string[] { "Kiaro50-32-bit.inf", "cftnwif_ql.dll", "..\\shared\\FenmeNo Kiaro! 50 Utilities.exe", "..\\shared\\FenmeNoMedia.exe",
                     "DriverInstallWizard.ini", "FlexFieldControlLib.dll", "RENMEVANControls.dll", "vcredist_x86.exe", "DIFxAPI32.dll", "VersionInfo.json" };
            }
        }
        public override bool MakeVersionsVisible { get { return true; } }
        public override CommunicationType DefaultCommunication { get { return CommunicationType.USB; } }
        public override bool UseCftNetworkDiscovery()
        {
            return true;
        }
        /// <summary>
        /// Each failing step throws with a user-facing message and skips every later step, so a
        /// failed Plug and Play install leaves no INF location or version recorded and PostInstall
        /// does not run.
        /// </summary>
        public override void Install(InstallerDataSet ids)
        {
            if (!ids.AddingNewPrinter)
                Preinstall();
            if (ids.CreateEthernetPort)
            {
                // The port monitor is installed first, then the discovery settings are applied,
                // and only then is the port created and the printer bound to it with the model
                // name reported by discovery.
                DriverInstallWizard.Printer.Kiaro50.Components.PortMonitor apm = new DriverInstallWizard.Printer.Kiaro50.Components.PortMonitor();
                apm.Install();
                ids.CftNetworkDiscovery.AdjustEthernetSettings(ids.UseIpCom);
                this.portName = ids.CftNetworkDiscovery.CreateEthernetPortKiaro("Kiaro50_");
                if (!CreatePrinter(ids.PrinterFriendlyName, ids.CftNetworkDiscovery.GetModelName()))
                {
                    throw new Exception(Messages.PrinterCreateError);
                }
            }
            // Both conditions are needed, so a null friendly name skips this step even when
            // SetAsDefault is true.
            if (ids.SetAsDefault && ids.PrinterFriendlyName != null)
            {
                InteropWrapper.SetDefaultPrinter(ids.PrinterFriendlyName);
            }
            // Runs on both the USB and Ethernet paths; on Ethernet it comes after the port and
            // printer have been created.
            if (!InstallPlugNPlay())
            {
                throw new Exception(Messages.DriverInstallError);
            }
            if (!this.RecordInfLocation())
            {
                throw new Exception(Messages.DriverInstallError);
            }
            // RecordDriverVersion returns nothing, so unlike the two checks above it cannot stop
            // the install.
            this.RecordDriverVersion();
            if (!ids.AddingNewPrinter)
                PostInstall();
        }

        /// <summary>
        /// Picks the bundled package that matches the OS bitness and runs it with the /q switch;
        /// each file is listed in neededFiles only for its own bitness.
        /// </summary>
        protected override void Preinstall()
        {
            //First install VC++ Redistributable Package
            if (Utility.Is64BitOS())
            {
                string redisPath = exePath + "vcredist_x64.exe";
                Utility.RunCommand(redisPath, "/q");
            }
            else
            {
                string redisPath = exePath + "vcredist_x86.exe";
                Utility.RunCommand(redisPath, "/q");
            }
        }
        /// <summary>
        /// Runs the two shared add-on programs and marks media profiles as enabled in this model's
        /// registry key. On a 64-bit OS it also copies the 32-bit DLL into the 32-bit system
        /// directory.
        /// </summary>
        protected override void PostInstall()
        {
            //Install the Utilities.exe file
            {
                string addonPath = exePath + "..\\shared\\FenmeNo Kiaro! 50 Utilities.exe";
                Utility.RunCommand(addonPath, "+driver +silent");
            }
            //Install the FenmeNoMedia.exe file for media profiles
            {
                string addonPath = exePath + "..\\shared\\FenmeNoMedia.exe";
                Utility.RunCommand(addonPath, "+driver");
            }

            // CreateSubKey opens the key if it already exists, so a repeated install just
            // overwrites the value; because the path includes modelName, each model gets its own
            // key.
            RegistryKey rk = Registry.LocalMachine.CreateSubKey("SOFTWARE\\FenmeNo Systems\\" + modelName);
            rk.SetValue("MediaProfiles", "1");
            rk.Close();

            if (Utility.Is64BitOS())
            {
                // 255-character buffer that SHGetSpecialFolderPath fills with the folder path,
                // which ToString reads back below.
                StringBuilder sbSys = new StringBuilder(255);
                InteropWrapper.SHGetSpecialFolderPath(IntPtr.Zero, sbSys, CSIDL_SYSTEMX86, 0);
                string cfSCCSrcPath = exePath + "..\\32-bit\\CFSCC2_k50_ql.dll";
                string cfSCCDestPath = sbSys.ToString() + "\\CFSCC2_k50_ql.dll";
                Utility.CopyFile(cfSCCSrcPath, cfSCCDestPath);
            }
        }
        /// <summary>
        /// Replaces dest with src while the local print spooler service is stopped; the finally
        /// block restarts the spooler even if the delete or the copy throws.
        /// </summary>
        protected static void StoppedSpoolerCopy(string src, string dest)
        {
            ServiceController sc = new ServiceController();
            sc.ServiceName = "Spooler";
            sc.MachineName = SystemInformation.ComputerName;
            sc.Stop();
            // No timeout is given, so this blocks until the service actually reports Stopped.
            sc.WaitForStatus(ServiceControllerStatus.Stopped);
            Thread.Sleep(1000);//just to make sure it's all 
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
        /// Both flows share the same pages. Adding a printer starts at discovery, while a full
        /// install starts at WelcomePage and branches on CommType: USB goes Welcome, CommEthUsb,
        /// Installing, Finish, and Ethernet inserts Discovery, Setup and Confirm before Installing.
        /// </summary>
        public override SolidMachine<WizardTrigger> GetInstallWizardStateMachine(InstallerDataSet context)
        {
            SolidMachine<WizardTrigger> sm = new SolidMachine<WizardTrigger>(context);

            if (context.AddingNewPrinter)
            {
                // Next has a transition to setup only when iDiscoveryListSelectedIndex is zero or
                // more.
                sm.State<CftDiscoveryPage>()
                    .On(WizardTrigger.Next, () => context.CftNetworkDiscovery.iDiscoveryListSelectedIndex >= 0).GoesTo<CftSetupPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();
                sm.State<CftSetupPage>()
                    .On(WizardTrigger.Next).GoesTo<CftConfirmPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();
                sm.State<CftConfirmPage>()
                    .On(WizardTrigger.Next).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();
                // Only AutoNext is defined here, with no Cancel transition, so the user cannot
                // cancel out of this page.
                sm.State<InstallingPage>()
                    .On(WizardTrigger.AutoNext).GoesTo<FinishPage>();
                sm.State<FinishPage>()
                    .On(WizardTrigger.Finish).GoesTo<ShutdownApplicationState>();
            }
            else
            {
                sm.State<WelcomePage>()
                    .On(WizardTrigger.Next).GoesTo<CommEthUsbPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();
                // The two guards cannot both hold; if CommType is neither Ethernet nor USB, Next
                // matches no transition.
                sm.State<CommEthUsbPage>()
                    .On(WizardTrigger.Next, () => context.CommType == CommunicationType.Ethernet).GoesTo<CftDiscoveryPage>()
                    .On(WizardTrigger.Next, () => context.CommType == CommunicationType.USB).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();
                sm.State<CftDiscoveryPage>()
                    .On(WizardTrigger.Next, () => context.CftNetworkDiscovery.iDiscoveryListSelectedIndex >= 0).GoesTo<CftSetupPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();
                sm.State<CftSetupPage>()
                    .On(WizardTrigger.Next).GoesTo<CftConfirmPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();
                sm.State<CftConfirmPage>()
                    .On(WizardTrigger.Next).GoesTo<InstallingPage>()
                    .On(WizardTrigger.Cancel).GoesTo<ShutdownApplicationState>();
                sm.State<InstallingPage>()
                    .On(WizardTrigger.AutoNext).GoesTo<FinishPage>();
                sm.State<FinishPage>()
                    .On(WizardTrigger.Finish).GoesTo<ShutdownApplicationState>();
            }

            return sm;
        }


        /// <summary>
        /// Maps each wizard page type to its artwork; any other type, such as
        /// ShutdownApplicationState, gets null.
        /// </summary>
        public override System.Drawing.Bitmap GetBackground(Type page)
        {
            if (page == typeof(WelcomePage))
            {
                return Backgrounds.WelcomePage;
            }
            else if (page == typeof(CommEthUsbPage))
            {
                return Backgrounds.CommPage;
            }
            else if (page == typeof(CftDiscoveryPage))
            {
                return Backgrounds.PrinterDiscovery;
            }
            else if (page == typeof(CftSetupPage))
            {
                return Backgrounds.EthernetSetup;
            }
            else if (page == typeof(CftConfirmPage))
            {
                return Backgrounds.SetupConfirm;
            }
            else if (page == typeof(InstallingPage))
            {
                return Backgrounds.InstallingPage;
            }
            else if (page == typeof(FinishPage))
            {
                return Backgrounds.SuccessPage;
            }
            return null;
        }



    }
}
