/*
 * Judges install state for a second model by filtering its five-component static array on each
 * component's flags, and removes the model by uninstalling every component. It also exposes a
 * display name and a direct check for printer queues.
 */
using System;
using System.Linq;

namespace DriverInstallWizard.Printer.Kiaro50
{
    class Info : DriverInstallWizard.Printer.Info
    {
        internal const String _modelName = "FenmeNo Kiaro 50";
        internal const String _displayName = "FenmeNo Kiaro! 50";

        /// <summary>
        /// Reverse order removes Media first, then Utilities, Printers and Driver, and finally
        /// PortMonitor.
        /// </summary>
        static protected Component[] components = new Component[]
        {
            new Printer.Kiaro50.Components.PortMonitor(),
            new Printer.Kiaro50.Components.Driver(),
            new Printer.Kiaro50.Components.Printers(),
            new Printer.Kiaro50.Components.Utilities(),
            new Printer.Kiaro50.Components.Media(),
        };

        public String DisplayName
        {
            get { return _displayName; }
        }

        public Boolean IsFullInstall()
        {
            return components.Where(comp => comp.NeededForFullInstall()).All(comp => comp.IsInstalled());
        }

        public Boolean IsPartialInstall()
        {
            // When the install is full, this returns false without checking the partial
            // components.
            if (!IsFullInstall())
                return components.Where(comp => comp.CountsTowardsPartialInstall()).Any(comp => comp.IsInstalled());
            else
                return false;
        }

        public Boolean AreLegacyComponentsInstalled()
        {
            return components.Where(comp => comp.CountsTowardsLegacyInstall()).Any(comp => comp.IsInstalled());
        }

        public String[] InstalledComponentNames()
        {
            return components.Where(comp => comp.IsInstalled()).Select(comp => comp.Name).ToArray();
        }

        public Boolean Uninstall()
        {
            foreach (Component comp in components.Reverse())
            {
                comp.Uninstall();
            }

            // The component results are ignored, and the answer is recomputed from the full and
            // partial checks.
            if (IsFullInstall() == false && IsPartialInstall() == false)
                return true;

            return false;
        }

        /// <summary>
        /// Builds a new Printers component instead of using the array entry. It reports only
        /// whether printer queues for this model exist.
        /// </summary>
        public Boolean PrintersInstalled()
        {
            Component comp = new Printer.Kiaro50.Components.Printers();
            return comp.IsInstalled();
        }
    }
}
