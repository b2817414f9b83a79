/*
 * Drives installation of one printer model. The constructor fills in the model names, the INF path
 * and the files the package must contain, with an extra 32-bit DLL on 64-bit Windows. Install runs
 * the base pre- and post-install steps around port creation, default-printer setup and the
 * plug-and-play driver install. GetInstallWizardStateMachine builds the page flow that leads the
 * user to Install, and GetBackground supplies each page's image.
 */
using System;
using System.Linq;

namespace DriverInstallWizard.Printer.QL111
{
	internal class Installer : DriverInstallWizard.Printer.Installer
	{

		public Installer(string exePath)
		{
			this.exePath = exePath;
			this.modelName = "FenmeNo QL-111";
			this.displayName = "FenmeNo QL-111";

			// The 64-bit list adds the 32-bit copy of cftnwif_ql.dll and uses DIFxAPI64.dll where
			// the 32-bit list uses DIFxAPI32.dll. exePath is joined without a separator, so it
			// must end in a backslash: "C:\p\64-bit\" gives
			// "C:\p\64-bit\..\QuickLabel-QL-111.inf".
			if (Utility.Is64BitOS())
			{
				infPath = exePath + @"..\QuickLabel-QL-111.inf";
				neededFiles = new string[] {
					@"..\QuickLabel-QL-111.inf",
					@"cftnwif_ql.dll",
					@"..\shared\FenmeNo QL-111 Utilities.exe",
					@"DriverInstallWizard.ini",
					@"FlexFieldControlLib.dll",
					@"DIFxAPI64.dll",
					@"..\32-bit\cftnwif_ql.dll" };
			}
			else
			{
				infPath = exePath + @"..\QuickLabel-QL-111.inf";
				neededFiles = new string[] {
					@"..\QuickLabel-QL-111.inf",
					@"cftnwif_ql.dll",
					@"..\shared\FenmeNo QL-111 Utilities.exe",
					@"DriverInstallWizard.ini",
					@"FlexFieldControlLib.dll",
					@"DIFxAPI32.dll" };
			}
		}

		public override string DriverDisplayVersion
		{
			get
			{
				// The version shown is the trimmed ProductVersion of ql-111ui.dll in the
				// executable's folder, not a value read from the INF.
				System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(exePath + @"ql-111ui.dll");
				return fileVersionInfo.ProductVersion.Trim();
			}
		}

		public override bool IsInstalledDriverThisVersion()
		{
			Components.Driver driver = new Components.Driver();
			// A version already staged in the driver store counts as installed here, not only one
			// already in use; Union merges the two lists and drops duplicates before Contains
			// checks for Version.
			return driver.GetInstalledVersions().Union(driver.GetStagedVersions()).Contains(Version);
		}

		public override bool MakeVersionsVisible
		{
			get
			{
				return true;
			}
		}

		public override CommunicationType DefaultCommunication
		{
			get { return CommunicationType.USB; }
		}

		public override bool UseCftNetworkDiscovery()
		{
			return true;
		}

		public override void Install(InstallerDataSet ids)
		{

			// Preinstall and PostInstall are skipped when only a printer is being added to an
			// existing install.
			if (!ids.AddingNewPrinter)
			{
				Preinstall();
			}

			// The port monitor must be in place before the Ethernet port is created on it. If
			// CreatePrinter fails, the exception stops the install before the default-printer and
			// plug-and-play steps.
			if (ids.CreateEthernetPort)
			{
				// install port monitor
				var portMonitor = new Components.PortMonitor();
				portMonitor.Install();

				// create port
				ids.CftNetworkDiscovery.AdjustEthernetSettings(ids.UseIpCom);
				portName = ids.CftNetworkDiscovery.CreateEthernetPortKiaro("QL-111_");

				if (!CreatePrinter(ids.PrinterFriendlyName, ids.CftNetworkDiscovery.GetModelName()))
				{
					throw new Exception(DriverInstallWizard.Messages.PrinterCreateError);
				}
			}

			// Skipped when no friendly name was set, even if SetAsDefault is true.
			if (ids.SetAsDefault && ids.PrinterFriendlyName != null)
			{
				// Set printer as default
				Interop.InteropWrapper.SetDefaultPrinter(ids.PrinterFriendlyName);
			}

			// This runs for both USB and Ethernet installs. A failure throws before PostInstall
			// runs.
			if (!InstallPlugNPlay())
				throw new Exception(DriverInstallWizard.Messages.DriverInstallError);

			if (!ids.AddingNewPrinter)
			{
				PostInstall();
			}
		}

