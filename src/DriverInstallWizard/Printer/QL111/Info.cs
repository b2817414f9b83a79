using System;
using System.Linq;

namespace DriverInstallWizard.Printer.QL111
{
	/// <summary>
	/// Driver information
	/// </summary>
	internal class Info : DriverInstallWizard.Printer.Info
	{
		// Model name
		internal const string _modelName = "FenmeNo QL-111";

		// Components
		protected static DriverInstallWizard.Printer.Component[] components
			= {
				new DriverInstallWizard.Printer.QL111.Components.PortMonitor(),
				new DriverInstallWizard.Printer.QL111.Components.Driver(),
				new DriverInstallWizard.Printer.QL111.Components.Printers()
			};

		/// <summary>
		/// Determine if all needed components are installed
		/// </summary>
		/// <returns>True if all components are installed</returns>
		public bool IsFullInstall()
		{
			// Full means every component with NeededForFullInstall is installed, which here is
			// the driver alone.
			return components.Where(comp => comp.NeededForFullInstall()).All(comp => comp.IsInstalled());
		}

		/// <summary>
		/// Determine if any components are installed
		/// </summary>
		/// <returns>True if some but not all components are installed</returns>
		public bool IsPartialInstall()
		{
			// Partial applies only when the install is not full; the driver and printers count,
			// and the port monitor does not.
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
			foreach (DriverInstallWizard.Printer.Component comp in components.Reverse())
			{
				comp.Uninstall();
			}

			// Success means the install is neither full nor partial, so a port monitor still used
			// by another model's ports can remain.
			return (!IsFullInstall() && !IsPartialInstall());
		}
	}
}
