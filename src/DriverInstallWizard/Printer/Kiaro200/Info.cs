using System;
using System.Linq;

namespace DriverInstallWizard.Printer.Kiaro200
{
	/// <summary>
	/// Driver information
	/// </summary>
	internal class Info : DriverInstallWizard.Printer.Info
	{
		// Model name
		internal const string _modelName = "FenmeNo Kiaro 200";

		// Display name
		internal const string _displayName = "FenmeNo Kiaro! 200";

		// Components
		protected static DriverInstallWizard.Printer.Kiaro200.Component[] components
			= {
				new DriverInstallWizard.Printer.Kiaro200.Components.PortMonitor(),
				new DriverInstallWizard.Printer.Kiaro200.Components.LanguageMonitor(),
				new DriverInstallWizard.Printer.Kiaro200.Components.Driver(),
				new DriverInstallWizard.Printer.Kiaro200.Components.Printers(),
				new DriverInstallWizard.Printer.Kiaro200.Components.Utilities(),
				new DriverInstallWizard.Printer.Kiaro200.Components.Media()
			};

		public string DisplayName
		{
			get
			{
				return _displayName;
			}
		}

		/// <summary>
		/// Determine if all needed components are installed
		/// </summary>
		/// <returns>True if all components are installed</returns>
		public bool IsFullInstall()
		{
			// Full means every component with NeededForFullInstall is installed; PortMonitor and
			// Printers are excluded.
			return components.Where(comp => comp.NeededForFullInstall()).All(comp => comp.IsInstalled());
		}

		/// <summary>
		/// Determine if any components are installed
		/// </summary>
		/// <returns>True if some but not all components are installed</returns>
		public bool IsPartialInstall()
		{
			// Partial applies only when the install is not full; only the driver, printers and
			// utilities count, and media does not.
			if (!IsFullInstall())
			{
				return components
						.Where(comp => comp.CountsTowardsPartialInstall())
						.Any(comp => comp.IsInstalled());
			}

			return false;
		}

		/// <summary>
		/// Determine if any legacy components are installed
		/// </summary>
		/// <returns>True if legacy components are installed</returns>
		public bool AreLegacyComponentsInstalled()
		{
			return components
					.Where(comp => comp.CountsTowardsLegacyInstall())
					.Any(comp => comp.IsInstalled());
		}

		/// <summary>
		/// Returns an array of installed component names
		/// </summary>
		/// <returns>Array of component names</returns>
		public string[] InstalledComponentNames()
		{
			return components
					.Where(comp => comp.IsInstalled())
					.Select(comp => comp.Name)
					.ToArray();
		}

		/// <summary>
		/// Uninstall all components
		/// </summary>
		/// <returns>True if all components are uninstalled</returns>
		public bool Uninstall()
		{
			// Each component's own result is ignored; overall success is judged from detection
			// afterwards.
			foreach (DriverInstallWizard.Printer.Kiaro200.Component comp in components.Reverse())
			{
				comp.Uninstall();
			}

			// Success means the install is neither full nor partial, so components that never
			// count toward partial, such as media, can remain.
			return (!IsFullInstall() && !IsPartialInstall());
		}

		/// <summary>
		/// Are there printers installed
		/// </summary>
		/// <returns>True, if the printers are installed</returns>
		public bool PrintersInstalled()
		{
			Component comp = new Kiaro200.Components.Printers();
			return comp.IsInstalled();
		}
	}
}
