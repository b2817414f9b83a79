/*
 * Detects and removes one printer driver. IsInstalled first looks for an INF path recorded in the
 * registry and then falls back to a WMI query over installed printer drivers. Uninstall removes
 * the driver, its driver package and its registry values, then calls IsInstalled again to report
 * the result. The three flag methods report that this driver counts for full and partial installs
 * but not for legacy ones.
 */
using System;
using Microsoft.Win32;
using System.Management;
using DriverInstallWizard.Interop;

namespace DriverInstallWizard.Printer.VivoTouch.Components
{
    class Driver: Component
    {
        private const int DPD_DELETE_UNUSED_FILES = 1;
        private const int DRIVER_PACKAGE_DELETE_FILES = 0x20;

        protected string _name;

        public Driver()
        {
            this._name = "FenmeNo Vivo! Touch Driver";
        }

        public string Name
        {
            get { return this._name; }
        }

        public bool IsInstalled()
        {
            // first check for FenmeNo Systems Registry Keys
            string subKeyName = "SOFTWARE\\\\" + "FenmeNo Systems\\\\" + "FenmeNo Vivo Touch";
            // An empty string from GetInfPath means no INF path is recorded under this key.
            if (Utility.GetInfPath(subKeyName) != "")
                return true;
            // if registry keys are not found then check for Vendor Provided Drivers
            string vendorIsInstalued = string.Format("SELECT * FROM Win32_PrinterDriver WHERE Name LIKE '%{0}%'", "FenmeNo Vivo Touch");
            using (ManagementObjectSearcher query = new ManagementObjectSearcher(vendorIsInstalued))
            using (ManagementObjectCollection queryResults = query.Get())
                return queryResults.Count > 0;
        }

        /// <summary>
        /// Returns IsInstalled after cleanup, so true means the driver is still detected and false
        /// means removal succeeded.
        /// </summary>
        public bool Uninstall()
        {
            Utility.RestartSpooler();
            // Deletion is attempted for both the 32-bit and 64-bit driver environments whatever
            // the OS bitness, between two spooler restarts.
            InteropWrapper.DeletePrinterDriverEx("", "Windows NT x86", "FenmeNo Vivo Touch", DPD_DELETE_UNUSED_FILES, 0);
            InteropWrapper.DeletePrinterDriverEx("", "Windows x64", "FenmeNo Vivo Touch", DPD_DELETE_UNUSED_FILES, 0);
            string infPath;
            string subKeyName = "SOFTWARE\\\\" + "FenmeNo Systems\\\\" + "FenmeNo Vivo Touch";
            // The package is uninstalled only when the registry still holds its INF path.
            if ((infPath = Utility.GetInfPath(subKeyName)) != "")
            {
                bool needReboot;
                InteropWrapper.DriverPackageUninstall(infPath, DRIVER_PACKAGE_DELETE_FILES, IntPtr.Zero, out needReboot);
            }
            Utility.RestartSpooler();
            InteropWrapper.UninstallOEMInf("FenmeNo Vivo Touch");
            // The registry values are deleted last, after the INF path they hold has been used
            // above.
            this.DeleteRegistryKey("SOFTWARE\\" + "FenmeNo Systems\\" + "FenmeNo Vivo Touch", "INFPath");
            this.DeleteRegistryKey("SOFTWARE\\" + "FenmeNo Systems\\" + "FenmeNo Vivo Touch", "Version");
            return this.IsInstalled();
        }

        /// <summary>
        /// Returns true when the key or the value is missing, and false only if the value still
        /// exists after DeleteValue; the key is opened writable so the delete is allowed.
        /// </summary>
        protected virtual Boolean DeleteRegistryKey(String keyName, string valName)
        {
            Boolean success = true;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName, true))
            {
                if (key != null)
                {
                    if (key.GetValue(valName) != null)
                    {
                        key.DeleteValue(valName);
                        success = key.GetValue(valName) == null;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// These three answers are fixed for this component: it counts for full and partial
        /// installs, and not for legacy installs.
        /// </summary>
        public bool NeededForFullInstall()
        {
            return true;
        }

        public bool CountsTowardsPartialInstall()
        {
            return true;
        }

        public bool CountsTowardsLegacyInstall()
        {
            return false;
        }
    }
}
