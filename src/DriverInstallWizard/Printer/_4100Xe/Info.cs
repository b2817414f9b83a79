/*
 * Derives the RENMEVAN-4100 Xe install state (full, partial or legacy) and the names of installed
 * parts from the two components, and uninstalls them in reverse array order.
 */
using System;
using System.Linq;
using DriverInstallWizard.InstallUI;
using DriverInstallWizard.InstallUI.Pages;
using DriverInstallWizard.InstallUI.States;
using Solid.State;

namespace DriverInstallWizard.Printer._4100Xe
{
    class Info : Printer.Info
    {
        internal const string _modelName = "RENMEVAN-4100 Xe";

        /// <summary>
        /// Order matters: Uninstall walks this array in reverse, removing printers, then the
        /// driver.
        /// </summary>
        protected static Component[] components =
        {
            new Components.Driver(),
            new Components.Printers(),
        };


        public bool IsFullInstall()
        {
            return components.Where(comp => comp.NeededForFullInstall()).All(comp => comp.IsInstalled());
        }

        public bool IsPartialInstall()
        {
            // Full and partial exclude each other, so a full install is never also reported as
            // partial.
            return !IsFullInstall() && components.Where(comp => comp.CountsTowardsPartialInstall()).Any(comp => comp.IsInstalled());
        }

        public bool AreLegacyComponentsInstalled()
        {
            // Any on an empty selection is false, so if no component counts as legacy, this
            // returns false.
            return components.Where(comp => comp.CountsTowardsLegacyInstall()).Any(comp => comp.IsInstalled());
        }

        public string[] InstalledComponentNames()
        {
            return components.Where(comp => comp.IsInstalled()).Select(comp => comp.Name).ToArray();
        }

        public bool Uninstall()
        {
            foreach (var comp in components.Reverse())
            {
                comp.Uninstall();
            }

            // Component return values are ignored and the state is queried again; when the first
            // IsFullInstall call is false, IsPartialInstall calls it a second time.
            return !IsFullInstall() && !IsPartialInstall();
        }
    }
}
