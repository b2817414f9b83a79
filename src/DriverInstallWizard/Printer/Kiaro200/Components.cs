using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Management;
using Microsoft.Win32;
using System.Globalization;

namespace DriverInstallWizard.Printer.Kiaro200
{
	namespace Components
	{
		/// <summary>
		/// Driver component
		/// </summary>
		internal class Driver : DriverInstallWizard.Printer.Kiaro200.Component
		{
			protected string _name;

			/// <summary>
			/// Create a new Kiaro 200 driver component
			/// </summary>
			public Driver()
			{
				_name = "FenmeNo Kiaro! 200 Driver";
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
				// Detection 1: Report driver path registry
				string keyName = @"SOFTWARE\\FenmeNo Systems\\FenmeNo Kiaro 200";
				// An empty string from GetInfPath means no recorded INF; the WMI query below is
				// the fallback.
				string path = Utility.GetInfPath(keyName);

				if (path != "")
				{
					return true;
				}

				// Detection 2: via WMI
				// WMI names a driver "name,version,environment".
				string query = string.Format("SELECT * FROM Win32_PrinterDriver WHERE Name LIKE '{0},%' OR Name LIKE '%{1},%'"
										  , Info._modelName
										  , Info._modelName + "D"
										  );
				var searcher = new ManagementObjectSearcher(query);
				var printerDrivers = searcher.Get();
				return (printerDrivers.Count > 0);
			}

			/// <summary>
			/// Uninstall component
			/// </summary>
			/// <returns>True if the component is uninstalled</returns>
			public bool Uninstall()
			{
				// Stop and restart spooler before uninstall
				Utility.RestartSpooler();

				// Both architectures and both driver names are deleted; a failure on any one is
				// ignored and the rest still run.
				DriverInstallWizard.Interop.InteropWrapper.DeletePrinterDriverEx("", "Windows NT x86", Info._modelName
												, 1, 0);
				DriverInstallWizard.Interop.InteropWrapper.DeletePrinterDriverEx("", "Windows x64", Info._modelName
												, 1, 0);
				DriverInstallWizard.Interop.InteropWrapper.DeletePrinterDriverEx("", "Windows NT x86", Info._modelName + "D"
												, 1, 0);
				DriverInstallWizard.Interop.InteropWrapper.DeletePrinterDriverEx("", "Windows x64", Info._modelName + "D"
												, 1, 0);

				// Get the INF path from the registry
				string keyName = @"SOFTWARE\\FenmeNo Systems\\FenmeNo Kiaro 200";
				string path;
				if ((path = Utility.GetInfPath(keyName)) != "")
				{
					bool needsReboot;

					// DRIVER_PACKAGE_DELETE_FILES is passed to DriverPackageUninstall, and any
					// reboot request is discarded.
					Interop.InteropWrapper.DriverPackageUninstall(path, Interop.InteropWrapper.DRIVER_PACKAGE_DELETE_FILES, IntPtr.Zero, out needsReboot);
				}

				// Stop and restart spooler after uninstall
				Utility.RestartSpooler();

				Interop.InteropWrapper.UninstallOEMInf(Info._modelName);
				DeleteRegistryKey("SOFTWARE\\FenmeNo Systems\\FenmeNo Kiaro 200", "INFPath");
				DeleteRegistryKey("SOFTWARE\\FenmeNo Systems\\FenmeNo Kiaro 200", "Version");

				// The result is true when the driver is still detected, which is the opposite of
				// what the summary states.
				return IsInstalled();
			}

			/// <summary>
			/// Remove registry key/value for drivers
			/// </summary>
			/// <param name="keyName">Key name</param>
			/// <param name="valName">Value name</param>
			/// <returns>True if the key doesn't exist</returns>
			protected virtual bool DeleteRegistryKey(string keyName, string valName)
			{
				bool valNull = true;
				using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(keyName, true))
				{
					if (rKey != null && rKey.GetValue(valName) != null)
					{
						rKey.DeleteValue(valName);
						// The value is read again after the delete to confirm that it is gone.
						valNull = (rKey.GetValue(valName) == null);
					}
				}
				return valNull;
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

		/// <summary>
		/// Media component
		/// </summary>
		internal class Media : DriverInstallWizard.Printer.Kiaro200.Component
		{
			protected string _name;

