/*
 * Detects and removes the RENMEVAN-4100 Xe printer driver. A recorded INF path in the registry or
 * a WMI driver entry counts as installed. Removal deletes the spooler entries for both
 * architectures, uninstalls the recorded package and the OEM INF, and then clears the registry
 * values.
 */
using System;
using System.Management;
using System.Security.Principal;
using System.Security.AccessControl;
using DriverInstallWizard.Interop;
using Microsoft.Win32;


namespace DriverInstallWizard.Printer._4100Xe.Components
{
    class Driver : Component
    {
        /// <summary>
        /// Flag for DeletePrinterDriverEx that also removes the driver's files when nothing else
        /// uses them.
        /// </summary>
        private const int DPD_DELETE_UNUSED_FILES = 1;

        protected string _name;

        public Driver()
        {
            _name = "RENMEVAN-4100 Xe Driver";
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsInstalled()
        {
            // Installed when an INF path is recorded, or when WMI lists a driver of the model, which
            // it names "name,version,environment".
            string strKeyPath = "SOFTWARE\\\\FenmeNo Systems\\\\RENMEVAN-4100 Xe";
            if (Utility.GetInfPath(strKeyPath) != "") return true;

            // This is a prefix match up to the comma: "RENMEVAN-4100 Xe,3,Windows x64" matches,
            // while a driver named "RENMEVAN-4100 XeD" would not.
            string strQuery = string.Format("SELECT * FROM Win32_PrinterDriver WHERE Name LIKE '{0},%'", Info._modelName);
            ManagementObjectSearcher mqs = new ManagementObjectSearcher(strQuery);
            ManagementObjectCollection mqrs = mqs.Get();

            return mqrs.Count > 0;
        }

        /// <summary>
        /// Removes Driver via-
        ///     : System calls
        ///     : Win32 registry api calls
        /// </summary>
        /// <returns>success or failure of driver removal</returns>
        public bool Uninstall()
        {
            Utility.RestartSpooler();
            // Both the x86 and the x64 environments are tried whatever the OS bitness, and neither
            // result is checked.
            InteropWrapper.DeletePrinterDriverEx("", "Windows NT x86", Info._modelName, DPD_DELETE_UNUSED_FILES, 0);
            InteropWrapper.DeletePrinterDriverEx("", "Windows x64", Info._modelName, DPD_DELETE_UNUSED_FILES, 0);
            string strKeyPath = "SOFTWARE\\\\FenmeNo Systems\\\\RENMEVAN-4100 Xe";
            string strInfPath;
            // INFPath has to be read here, before DeleteRegistryKey removes it below; when no path
            // was recorded, the package uninstall is skipped.
            if ((strInfPath = Utility.GetInfPath(strKeyPath)) != "")
            {
                bool needReboot;
                InteropWrapper.DriverPackageUninstall(strInfPath, InteropWrapper.DRIVER_PACKAGE_DELETE_FILES, IntPtr.Zero, out needReboot);
            }
            Utility.RestartSpooler();

            InteropWrapper.UninstallOEMInf(Info._modelName);

            // These single-backslash names reach the same key as the doubled form above once
            // GetInfPath collapses it. Clearing INFPath last also turns off IsInstalled's registry
            // check.
            DeleteRegistryKey("SOFTWARE\\FenmeNo Systems\\" + Info._modelName, "INFPath");
            DeleteRegistryKey("SOFTWARE\\FenmeNo Systems\\" + Info._modelName, "Version");

            return IsInstalled();
        }

        /// <summary>
        /// Deletes only the named value and keeps the key. Returns true when the key or value is
        /// already absent; otherwise it reads the value again to confirm it is gone. Uninstall
        /// ignores the result.
        /// </summary>
        protected virtual bool DeleteRegistryKey(string keyName, string valName)
        {
            var success = true;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName, true))
            {
                if (key != null && key.GetValue(valName) != null)
                {
                    key.DeleteValue(valName);
                    success = key.GetValue(valName) == null;
                }
            }
            return success;
        }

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
