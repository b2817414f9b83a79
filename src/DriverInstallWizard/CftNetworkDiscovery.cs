using System;
using DriverInstallWizard.Interop;

namespace DriverInstallWizard
{
    // this class encapsulates all the CFT specific Network discovery data and operations
    public class CftNetworkDiscovery
    {
        #region Cft Printers Discovered
        /// <summary>
        /// Holds one entry per discovered printer; every method below indexes it with
        /// iDiscoveryListSelectedIndex, so it must be filled before any of them is called.
        /// </summary>
        public InteropWrapper.DISCOVERY_INFO_LIST[] arrDiscoveredKiaroPrinters;
        #endregion

        #region NetworkSettings

        public InteropWrapper.LANPARAM lanParams;

        // index of the discovered printer, selected by the user, by default the first one on the list
        public int iDiscoveryListSelectedIndex=0;

        public void AdjustEthernetSettings(bool useIP)
        {
            // Only pushes settings to the printer when DHCP, IP, netmask or gateway differ from
            // what discovery reported; identical settings cause no call.
            if (arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di.dwDHCP != lanParams.dwDHCP ||
                arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di.dwIPAddress != lanParams.dwIPAddress ||
                arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di.dwNetmask != lanParams.dwNetmask ||
                arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di.dwDefaultGW != lanParams.dwDefaultGW)
            {
                // set lan
                InteropWrapper.SetupKiaroLan(arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di, lanParams, useIP);
                // copy updated LAN information back to discovery info structure
                arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di.dwDHCP = lanParams.dwDHCP;
                // Keeping the discovery entry in sync means a second call with unchanged lanParams
                // does nothing, and the port name built later reflects the new address.
                arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di.dwIPAddress = lanParams.dwIPAddress;
                arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di.dwNetmask = lanParams.dwNetmask;
                arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di.dwDefaultGW = lanParams.dwDefaultGW;
            }
        }
        #endregion

        public string CreateEthernetPortKiaro(string portPrefix)
        {
            var curDisc = arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di;
            // The port name is the caller's prefix followed by a string derived from the selected
            // printer's discovery info.
            var portName = portPrefix + InteropWrapper.MakeAPortStringFromDiscoveryInfo(curDisc);
            //adding port to printer
            InteropWrapper.AddCFTPort(ref arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di, portName);
            return portName;
        }

        // returns the model name of the discovered printer for which the discovery list index is set
        public string GetModelName()
        {
            var ch = new char[] { '\0' };
            var curDisc = arrDiscoveredKiaroPrinters[iDiscoveryListSelectedIndex].di;
            // cMDL is a fixed char buffer padded with NUL characters; trimming them gives the bare
            // model name.
            return (new string(curDisc.cMDL)).Trim(ch);
        }
    }
}
