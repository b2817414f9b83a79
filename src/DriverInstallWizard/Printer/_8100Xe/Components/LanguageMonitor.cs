/*
 * Tracks the model's language monitor DLL in the system folder. The component counts as installed
 * only while that file exists. Uninstall removes the monitor from the spooler between spooler
 * restarts and then deletes the DLL.
 */
using System;
using System.Text;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;
using DriverInstallWizard.Interop;


namespace DriverInstallWizard.Printer._8100Xe.Components
{
    class LanguageMonitor : Component
    {
        private const int CSIDL_SYSTEM = 0x25;

        protected string langMonDll;

        protected string _name;

        public LanguageMonitor()
        {
            _name = "RENMEVAN-8100 Xe Language Monitor";

            // The system folder path is resolved once, in the constructor, using a 255-character
            // buffer, and langMonDll holds the full DLL path from then on.
            StringBuilder pszPath = new StringBuilder(255);
            InteropWrapper.SHGetSpecialFolderPath(IntPtr.Zero, pszPath, CSIDL_SYSTEM, 0);
            string strNewPath = pszPath.ToString();
            langMonDll = strNewPath + "\\renmevan8mon.dll";
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsInstalled()
        {
            return File.Exists(langMonDll);
        }

        /// <summary>
        /// Deleting the DLL comes after the monitor is removed and the spooler restarted. The
        /// return value is true if the file still exists.
        /// </summary>
        public bool Uninstall()
        {
            Utility.RestartSpooler();
            InteropWrapper.DeleteMonitor(null, null, "RENMEVAN 8100Xe Language Monitor");
            Utility.RestartSpooler();
            Utility.DeleteFile(langMonDll);
            return IsInstalled();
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
