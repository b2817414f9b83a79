using System;
using System.Management;

namespace DriverInstallWizard.Printer.QL111.Components
{
	/// <summary>
	/// Printers component
	/// </summary>
	internal class Printers : DriverInstallWizard.Printer.Component
	{
		protected string _name;

		public Printers()
		{
			_name = "FenmeNo QL-111 Printers";
		}

		/// <summary>
		/// Name of component
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Detect if the component is installed
		/// </summary>
		/// <returns>True if the component is installed</returns>
		public bool IsInstalled()
		{
			// DriverName ends with the model name or with the model name plus "D", the same
			// two names the driver component handles.
			string query = string.Format("Select Name from Win32_Printer Where DriverName Like '%{0}' or DriverName Like '%{1}'"
									   , Info._modelName
									   , Info._modelName + "D");

			var searcher = new ManagementObjectSearcher(query);
			var printers = searcher.Get();

			return (printers.Count > 0);
		}

		/// <summary>
		/// Uninstall component
		/// </summary>
		/// <returns>True if the component is uninstalled</returns>
		public bool Uninstall()
		{
			string query = string.Format("Select Name from Win32_Printer Where DriverName Like '%{0}' or DriverName Like '%{1}'"
									   , Info._modelName
									   , Info._modelName + "D");

			var searcher = new ManagementObjectSearcher(query);
			var printers = searcher.Get();

			// Use rundll32 printui to delete printers
			// https://support.microsoft.com/en-us/kb/154687
			foreach (ManagementObject printer in printers)
			{
				// Each printer is deleted through printui; the name is wrapped in quotes so
				// names containing spaces still work.
				string command = "rundll32";
				string arg = "";
				arg += "printui.dll,PrintUIEntry /dl ";
				arg += @"/n """ + printer["Name"] + @""" ";
				Utility.RunCommand(command, arg);
			}

			return IsInstalled();
		}

		/// <summary>
		/// Is the component needed for a full install
		/// </summary>
		/// <returns>True, if this component is needed for a full install</returns>
		public bool NeededForFullInstall()
		{
			return false;
		}

		/// <summary>
		/// Should the component be counted towards a partial install?
		/// </summary>
		/// <returns>True, if the component counts towards a partial install</returns>
		public bool CountsTowardsPartialInstall()
		{
			return true;
		}

		/// <summary>
		/// Should the component be counted towards a legacy install?
		/// </summary>
		/// <returns>True, if the component counts towards a legacy install</returns>
		public bool CountsTowardsLegacyInstall()
		{
			return false;
		}
	}
}