		/// <summary>
		/// Stops the spooler and waits for it to stop, with no time limit. It then pauses one more
		/// second before deleting and overwriting dest. The finally block restarts the spooler even
		/// when the delete or copy throws, and waits until it is running again.
		/// </summary>
		protected static void StoppedSpoolerCopy(string src, string dest)
		{
			System.ServiceProcess.ServiceController serSpooler = new System.ServiceProcess.ServiceController();
			serSpooler.ServiceName = "Spooler";
			serSpooler.MachineName = System.Windows.Forms.SystemInformation.ComputerName;
			serSpooler.Stop();
			serSpooler.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped);
			System.Threading.Thread.Sleep(1000 /* msec */);
			try
			{
				Utility.DeleteFile(dest);
				System.IO.File.Copy(src, dest, true);
			}
			finally
			{
				serSpooler.Start();
				serSpooler.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running);
				serSpooler.Dispose();
			}
		}

		public override Solid.State.SolidMachine<InstallUI.WizardTrigger> GetInstallWizardStateMachine(InstallerDataSet context)
		{
			Solid.State.SolidMachine<InstallUI.WizardTrigger> machine
				= new Solid.State.SolidMachine<InstallUI.WizardTrigger>(context);

			// When a printer is being added, the flow starts at network discovery, skipping the
			// welcome and connection-type pages. Next leaves discovery only once a list entry is
			// selected (index 0 or higher).
			if (context.AddingNewPrinter)
			{
				machine
				.State<InstallUI.Pages.CftDiscoveryPage>()
					.On(InstallUI.WizardTrigger.Next, () => context.CftNetworkDiscovery.iDiscoveryListSelectedIndex >= 0).GoesTo<InstallUI.Pages.CftSetupPage>()
					.On(InstallUI.WizardTrigger.Cancel).GoesTo<InstallUI.States.ShutdownApplicationState>()
				.State<InstallUI.Pages.CftSetupPage>()
					.On(InstallUI.WizardTrigger.Next).GoesTo<InstallUI.Pages.CftConfirmPage>()
					.On(InstallUI.WizardTrigger.Cancel).GoesTo<InstallUI.States.ShutdownApplicationState>()
				.State<InstallUI.Pages.CftConfirmPage>()
					.On(InstallUI.WizardTrigger.Next).GoesTo<InstallUI.Pages.InstallingPage>()
					.On(InstallUI.WizardTrigger.Cancel).GoesTo<InstallUI.States.ShutdownApplicationState>()
				.State<InstallUI.Pages.InstallingPage>()
					.On(InstallUI.WizardTrigger.AutoNext).GoesTo<InstallUI.Pages.FinishPage>()
				.State<InstallUI.Pages.FinishPage>()
					.On(InstallUI.WizardTrigger.Finish).GoesTo<InstallUI.States.ShutdownApplicationState>();
			}
			else
			{
				// On the connection page, Ethernet leads to discovery and setup, while USB goes
				// straight to the installing page.
				machine
				.State<InstallUI.Pages.WelcomePage>()
					.On(InstallUI.WizardTrigger.Next).GoesTo<InstallUI.Pages.CommEthUsbPage>()
					.On(InstallUI.WizardTrigger.Cancel).GoesTo<InstallUI.States.ShutdownApplicationState>()
				.State<InstallUI.Pages.CommEthUsbPage>()
					.On(InstallUI.WizardTrigger.Next, () => context.CommType == CommunicationType.Ethernet).GoesTo<InstallUI.Pages.CftDiscoveryPage>()
					.On(InstallUI.WizardTrigger.Next, () => context.CommType == CommunicationType.USB).GoesTo<InstallUI.Pages.InstallingPage>()
					.On(InstallUI.WizardTrigger.Cancel).GoesTo<InstallUI.States.ShutdownApplicationState>()
				.State<InstallUI.Pages.CftDiscoveryPage>()
					.On(InstallUI.WizardTrigger.Next, () => context.CftNetworkDiscovery.iDiscoveryListSelectedIndex >= 0).GoesTo<InstallUI.Pages.CftSetupPage>()
					.On(InstallUI.WizardTrigger.Cancel).GoesTo<InstallUI.States.ShutdownApplicationState>()
				.State<InstallUI.Pages.CftSetupPage>()
					.On(InstallUI.WizardTrigger.Next).GoesTo<InstallUI.Pages.CftConfirmPage>()
					.On(InstallUI.WizardTrigger.Cancel).GoesTo<InstallUI.States.ShutdownApplicationState>()
				.State<InstallUI.Pages.CftConfirmPage>()
					.On(InstallUI.WizardTrigger.Next).GoesTo<InstallUI.Pages.InstallingPage>()
					.On(InstallUI.WizardTrigger.Cancel).GoesTo<InstallUI.States.ShutdownApplicationState>()
				.State<InstallUI.Pages.InstallingPage>()
					.On(InstallUI.WizardTrigger.AutoNext).GoesTo<InstallUI.Pages.FinishPage>()
				.State<InstallUI.Pages.FinishPage>()
					.On(InstallUI.WizardTrigger.Finish).GoesTo<InstallUI.States.ShutdownApplicationState>();
			}

			return machine;
		}

		public override System.Drawing.Bitmap GetBackground(Type page)
		{
			if (page == typeof(InstallUI.Pages.WelcomePage))
				return Backgrounds.WelcomePage;
			if (page == typeof(InstallUI.Pages.CommEthUsbPage))
				return Backgrounds.CommPage;
			if (page == typeof(InstallUI.Pages.CftDiscoveryPage))
				return Backgrounds.PrinterDiscovery;
			if (page == typeof(InstallUI.Pages.CftSetupPage))
				return Backgrounds.EthernetSetup;
			if (page == typeof(InstallUI.Pages.CftConfirmPage))
				return Backgrounds.SetupConfirm;
			if (page == typeof(InstallUI.Pages.InstallingPage))
				return Backgrounds.InstallingPage;
			if (page == typeof(InstallUI.Pages.FinishPage))
				return Backgrounds.SuccessPage;
			// Pages with no mapped image get null.
			return null;
		}
	}
}
