/*
 * Tracks and removes print queues that use the Vivo Touch driver, found through WMI's
 * Win32_Printer class. IsInstalled and Uninstall run the same query, and Uninstall deletes each
 * match through printui and then reruns IsInstalled, so its result reports whether any queue is
 * left.
 */
using System;
using System.Management;


namespace DriverInstallWizard.Printer.VivoTouch.Components
{
    class Printers : Component
    {
        protected string _name;

        public Printers()
        {
            _name = "FenmeNo Vivo! Touch Printers";
        }

        public string Name
        {
            get { return _name; }
        }

        public bool IsInstalled()
        {
            // The leading % makes this a suffix test on the driver name: a driver named "FenmeNo
            // Vivo Touch" matches, but "FenmeNo Vivo TouchD" does not.
            string strQuery = string.Format("Select Name from Win32_Printer Where DriverName Like '%{0}'", Info._modelName);
            ManagementObjectSearcher mqs = new ManagementObjectSearcher(strQuery);
            ManagementObjectCollection mqrs = mqs.Get();

            return mqrs.Count > 0;
        }

        public bool Uninstall()
        {
            string strQuery = string.Format("Select Name from Win32_Printer Where DriverName Like '%{0}'", Info._modelName);
            ManagementObjectSearcher mqs = new ManagementObjectSearcher(strQuery);
            ManagementObjectCollection mqrs = mqs.Get();

            foreach (ManagementObject mq in mqrs)
            {
                string fileName = "rundll32";
                string args = "";
                args += "printui.dll,PrintUIEntry /dl ";
                // Double quotes inside the queue name are backslash-escaped before the name is
                // wrapped in quotes for the /n option.
                args += "/n \"" + Convert.ToString(mq["Name"]).Replace("\"", "\\\"") + "\" ";
                Utility.RunCommand(fileName, args);
            }

            // True means at least one matching queue is still present after the deletions.
            return IsInstalled();
        }

        /// <summary>
        /// Not needed for a full install, so the driver alone counts as full.
        /// </summary>
        public bool NeededForFullInstall()
        {
            return false;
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
