/*
 * Installs one printer model. It supplies the files the install needs, the wizard's page flow and
 * the page backgrounds, and it performs the install in a fixed order. Install reads the choices
 * gathered by the wizard pages from the shared InstallerDataSet. When a printer is being added,
 * the pre- and post-install steps are skipped, so only the port, the printer, the default choice
 * and the driver registration run.
 */
using System;

namespace DriverInstallWizard.Printer.Kiaro
{
	internal class Installer : DriverInstallWizard.Printer.Installer
	{

		/// <summary>
		/// exePath must end in a directory separator, because relative paths starting with ..\ are
		/// appended to it directly.
		/// </summary>
		public Installer(string exePath)
		{
			this.exePath = exePath;
			this.modelName = "FenmeNo Kiaro";
			this.displayName = "FenmeNo Kiaro!";

			if (Utility.Is64BitOS())
			{
				infPath = exePath + @"..\QuickLabel-Kiaro.inf";
				// The 64-bit list adds the 32-bit copy of the monitor DLL from the sibling folder
				// and uses the 64-bit DIFx DLL. All entries are relative to the program folder.
				neededFiles = new string[] {
					@"..\QuickLabel-Kiaro.inf",
					@"cftnwif_ql.dll",
					@"..\shared\FenmeNoMedia.exe",
					@"DriverInstallWizard.ini",
					@"FlexFieldControlLib.dll",
					@"DIFxAPI64.dll",
					@"..\32-bit\cftnwif_ql.dll",
					@"VersionInfo.json" };
			}
			else
			{
				infPath = exePath + @"..\QuickLabel-Kiaro.inf";
				neededFiles = new string[] {
					@"..\QuickLabel-Kiaro.inf",
					@"cftnwif_ql.dll",
					@"..\shared\FenmeNoMedia.exe",
					@"DriverInstallWizard.ini",
					@"FlexFieldControlLib.dll",
					@"DIFxAPI32.dll",
					@"VersionInfo.json" };
			}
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

		/// <summary>
		/// Steps run in this order: pre-install, the Ethernet port and printer, the default
		/// printer, plug and play, the INF record, the version record, then post-install. Any
		/// exception thrown part-way leaves the steps already done in place.
		/// </summary>
		public override void Install(InstallerDataSet ids)
		{

			if (!ids.AddingNewPrinter)
			{
				Preinstall();
			}

			// Only an Ethernet choice installs the monitor, creates a prefixed network port and
			// creates a printer on it. Other connections get no port or printer from this block.
			if (ids.CreateEthernetPort)
			{
				// install port monitor
				var portMonitor = new Components.PortMonitor();
				portMonitor.Install();

				// create port
				ids.CftNetworkDiscovery.AdjustEthernetSettings(ids.UseIpCom);
				// Port names get the "Kiaro_" prefix.
				portName = ids.CftNetworkDiscovery.CreateEthernetPortKiaro("Kiaro_");

				// The printer is created with the model name reported by discovery. A failure
				// throws with the printer-creation message.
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

			if (!InstallPlugNPlay())
				throw new Exception(DriverInstallWizard.Messages.DriverInstallError);

			// The recorded INF location and version are what detection and uninstall read back.
			if (!RecordInfLocation())
				throw new Exception(DriverInstallWizard.Messages.DriverInstallError);
			RecordDriverVersion();

			if (!ids.AddingNewPrinter)
			{
				PostInstall();
			}
		}

		/// <summary>
		/// Runs the shared media tool with +driver, then sets MediaProfiles to "1" under the
		/// model's key. Media.Uninstall resets this same value to "0".
		/// </summary>
		protected override void PostInstall()
		{
			// Install FenmeNo Media
			string media = exePath + @"..\shared\FenmeNoMedia.exe";
			Utility.RunCommand(media, "+driver");

			// Fix registry so user is not warned about no roll media profiles
			Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\FenmeNo Systems\\" + modelName);
			regKey.SetValue("MediaProfiles", "1");
			regKey.Close();
		}

		public override Solid.State.SolidMachine<InstallUI.WizardTrigger> GetInstallWizardStateMachine(InstallerDataSet context)
		{
			Solid.State.SolidMachine<InstallUI.WizardTrigger> machine
				= new Solid.State.SolidMachine<InstallUI.WizardTrigger>(context);

			// Adding a printer skips the welcome and connection pages and begins with discovery.
			// In both flows, Next from discovery is guarded on a selected entry (index 0 or more),
			// and the installing page has no Cancel and leaves only on AutoNext.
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
				// Next from the connection page goes to discovery for Ethernet and straight to
				// installing for USB. With Parallel, neither guard holds.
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

		/// <summary>
		/// Maps each page type to its bitmap. Any other type, such as the shutdown state, gets
		/// null.
		/// </summary>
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
			return null;
		}
	}
}
