using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DriverInstallWizard.Printer.QL111.Components
{
	/// <summary>
	/// Driver component
	/// </summary>
	internal class Driver : DriverInstallWizard.Printer.Component
	{
		protected string _name;

		/// <summary>
		/// Create a new QL-111 driver component
		/// </summary>
		public Driver()
		{
			_name = "FenmeNo QL-111 Driver";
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
		/// Versions of the installed printer drivers of this model
		/// </summary>
		/// <returns>Versions as "a.b.c.d"</returns>
		public string[] GetInstalledVersions()
		{
			// dwlDriverVersion holds four 16-bit parts, the most significant first.
			return DriverInstallWizard.Interop.InteropWrapper.GetInstalledPrinterDrivers()
					.Where(drv => drv.pName == Info._modelName || drv.pName == Info._modelName + "D")
					.Select(drv => string.Format("{0}.{1}.{2}.{3}"
											   , (drv.dwlDriverVersion >> 48) & 0xFFFF
											   , (drv.dwlDriverVersion >> 32) & 0xFFFF
											   , (drv.dwlDriverVersion >> 16) & 0xFFFF
											   , drv.dwlDriverVersion & 0xFFFF))
					.ToArray();
		}

		/// <summary>
		/// Versions of the staged OEM INF files that name this model
		/// </summary>
		/// <returns>DriverVer versions</returns>
		public string[] GetStagedVersions()
		{
			// The Windows folder is the parent of Windows\System32.
			StringBuilder str = new StringBuilder(255);
			DriverInstallWizard.Interop.InteropWrapper.SHGetSpecialFolderPath(IntPtr.Zero, str, DriverInstallWizard.Interop.InteropWrapper.CSIDL_SYSTEM, 0);
			string infDir = Path.Combine(Path.GetDirectoryName(str.ToString()), "inf");

			List<string> versions = new List<string>();
			foreach (string file in Directory.GetFiles(infDir, "oem*.inf"))
			{
				if (!File.ReadAllText(file).Contains(Info._modelName))
				{
					continue;
				}

				// DriverVer is "date,version", so field 2 is the version.
				var inf = new SetupApiWrapper.InfFile(file);
				if (inf.Open() == 0)
				{
					SetupApiWrapper.InfLine line = inf.FindFirstKey("Version", "DriverVer");
					if (line != null && line.GetFieldCount() >= 2)
					{
						versions.Add(line.GetString(2));
					}
				}
			}
			return versions.ToArray();
		}

		/// <summary>
		/// Detect if the component is installed
		/// </summary>
		/// <returns>True if the component is installed</returns>
		public bool IsInstalled()
		{
			// A staged package counts as installed even when the spooler has no driver yet.
			return GetInstalledVersions().Length > 0 || GetStagedVersions().Length > 0;
		}

		/// <summary>
		/// Uninstall component
		/// </summary>
		/// <returns>True if the component is still installed</returns>
		public bool Uninstall()
		{
			// Stop and restart spooler before uninstall
			Utility.RestartSpooler();

			DriverInstallWizard.Interop.InteropWrapper.DeletePrinterDriverEx("", "Windows NT x86", Info._modelName
											, 1, 0);
			DriverInstallWizard.Interop.InteropWrapper.DeletePrinterDriverEx("", "Windows x64", Info._modelName
											, 1, 0);
			DriverInstallWizard.Interop.InteropWrapper.DeletePrinterDriverEx("", "Windows NT x86", Info._modelName + "D"
											, 1, 0);
			DriverInstallWizard.Interop.InteropWrapper.DeletePrinterDriverEx("", "Windows x64", Info._modelName + "D"
											, 1, 0);

			// Stop and restart spooler after uninstall
			Utility.RestartSpooler();

			DriverInstallWizard.Interop.InteropWrapper.UninstallOEMInf(Info._modelName);

			return IsInstalled();
		}

		/// <summary>
		/// Is the component needed for a full install
		/// </summary>
		/// <returns>True, if this component is needed for a full install</returns>
		public bool NeededForFullInstall()
		{
			return true;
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
