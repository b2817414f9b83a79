/*
 * Defines four components of one printer model: the port monitor, the driver, the printer queues
 * and the shared media tool. Each detects itself through the registry, WMI or system files, and
 * each removes itself. Every Uninstall ends by calling its own IsInstalled, so true means
 * something remains. They share the model name constant from the model's Info class, which the WMI
 * queries and registry paths are built from. The spooler is restarted around driver and monitor
 * removal.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using DriverInstallWizard.Interop;

namespace DriverInstallWizard.Printer.Kiaro.Components
{
    /// <summary>
    /// The driver counts towards both full and partial installs and never towards legacy ones.
    /// Detection and removal cover both the plain model name and the model name with " D" appended.
    /// </summary>
    class Driver : Component
    {
        /// <summary>
        /// Passed to DeletePrinterDriverEx so that driver files no longer used by any driver go
        /// with the driver.
        /// </summary>
        private const int DPD_DELETE_UNUSED_FILES = 0x00000001;
        /// <summary>
        /// Passed to DriverPackageUninstall so that the package's files are deleted as well.
        /// </summary>
        private const int DRIVER_PACKAGE_DELETE_FILES = 0x00000020;

        protected String _name;

        public Driver()
        {
            _name = "FenmeNo Kiaro! Driver";
        }

        public String Name { get { return _name; } }

        /// <summary>
        /// Reports installed as soon as an INF path is recorded in the registry. Otherwise a WMI
        /// query for a driver under either name decides.
        /// </summary>
        public Boolean IsInstalled()
        {
            String keyName = "SOFTWARE\\\\FenmeNo Systems\\\\FenmeNo Kiaro";
            String infPath = Utility.GetInfPath(keyName);
            if (infPath != "")
                return true;

            // Both the base model name and the name with the " D" suffix are matched; this model
            // has a space before the D. WMI names a driver "name,version,environment".
            String query = string.Format("SELECT * FROM Win32_PrinterDriver WHERE Name LIKE '{0},%' OR Name LIKE '{1},%'",
                Kiaro.Info._modelName, Kiaro.Info._modelName + " D");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection queryCollection = searcher.Get();

            return (queryCollection.Count > 0);
        }

        /// <summary>
        /// Removal runs in this order: the spooler drivers for both environments and both names,
        /// then the driver package found through the recorded INF path, then the OEM INF, then the
        /// recorded values. The spooler is restarted before the first deletions and again before
        /// the OEM INF is removed. The result comes from IsInstalled, so true means a recorded path
        /// or a WMI driver entry is still there.
        /// </summary>
        public Boolean Uninstall()
        {
            Utility.RestartSpooler();

            // Delete driver for both WMI architecture names
            InteropWrapper.DeletePrinterDriverEx("", "Windows NT x86", Kiaro.Info._modelName, DPD_DELETE_UNUSED_FILES, 0);
            InteropWrapper.DeletePrinterDriverEx("", "Windows x64", Kiaro.Info._modelName, DPD_DELETE_UNUSED_FILES, 0);
            InteropWrapper.DeletePrinterDriverEx("", "Windows NT x86", Kiaro.Info._modelName + " D", DPD_DELETE_UNUSED_FILES, 0);
            InteropWrapper.DeletePrinterDriverEx("", "Windows x64", Kiaro.Info._modelName + " D", DPD_DELETE_UNUSED_FILES, 0);

            String keyName = "SOFTWARE\\\\FenmeNo Systems\\\\FenmeNo Kiaro";
            String infPath = Utility.GetInfPath(keyName);

            // With no recorded INF path, the package step is skipped and only the other removals
            // run.
            if (infPath != "")
            {
                Boolean needReboot;
                InteropWrapper.DriverPackageUninstall(infPath, DRIVER_PACKAGE_DELETE_FILES, IntPtr.Zero, out needReboot);
            }

            Utility.RestartSpooler();
            InteropWrapper.UninstallOEMInf(Kiaro.Info._modelName);
            // Removes the INFPath and Version values that the installer records. The key itself
            // stays.
            DeleteRegistryKey("SOFTWARE\\FenmeNo Systems\\" + Kiaro.Info._modelName, "INFPath");
            DeleteRegistryKey("SOFTWARE\\FenmeNo Systems\\" + Kiaro.Info._modelName, "Version");

            return IsInstalled();
        }

        /// <summary>
        /// Deletes one value, not a key, under HKLM. Returns true when the key or the value is
        /// absent. After a deletion, it returns true only when a re-read finds the value gone.
        /// </summary>
        protected virtual Boolean DeleteRegistryKey(String keyName, String valName)
        {
            Boolean result = true;

            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(keyName, true))
            {
                if (regKey != null)
                {
                    if (regKey.GetValue(valName) != null)
                    {
                        regKey.DeleteValue(valName);
                        result = regKey.GetValue(valName) == null;
                    }
                }
            }
            return result;
        }

        public Boolean NeededForFullInstall()
        {
            return true;
        }

        public Boolean CountsTowardsPartialInstall()
        {
            return true;
        }

        public Boolean CountsTowardsLegacyInstall()
        {
            return false;
        }
    }
}

namespace DriverInstallWizard.Printer.Kiaro.Components
{
    /// <summary>
    /// Needed for a full install, but never counts towards a partial or legacy one. A model whose
    /// only installed part is the media tool is therefore neither full nor partial.
    /// </summary>
    class Media : Component
    {
        protected String _name;

        public Media()
        {
            _name = "FenmeNo Media";
        }

        public String Name { get { return _name; } }

        /// <summary>
        /// A missing key, or an absent or empty Version value, gives false. Only a non-empty
        /// Version counts as installed.
        /// </summary>
        public Boolean IsInstalled()
        {
            // A missing key means no media.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\FenmeNo Systems\\FenmeNo Media");
            if (regKey == null)
                return false;

            String verStr = (String)regKey.GetValue("Version", "");
            regKey.Close();

            if (verStr == "")
                return false;

            return true;
        }

        /// <summary>
        /// Sets MediaProfiles to "0" under the model's key, then runs the shared media tool with
        /// its uninstall switches. The installer's PostInstall sets the same value to "1". The tool
        /// is found one level above the program folder, in the shared folder.
        /// </summary>
        public Boolean Uninstall()
        {
            String path = Path.GetDirectoryName(Application.ExecutablePath) + "\\";

            RegistryKey regKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\FenmeNo Systems\\" + Kiaro.Info._modelName);
            regKey.SetValue("MediaProfiles", "0");
            regKey.Close();

            String mediaApp = path + @"..\shared\FenmeNoMedia.exe";
            Utility.RunCommand(mediaApp, "+driver +uninstall");

            return IsInstalled();
        }

        public Boolean NeededForFullInstall()
        {
            return true;
        }

        public Boolean CountsTowardsPartialInstall()
        {
            return false;
        }

        public Boolean CountsTowardsLegacyInstall()
        {
            return false;
        }
    }
}

namespace DriverInstallWizard.Printer.Kiaro.Components
{
    /// <summary>
    /// The DLL paths are fixed once, in the constructor, from the system folder. On a 64-bit OS one
    /// extra 32-bit copy goes to the 32-bit system folder; otherwise that path is null. The monitor
    /// never counts towards a full, partial or legacy install, so on its own it never makes a model
    /// look installed.
    /// </summary>
    class PortMonitor : Component
    {
        private const int CSIDL_SYSTEM = 0x0025;
        private const int CSIDL_SYSTEMX86 = 0x0029;

        protected String _name;
        protected String nwif;
        protected String nwmon;
        protected String nwmui;
        protected String nwmres;
        protected String nwif32;
        
        public PortMonitor()
        {
            _name = "FenmeNo Kiaro! Port Monitor";

            StringBuilder sb = new StringBuilder(255);
            InteropWrapper.SHGetSpecialFolderPath(IntPtr.Zero, sb, CSIDL_SYSTEM, 0);
            String systemPath = sb.ToString();
            nwif = systemPath + "\\cftnwif_ql.dll";
            nwmon = systemPath + "\\cftnwmon_ql.dll";
            nwmui = systemPath + "\\cftnwmui_ql.dll";
            nwmres = systemPath + "\\cftnwmuires_us_ql.dll";
            if (Utility.Is64BitOS())
            {
                // The same buffer is reused, and this call overwrites it with the 32-bit system
                // folder.
                InteropWrapper.SHGetSpecialFolderPath(IntPtr.Zero, sb, CSIDL_SYSTEMX86, 0);
                nwif32 = sb.ToString() + "\\cftnwif_ql.dll";
            }
            else
                nwif32 = null;
        }

        public String Name { get { return _name; } }

        /// <summary>
        /// True only when all four DLLs in the system folder exist. The 32-bit copy is not checked.
        /// </summary>
        public Boolean IsInstalled()
        {
            Boolean installed = true;

            installed = File.Exists(nwif) ? installed : false;
            installed = File.Exists(nwmon) ? installed : false;
            installed = File.Exists(nwmui) ? installed : false;
            installed = File.Exists(nwmres) ? installed : false;

            return installed;
        }

        /// <summary>
        /// Returns at once when already installed. Otherwise it copies each DLL from the program
        /// folder and reports IsInstalled afterwards.
        /// </summary>
        public Boolean Install()
        {
            if (IsInstalled())
                return true;

            String path = Path.GetDirectoryName(Application.ExecutablePath);
            String fileSrc = path + "\\cftnwif_ql.dll";
            String monSrc = path + "\\cftnwmon_ql.dll";
            String muiSrc = path + "\\cftnwmui_ql.dll";
            String resSrc = path + "\\cftnwmuires_us_ql.dll";
            // This is the source for the 32-bit copy, taken from the sibling 32-bit folder.
            String nwif32Src = path + "\\..\\32-bit\\cftnwif_ql.dll";

            Utility.CopyFile(fileSrc, nwif);
            Utility.CopyFile(monSrc, nwmon);
            Utility.CopyFile(muiSrc, nwmui);
            Utility.CopyFile(resSrc, nwmres);
            Utility.CopyFile(nwif32Src, nwif32);

            return IsInstalled();
        }

        /// <summary>
        /// Only ports with the "Kiaro_" prefix are removed. If ports from other models remain,
        /// the shared monitor and its files are kept and true is returned.
        /// </summary>
        public Boolean Uninstall()
        {
            // The prefix test uses the invariant culture with default options, so it is
            // case-sensitive. For example, a port named "kiaro_1" is left in place.
            CompareInfo compare = CultureInfo.InvariantCulture.CompareInfo;

            // Find any remaining Network Port Monitor ports
            var ports = InteropWrapper.GetCftPorts()
                .Select(port => port.pPortName)
                .Where(name => compare.IsPrefix(name, "Kiaro_"))
                .ToArray();

            // Delete those ports
            foreach (String name in ports)
                InteropWrapper.DeleteCftPort(name);

            // Check for any remaining ports given to other major models.
            if (InteropWrapper.GetCftPorts().Length > 0)
                return true; // Can't uninstall monitor.

            // Can completely uninstall monitor.
            InteropWrapper.DeleteMonitor(null, null, "FenmeNo Kiaro (RENMEVAN) Network Port");

            // Restarted after the monitor is deleted and before its DLLs are removed.
            Utility.RestartSpooler();

            Utility.DeleteFile(nwif);
            Utility.DeleteFile(nwmon);
            Utility.DeleteFile(nwmui);
            Utility.DeleteFile(nwmres);
            Utility.DeleteFile(nwif32);

            // True here means at least one of the four system-folder DLLs survived the deletions.
            return IsInstalled();
        }

        public Boolean NeededForFullInstall()
        {
            return false;
        }

        public Boolean CountsTowardsPartialInstall()
        {
            return false;
        }

        public Boolean CountsTowardsLegacyInstall()
        {
            return false;
        }
    }
}

namespace DriverInstallWizard.Printer.Kiaro.Components
{
    /// <summary>
    /// Counts towards a partial install only. A printer queue left behind without the driver still
    /// makes the model partially installed.
    /// </summary>
    class Printers : Component
    {
        protected String _name;

        public Printers()
        {
            _name = "FenmeNo Kiaro! Printers";
        }

        public String Name { get { return _name; } }

        public Boolean IsInstalled()
        {
            // The leading % matches any prefix, so any printer whose driver name ends in the model
            // name, or in the model name plus " D", is found.
            String query = string.Format("Select Name from Win32_Printer Where DriverName Like '%{0}' or DriverName Like '%{1}'",
                Kiaro.Info._modelName, Kiaro.Info._modelName + " D");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection queryCollection = searcher.Get();

            return (queryCollection.Count > 0);
        }

        /// <summary>
        /// Each matching queue is deleted through PrintUIEntry /dl /n, with one process started per
        /// printer.
        /// </summary>
        public Boolean Uninstall()
        {
            String query = string.Format("Select Name from Win32_Printer Where DriverName Like '%{0}' or DriverName Like '%{1}'",
                Kiaro.Info._modelName, Kiaro.Info._modelName + " D");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection queryCollection = searcher.Get();

            foreach (ManagementObject queryObject in queryCollection)
            {
                String fileName = "rundll32";
                String args = "";
                args += "printui.dll,PrintUIEntry /dl ";
                // Double quotes in the name are escaped with a backslash so the name stays one
                // quoted argument. For example, Lab "A" becomes Lab \"A\".
                String printerName = Convert.ToString(queryObject["Name"]).Replace("\"", "\\\"");
                args = args + "/n \"" + printerName + "\" ";
                Utility.RunCommand(fileName, args);
            }

            // Any queue that survives deletion keeps the result true.
            return IsInstalled();
        }

        public Boolean NeededForFullInstall()
        {
            return false;
        }

        public Boolean CountsTowardsPartialInstall()
        {
            return true;
        }

        public Boolean CountsTowardsLegacyInstall()
        {
            return false;
        }
    }
}
