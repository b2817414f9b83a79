using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace DriverInstallWizard.Printer.QL111.Components
{
	/// <summary>
	/// Port Monitor component
	/// </summary>
	internal class PortMonitor : DriverInstallWizard.Printer.Component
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
			_name = "FenmeNo QL-111 Port Monitor";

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

			// Remove any existing FenmeNo QL-111 ports
			string[] portNames = Interop.InteropWrapper.GetCftPorts().Select(port => port.pPortName).Where(name => compare.IsPrefix(name, "QL-111_")).ToArray();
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
}