			/// <summary>
			/// Create a new Media component
			/// </summary>
			public Media()
			{
				_name = "FenmeNo Media";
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
				string keyName = @"SOFTWARE\FenmeNo Systems\FenmeNo Media";
				// A missing key means no media.
				RegistryKey rKey = Registry.LocalMachine.OpenSubKey(keyName);
				if (rKey == null)
				{
					return false;
				}
				string val = (string)rKey.GetValue("Version", "");
				rKey.Close();

				if (val == "")
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Uninstall component
			/// </summary>
			/// <returns>True if the component is uninstalled</returns>
			public bool Uninstall()
			{
				// Find binary in relative directory
				string exeDir = Path.GetDirectoryName(Application.ExecutablePath) + @"\";

				// Indicate that Media should not be installed
				string keyName = @"SOFTWARE\FenmeNo Systems\FenmeNo Kiaro 200";
				// MediaProfiles is set to "0" before the uninstaller runs, which marks media as
				// not to be reinstalled.
				RegistryKey rKey = Registry.LocalMachine.CreateSubKey(keyName);
				rKey.SetValue("MediaProfiles", "0");
				rKey.Close();

				// Uninstall FenmeNo Media
				string command = exeDir + @"..\shared\FenmeNoMedia.exe";
				Utility.RunCommand(command, "+driver +uninstall");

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
				return false;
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

		/// <summary>
		/// Port Monitor component
		/// </summary>
		internal class PortMonitor : DriverInstallWizard.Printer.Kiaro200.Component
		{
			protected string nwif;
			protected string nwmon;
			protected string nwmui;
			protected string nwmres;
			protected string nwif32;
			protected string _name;

			/// <summary>
			/// Create a new Port Monitor component
			/// </summary>
			public PortMonitor()
			{
				_name = "FenmeNo Kiaro! 200 Port Monitor";

				// Common path to Windows\System32
				StringBuilder str = new StringBuilder(255);
				// The buffer is 255 characters; the same StringBuilder is reused for the SysWOW64
				// lookup below.
				Interop.InteropWrapper.SHGetSpecialFolderPath(IntPtr.Zero, str, Interop.InteropWrapper.CSIDL_SYSTEM, 0);
				String sys32 = str.ToString();

				this.nwif = sys32 + @"\cftnwif_ql.dll";
				this.nwmon = sys32 + @"\cftnwmon_ql.dll";
				this.nwmui = sys32 + @"\cftnwmui_ql.dll";
				this.nwmres = sys32 + @"\cftnwmuires_us_ql.dll";

				// 64 bit check
				if (Utility.Is64BitOS())
				{
					Interop.InteropWrapper.SHGetSpecialFolderPath(IntPtr.Zero, str, Interop.InteropWrapper.CSIDL_SYSTEMX86, 0);
					this.nwif32 = str.ToString() + @"\cftnwif_ql.dll";
				}
				else
				{
					// nwif32 stays null on 32-bit systems and is still passed to CopyFile and
					// DeleteFile.
					this.nwif32 = null;
				}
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
				// Installed means all four System32 files exist; the 32-bit copy is not checked.
				bool retVal = true;
				retVal = (!File.Exists(nwif) ? false : retVal);
				retVal = (!File.Exists(nwmon) ? false : retVal);
				retVal = (!File.Exists(nwmui) ? false : retVal);
				retVal = (!File.Exists(nwmres) ? false : retVal);

				return retVal;
			}

			/// <summary>
			/// Install component
			/// </summary>
			/// <returns>True if the component is installed</returns>
			public bool Install()
			{
				// If the files are already present nothing is copied, so newer files do not
				// overwrite older ones.
				if (IsInstalled())
				{
					return true;
				}

				// Find binary in relative directory
				string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
				string orig_nwif = exeDir + @"\cftnwif_ql.dll";
				string orig_nwmon = exeDir + @"\cftnwmon_ql.dll";
				string orig_nwmui = exeDir + @"\cftnwmui_ql.dll";
				string orig_nwmres = exeDir + @"\cftnwmuires_us_ql.dll";
				string orig_nwif32 = exeDir + @"\..\32-bit\cftnwif_ql.dll";

				Utility.CopyFile(orig_nwif, nwif);
				Utility.CopyFile(orig_nwmon, nwmon);
				Utility.CopyFile(orig_nwmui, nwmui);
				Utility.CopyFile(orig_nwmres, nwmres);
				Utility.CopyFile(orig_nwif32, nwif32);


				return IsInstalled();
			}

			/// <summary>
			/// Uninstall component
			/// </summary>
			/// <returns>True if the component is uninstalled</returns>
			public bool Uninstall()
			{
				var compare = CultureInfo.InvariantCulture.CompareInfo;

				// Remove any existing FenmeNo Kiaro ports
				string[] portNames = Interop.InteropWrapper.GetCftPorts().Select(port => port.pPortName).Where(name => compare.IsPrefix(name, "Kiaro200_")).ToArray();
				foreach (string name in portNames)
				{
					Interop.InteropWrapper.DeleteCftPort(name);
				}

				// Do not remove port monitor if other ports still use it
				if (Interop.InteropWrapper.GetCftPorts().Length > 0)
				{
					return true;
				}

				// Uninstall port driver
				Interop.InteropWrapper.DeleteMonitor(null, null, "FenmeNo Kiaro (RENMEVAN) Network Port");

				// Stop and restart spooler after uninstall
				Utility.RestartSpooler();

				// Remove files
				Utility.DeleteFile(nwif);
				Utility.DeleteFile(nwmon);
				Utility.DeleteFile(nwmui);
				Utility.DeleteFile(nwmres);
				Utility.DeleteFile(nwif32);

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
				return false;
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

		/// <summary>
		/// Printers component
		/// </summary>
		internal class Printers : DriverInstallWizard.Printer.Kiaro200.Component
		{
			protected string _name;

			public Printers()
			{
				_name = "FenmeNo Kiaro! 200 Printers";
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

		/// <summary>
		/// Utilities component
		/// </summary>
		internal class Utilities : DriverInstallWizard.Printer.Kiaro200.Component
		{
			protected string _name;

			public Utilities()
			{
				_name = "FenmeNo Kiaro! 200 Utilities";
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
				string keyName = @"SOFTWARE\FenmeNo Systems\FenmeNo Kiaro 200";
				// Utilities count as installed only when "KUI 200 Version" is present and not
				// empty.
				RegistryKey rKey = Registry.LocalMachine.OpenSubKey(keyName);
				if (rKey == null)
				{
					return false;
				}

				string val = (string)rKey.GetValue("KUI 200 Version", "");
				rKey.Close();

				if (val == "")
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Uninstall component
			/// </summary>
			/// <returns>True if the component is uninstalled</returns>
			public bool Uninstall()
			{
				// Find binary in relative directory
				string exeDir = Path.GetDirectoryName(Application.ExecutablePath) + @"\";
				string command = exeDir + @"..\shared\FenmeNo Kiaro! 200 Utilities.exe";
				Utility.RunCommand(command, "+silent /removeonly");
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

		/// <summary>
		/// Language Monitor component
		/// </summary>
		internal class LanguageMonitor : DriverInstallWizard.Printer.Kiaro200.Component
		{
			protected string langMonDll;
			protected string _name;

			/// <summary>
			/// Create a new Language Monitor component
			/// </summary>
			public LanguageMonitor()
			{
				_name = "FenmeNo Kiaro! 200 Language Monitor";

				// Common path to Windows\System32
				StringBuilder str = new StringBuilder(255);
				Interop.InteropWrapper.SHGetSpecialFolderPath(IntPtr.Zero, str, Interop.InteropWrapper.CSIDL_SYSTEM, 0);
				this.langMonDll = str.ToString() + @"\kiaro200mon.dll";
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
				// Presence of the monitor DLL alone decides installed.
				return File.Exists(langMonDll);
			}

			/// <summary>
			/// Uninstall component
			/// </summary>
			/// <returns>True if the component is uninstalled</returns>
			public bool Uninstall()
			{
				// The monitor is deleted between spooler restarts so the DLL is unlocked before
				// deletion.
				Utility.RestartSpooler();
				Interop.InteropWrapper.DeleteMonitor(null, null, "FenmeNo Kiaro 200 Language Monitor");
				Utility.RestartSpooler();
				Utility.DeleteFile(langMonDll);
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
				return false;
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
}
