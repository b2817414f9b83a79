/*
 * Wraps Win32 spooler, SetupAPI and DIFxAPI calls, plus a network-device DLL, behind static
 * methods that install and remove printer drivers, INF packages, TCP/IP and device ports, and that
 * discover and configure LAN devices. Port and driver listings use a two-call pattern: a size
 * probe that must fail, then a filled unmanaged buffer that is walked record by record. Ethernet
 * port creation and deletion open the standard TCP/IP port monitor and send it a marshaled request
 * block through XcvDataW. Scan runs two discovery levels and joins their records on the last three
 * MAC bytes. The conversion helpers turn discovery fields into display strings and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms; 
using System.IO;
using System.ComponentModel;


namespace DriverInstallWizard.Interop
{
    /// <summary>
    /// Every member is static and the class holds only constants, so no state is shared between
    /// calls.
    /// </summary>
    public class InteropWrapper
    {
        #region Win32 API Declarations
        #region prgs/port/spool
        /// <summary>
        /// Returns false on failure; SetLastError lets the caller read the Win32 error through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        /// <summary>
        /// With CharSet.Auto and LPTStr the three strings are marshaled as UTF-16. Both flag values
        /// are forwarded unchanged to the spooler.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DeletePrinterDriverEx(
            [MarshalAs(UnmanagedType.LPTStr)]string serverName,
            [MarshalAs(UnmanagedType.LPTStr)]string environment,
            [MarshalAs(UnmanagedType.LPTStr)]string driverName,
            int deleteFlag,
            int versionFlag);

        /// <summary>
        /// Returns the raw Win32 BOOL as an int, so zero means failure and any nonzero value means
        /// success.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DeleteMonitor(string pName, string pEnvironment, string pMonitorName);

        /// <summary>
        /// Folders for SHGetSpecialFolderPath: System32, and the 32-bit system folder on a 64-bit OS.
        /// </summary>
        public const int CSIDL_SYSTEM = 0x25;
        public const int CSIDL_SYSTEMX86 = 0x29;

        /// <summary>
        /// Fills a caller-sized StringBuilder with the folder picked by nFolder, one of the CSIDL
        /// values above. Without SetLastError the Win32 error code is not captured.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, int fCreate);

        /// <summary>
        /// Returns the count of characters copied, or 0 on failure; UninstallOEMInf treats 0 as
        /// "give up".
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetWindowsDirectory(StringBuilder lpBuffer, uint uSize);

        /// <summary>
        /// Removes every OEM INF in the Windows INF folder whose text contains driverName. It then
        /// rescans the folder and returns true only when no INF still contains that text, so
        /// success is judged by the folder's contents and not by the uninstall calls. Returns false
        /// at once if the Windows directory cannot be read.
        /// </summary>
        public static bool UninstallOEMInf(string driverName)
        {
            // A 255-character buffer; the same size is passed as uSize so the API knows how much
            // it may write.
            StringBuilder windowsPath = new StringBuilder(255);
            uint result = GetWindowsDirectory(windowsPath, 255);
            if (result == 0)
                return false;

            // For a Windows folder of C:\Windows this gives C:\Windows\inf.
            string filePath = windowsPath.ToString() + System.IO.Path.DirectorySeparatorChar + "inf";
            string[] files = Directory.GetFiles(filePath, "*.inf");
            foreach (string file in files)
            {
                // Each file is read whole, and Contains is an ordinal, case-sensitive substring
                // test, so driverName must match the INF text exactly.
                string content = File.ReadAllText(file);
                if (content.Contains(driverName))
                {
                    // SetupUninstallOEMInf takes a bare name inside the INF folder, so a path like
                    // C:\Windows\inf\oem12.inf becomes oem12.inf.
                    string infFileName = file.Remove(0, file.LastIndexOf(Path.DirectorySeparatorChar) + 1);//get the file name exclude directory path
                    // The returned bool is not checked; the rescan below decides the result.
                    SetupUninstallOEMInf(infFileName, SetupUOInfFlags.SUOI_FORCEDELETE, IntPtr.Zero);
                }
            }

            // A second listing is taken so that files deleted by the first loop are no longer
            // seen.
            files = Directory.GetFiles(filePath, "*.inf");
            foreach (string file in files)
            {
                string content = File.ReadAllText(file);
                if (content.Contains(driverName))
                {
                    return false;
                }
            }
            // Also reached when no INF matched to begin with, which counts as already uninstalled.
            return true;
        }

        #endregion

#region DIFxAPI (drvinst.dll)
        /// <summary>
        /// DriverPackageUninstall flag that also deletes the package's files.
        /// </summary>
        public const int DRIVER_PACKAGE_DELETE_FILES = 0x20;

        /// <summary>
        /// The package's DIFxAPI32.dll. DriverPackageGetPath fills the caller's pre-padded string
        /// in place, so strings go as UTF-16.
        /// </summary>
        private static class DIFx32
        {
            /// <summary>
            /// Unicode charset gives the UTF-16 strings the package DLL expects; the return value
            /// is the DIFxAPI result code.
            /// </summary>
            [DllImport("DIFxAPI32.dll", CharSet = CharSet.Unicode)]
            public static extern int DriverPackagePreinstall(string DriverPackageInfPath, int Flags);

            [DllImport("DIFxAPI32.dll", CharSet = CharSet.Unicode)]
            public static extern int DriverPackageGetPath(string DriverPackageInfPath, string pDestInfPath, out int pNumOfChars);

            [DllImport("DIFxAPI32.dll", CharSet = CharSet.Unicode)]
            public static extern int DriverPackageUninstall(string DriverPackageInfPath, int Flags, IntPtr pInstallerInfo, out bool pNeedReboot);
        }

        /// <summary>
        /// The package's DIFxAPI64.dll, bound as DIFx32.
        /// </summary>
        private static class DIFx64
        {
            [DllImport("DIFxAPI64.dll", CharSet = CharSet.Unicode)]
            public static extern int DriverPackagePreinstall(string DriverPackageInfPath, int Flags);

            [DllImport("DIFxAPI64.dll", CharSet = CharSet.Unicode)]
            public static extern int DriverPackageGetPath(string DriverPackageInfPath, string pDestInfPath, out int pNumOfChars);

            [DllImport("DIFxAPI64.dll", CharSet = CharSet.Unicode)]
            public static extern int DriverPackageUninstall(string DriverPackageInfPath, int Flags, IntPtr pInstallerInfo, out bool pNeedReboot);
        }

        /// <summary>
        /// IntPtr.Size reflects the running process, not the OS, so a 32-bit process on 64-bit
        /// Windows loads DIFxAPI32.dll. The native result code is returned unchanged.
        /// </summary>
        public static int DriverPackagePreinstall(string infPath, int flags)
        {
            if (IntPtr.Size == 8)
                return DIFx64.DriverPackagePreinstall(infPath, flags);
            return DIFx32.DriverPackagePreinstall(infPath, flags);
        }

        /// <summary>
        /// The caller supplies infoDriverStorePath already padded to the needed length. The native
        /// call writes the driver-store path into it and reports the character count through
        /// infDriverStorePathLength.
        /// </summary>
        public static int DriverPackageGetPath(string infPath, string infoDriverStorePath, out int infDriverStorePathLength)
        {
            if (IntPtr.Size == 8)
                return DIFx64.DriverPackageGetPath(infPath, infoDriverStorePath, out infDriverStorePathLength);
            return DIFx32.DriverPackageGetPath(infPath, infoDriverStorePath, out infDriverStorePathLength);
        }

        /// <summary>
        /// pInstallerInfo is passed through as a raw pointer. pNeedReboot tells the caller whether
        /// removal needs a restart, and the int is the DIFxAPI result code.
        /// </summary>
        public static int DriverPackageUninstall(string infPath, int flags, IntPtr pInstallerInfo, out bool pNeedReboot)
        {
            if (IntPtr.Size == 8)
                return DIFx64.DriverPackageUninstall(infPath, flags, pInstallerInfo, out pNeedReboot);
            return DIFx32.DriverPackageUninstall(infPath, flags, pInstallerInfo, out pNeedReboot);
        }

        /// <summary>
        /// With no CharSet the strings marshal as ANSI. Flags takes SetupUOInfFlags values, and
        /// Reserved is passed as IntPtr.Zero by UninstallOEMInf.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        public static extern bool SetupUninstallOEMInf(string InfFileName, SetupUOInfFlags Flags, IntPtr Reserved);

        /// <summary>
        /// Access bits requested when opening a printer or monitor handle. PrinterAllAccess
        /// evaluates to 0x000F000C.
        /// </summary>
        private enum PrinterAccess
        {
            ServerAdmin = 0x01,
            ServerEnum = 0x02,
            PrinterAdmin = 0x04,
            PrinterUse = 0x08,
            JobAdmin = 0x10,
            JobRead = 0x20,
            StandardRightsRequired = 0x000F0000,
            PrinterAllAccess = (StandardRightsRequired | PrinterAdmin | PrinterUse)
        }

        /// <summary>
        /// Field order matches the native printer-defaults record. The two pointers stay zero, so
        /// only DesiredAccess carries meaning in the calls below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PrinterDefaults
        {
            public IntPtr pDataType;
            public IntPtr pDevMode;
            public PrinterAccess DesiredAccess;
        };

        /// <summary>
        /// Also opens the XcvMonitor pseudo-printer name used by the Ethernet port methods. A
        /// handle obtained here must be released with ClosePrinter.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool OpenPrinter(string printerName, out IntPtr phPrinter, ref PrinterDefaults printerDefaults);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool ClosePrinter(IntPtr phPrinter);

        /// <summary>
        /// Bound explicitly to the W entry point, so pszDataName goes as UTF-16. cbOutputData of 0
        /// means no output buffer is supplied; pdwStatus carries the monitor's own result, separate
        /// from the call's bool.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool XcvDataW(
            IntPtr hXcv,
            string pszDataName,
            IntPtr pInputData,
            uint cbInputData,
            out IntPtr pOutputData,
            uint cbOutputData,
            out uint pcbOutputNeeded,
            out uint pdwStatus
        );

        /// <summary>
        /// Request block for the monitor's AddPort command. Fixed-length strings and the reserved
        /// array are sized by the MAX_* constants at the end of the class, so the marshaled size
        /// depends on them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PortData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = InteropWrapper.MAX_PORTNAME_LEN)]
            public string sztPortName;
            public uint dwVersion;
            public uint dwProtocol;
            public uint cbSize;
            public uint dwReserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = InteropWrapper.MAX_NETWORKNAME_LEN)]
            public string sztHostAddress;	// [in] IP address or DNS name
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = InteropWrapper.MAX_SNMP_COMMUNITY_STR_LEN)]
            public string sztSNMPCommunity;	// [in, optional] Defaults to "public" if not provided
            public uint dwDoubleSpool;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = InteropWrapper.MAX_QUEUENAME_LEN)]
            public string sztQueue;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = InteropWrapper.MAX_IPADDR_STR_LEN)]
            public string sztIPAddress;		// [out] the IP address that sztHostAddress maped
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = InteropWrapper.RESERVED_BYTE_ARRAY_SIZE)]
            public byte[] Reserved;
            public uint dwPortNumber;		// [in] port number
#pragma warning disable 0414
            public uint dwSNMPEnabled;		// Set these to zero
            public uint dwSNMPDevIndex;
#pragma warning restore 0414
        };

        /// <summary>
        /// Request block for the monitor's DeletePort command: a 64-character port name, 98
        /// reserved bytes, then version and reserved words.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DeletePortData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = InteropWrapper.MAX_PORTNAME_LEN)]
            public string sztPortName; // [in] Contains the port name to be deleted.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 98)]
            public byte[] Reserved;    // Must be set to 0 by spooler
            public uint dwVersion;     // [in] To pass any new information to the monitor, change the version by one and add additional information to the end of the structure.
            public uint dwReserved;    // Must be set to 0 
        };

        /// <summary>
        /// Returns false with the required byte count in pcbNeeded when lpbPorts is too small;
        /// GetAllPorts relies on this for its first call.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EnumPorts(string pName, uint level, IntPtr lpbPorts,
            uint cbBuf, ref uint pcbNeeded, ref uint pcReturned);

        /// <summary>
        /// Removes a port by name through the spooler. The server pointer is zero and no owner
        /// window is given.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool DeletePort(IntPtr pName, IntPtr hWnd, string pPortName);

        /// <summary>
        /// The strings are pointers into the buffer EnumPorts fills; PtrToStructure copies them
        /// into managed strings, so the structs stay valid after that buffer is freed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PORT_INFO_2
        {
            [MarshalAs(UnmanagedType.LPTStr)] public string pPortName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pMonitorName;
            [MarshalAs(UnmanagedType.LPTStr)] public string pDescription;
            public PortType fPortType;
            internal uint Reserved;
        }

        /// <summary>
        /// Bit flags, so one port may report several at once, for example Write | Read = 0x3.
        /// </summary>
        [Flags]
        public enum PortType { Write = 0x1, Read = 0x2, Redirected = 0x4, NetAttached = 0x8 }

        /// <summary>
        /// Lists every port on the local machine. Throws Win32Exception for any spooler error and a
        /// plain Exception if the size probe unexpectedly succeeds.
        /// </summary>
        private static PORT_INFO_2[] GetAllPorts()
        {
            UInt32 pcbNeeded = 0;
            UInt32 pcReturned = 0;
            // get size byte we need to alloc
            if (EnumPorts(null, 2, IntPtr.Zero, 0, ref pcbNeeded, ref pcReturned))
                throw new Exception("EnumPorts should fail!");
            // Only this error code is accepted after the probe; any other code stops the method
            // with a Win32Exception.
            int err = Marshal.GetLastWin32Error();
            if (err != 122)
                throw new Win32Exception(err);

            // pcbNeeded holds the byte count reported by the probe; the cast to int assumes it
            // fits.
            IntPtr pBuf = Marshal.AllocHGlobal((int)pcbNeeded);
            // Second call with the real buffer; pcReturned then holds the number of PORT_INFO_2
            // records written.
            if (EnumPorts(null, 2, pBuf, pcbNeeded, ref pcbNeeded, ref pcReturned))
            {
                IntPtr pTemp = pBuf;
                PORT_INFO_2[] list = new PORT_INFO_2[pcReturned];
                for (int I = 0; I < pcReturned; I++)
                {
                    list[I] = (PORT_INFO_2)Marshal.PtrToStructure(pTemp, typeof(PORT_INFO_2));
                    // Records sit back to back at SizeOf(PORT_INFO_2) bytes each, so the pointer
                    // advances by that stride, computed in 64-bit arithmetic.
                    pTemp = (IntPtr)(pTemp.ToInt64() + Marshal.SizeOf(typeof(PORT_INFO_2)));
                }
                // Freed only after all records are copied out, because the string fields point
                // into this buffer.
                Marshal.FreeHGlobal(pBuf);
                return list;
            }
            // The error is read before FreeHGlobal so the free cannot alter the value being
            // reported.
            err = Marshal.GetLastWin32Error();
            Marshal.FreeHGlobal(pBuf);
            throw new Win32Exception(err);
        }

        /// <summary>
        /// Keeps only ports whose monitor name equals one fixed string exactly (ordinal
        /// comparison).
        /// </summary>
        public static PORT_INFO_2[] GetCftPorts()
        {
            return GetAllPorts().Where(port => port.pMonitorName.Equals("FenmeNo Kiaro (RENMEVAN) Network Port")).ToArray();
        }

        /// <summary>
        /// Keeps ports whose name begins with "LPT", such as LPT1 or LPT2.
        /// </summary>
        public static PORT_INFO_2[] GetLptPorts()
        {
            return GetAllPorts().Where(port => port.pPortName.StartsWith("LPT")).ToArray();
        }

        /// <summary>
        /// Shows the Win32 error code in a modal message box before returning false, so this call
        /// blocks until the user closes the box.
        /// </summary>
        public static bool DeleteCftPort(string portName)
        {
            if (!InteropWrapper.DeletePort(IntPtr.Zero, IntPtr.Zero, portName))
            {
                int error = Marshal.GetLastWin32Error();
                MessageBox.Show("fail: " + error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same two-call contract as EnumPorts; level 6 selects the DRIVER_INFO_6 layout.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool EnumPrinterDrivers(string pName, string pEnvironment, uint level,
            IntPtr pDriverInfo, uint cdBuf, ref uint pcbNeeded, ref uint pcRetruned);

        /// <summary>
        /// Field order must match the native level-6 driver record exactly, since records are read
        /// back to back by SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DRIVER_INFO_6
        {
            public UInt32 cVersion;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pEnvironment;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pDriverPath;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pDataFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pConfigFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pHelpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pDependentFiles;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pMonitorName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pDefaultDataType;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszzPreviousNames;
            /// <summary>
            /// FILETIME is two 32-bit halves, placed before the 64-bit version field.
            /// </summary>
            public System.Runtime.InteropServices.ComTypes.FILETIME ftDriverDate;
            public UInt64 dwlDriverVersion;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszMfgName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszOEMUrl;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszHardwareID;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszProvider;
        }

        /// <summary>
        /// Lists installed printer drivers on the local server for the caller's environment (both
        /// names null), using the same probe, allocate, read and free sequence as GetAllPorts.
        /// </summary>
        public static DRIVER_INFO_6[] GetInstalledPrinterDrivers()
        {
            UInt32 pcbNeeded = 0;
            UInt32 pcReturned = 0;
            if (EnumPrinterDrivers(null, null, 6, IntPtr.Zero, 0, ref pcbNeeded, ref pcReturned))
                throw new Exception("EnumPrinters should fail!");
            int err = Marshal.GetLastWin32Error();
            if (err != 122)
            {
                throw new Win32Exception(err);
            }

            IntPtr pBuf = Marshal.AllocHGlobal((int)pcbNeeded);
            if (EnumPrinterDrivers(null, null, 6, pBuf, pcbNeeded, ref pcbNeeded, ref pcReturned))
            {
                DRIVER_INFO_6[] list = new DRIVER_INFO_6[pcReturned];
                // The offset runs as a long so pointer arithmetic also works in a 64-bit process.
                long offset = pBuf.ToInt64();
                Type type = typeof(DRIVER_INFO_6);
                int itemSize = Marshal.SizeOf(type);
                for (int I = 0; I < pcReturned; I++)
                {
                    IntPtr pItem = new IntPtr(offset);
                    list[I] = (DRIVER_INFO_6)Marshal.PtrToStructure(pItem, type);
                    offset += itemSize;
                }
                Marshal.FreeHGlobal(pBuf);
                return list;
            }

            // Read before the free so the reported error is the enumeration's.
            err = Marshal.GetLastWin32Error();
            Marshal.FreeHGlobal(pBuf);
            throw new Win32Exception(err);
        }

        /// <summary>
        /// Asks the standard TCP/IP port monitor to add a port named portName that points at ip,
        /// with the same value used as host and IP address. Returns false if the monitor cannot be
        /// opened, if XcvDataW fails, or if the monitor reports a nonzero status.
        /// </summary>
        public static bool CreateEthernetPrinterPort(string ip, string portName)
        {
            PrinterDefaults defaults = new PrinterDefaults();
            // Adding a port through the monitor handle takes server-administrator access.
            defaults.DesiredAccess = PrinterAccess.ServerAdmin;
            IntPtr portHandle;
            // The leading comma and XcvMonitor prefix open the named port monitor rather than a
            // printer.
            if (!OpenPrinter(",XcvMonitor Standard TCP/IP Port", out portHandle, ref defaults))
                return false;

            PortData portData = new PortData();
            portData.dwVersion = 1;
            portData.dwProtocol = 1;
            portData.dwPortNumber = 9100;
            portData.dwReserved = 0;
            portData.sztPortName = portName;
            portData.sztIPAddress = ip;
            portData.sztHostAddress = ip;
            portData.sztSNMPCommunity = "public";
            portData.dwSNMPEnabled = 0;
            portData.dwSNMPDevIndex = 1;
            // cbSize is measured from the marshaled layout and stored inside the block, so the
            // monitor can check the version and size it received.
            uint cbSize = (uint)Marshal.SizeOf(portData);
            portData.cbSize = cbSize;
            IntPtr pDataBuf = Marshal.AllocHGlobal((int)cbSize);
            // The block is copied into unmanaged memory because XcvDataW takes a raw pointer and
            // byte count.
            Marshal.StructureToPtr(portData, pDataBuf, true);

            IntPtr outData;
            uint cbOutPutNeed;
            uint status;

            try
            {
                // No output buffer is requested (size 0). The monitor's own result comes back in
                // status. The finally block frees the input block and closes the monitor handle on
                // every path.
                if (!XcvDataW(portHandle, "AddPort", pDataBuf, cbSize, out outData, 0, out cbOutPutNeed, out status) || status != 0)
                    return false;
            }
            finally
            {
                Marshal.FreeHGlobal(pDataBuf);
                ClosePrinter(portHandle);
            }

            return true;
        }

        /// <summary>
        /// Asks the same monitor to delete portName. Returns true when the monitor reports success
        /// or this specific error code, and false otherwise.
        /// </summary>
        public static bool DeleteEthernetPrinterPort(string portName)
        {
            PrinterDefaults defaults = new PrinterDefaults();
            defaults.DesiredAccess = PrinterAccess.ServerAdmin;
            IntPtr portHandle;
            if (!OpenPrinter(",XcvMonitor Standard TCP/IP Port", out portHandle, ref defaults))
                return false;

            // Only the name and version are set; Reserved is left for the marshaler to fill.
            DeletePortData portData = new DeletePortData();
            portData.sztPortName = portName;
            portData.dwVersion = 1;
            portData.dwReserved = 0;
            uint cbSize = (uint)Marshal.SizeOf(portData);

            IntPtr pDataBuf = Marshal.AllocHGlobal((int)cbSize);
            Marshal.StructureToPtr(portData, pDataBuf, true);

            IntPtr outData = IntPtr.Zero;
            uint cbOutPutNeed = 0;
            uint status = 0;

            try
            {
                // Win32 failures are read through GetLastWin32Error, which works because XcvDataW
                // is imported with SetLastError.
                if (!XcvDataW(portHandle, "DeletePort", pDataBuf, cbSize, out outData, 0, out cbOutPutNeed, out status))
                {
                    int err = Marshal.GetLastWin32Error();
                    // Treated as success, matching the status check after the finally block.
                    if (err == 1796)
                    {
                        return true;
                    }
                    return false;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pDataBuf);
                ClosePrinter(portHandle);
            }

            // The monitor reports its own result in status, where 1796 also counts as deleted.
            return status == 0 || status == 1796;
        }

        /// <summary>
        /// Discovery entry point: the MAC and IP pointers may be zero, lpDiscoveryInfo points at a
        /// DISCOVERY_INFO_EX, and lpdwReturned receives the number of records found.
        /// </summary>
        [DllImport("cftnwif_ql.dll")]
        private static extern bool CFTDiscoveryLAN(
            IntPtr lpbyMACAddress,
            IntPtr dwIPaddress,
            IntPtr lpDiscoveryInfo,
            int dwDiscoveryInfoSize,
            ref int lpdwReturned);

        /// <summary>
        /// Level-1 discovery record. ANSI marshaling makes each char one byte, so cMDL and the
        /// other text arrays map to fixed byte fields. The int fields hold IPv4 values in the byte
        /// order decoded by GetIPAddressFromDiscoveryInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DISCOVERY_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] byMACaddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] cFWVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[] cMFG;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[] cMDL;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] cDescriptor;
            public int dwDHCP;
            public int dwIPAddress;
            public int dwNetmask;
            public int dwDefaultGW;
        }

        /// <summary>
        /// Level-2 record: the level-1 fields followed by a 12-character serial number, so its
        /// stride is larger than DISCOVERY_INFO's.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct DISCOVERY_INFO_2
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] byMACaddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] cFWVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[] cMFG;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[] cMDL;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] cDescriptor;
            public int dwDHCP;
            public int dwIPAddress;
            public int dwNetmask;
            public int dwDefaultGW;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public char[] cSerialNumber;
        }

        /// <summary>
        /// Request header for CFTDiscoveryLAN. dwDiscoveryInfo selects the record level (1 in
        /// ScanMethod1, 2 in ScanMethod2), and dwDiscoveryInfoSize is the byte size of
        /// lpDiscoveryInfoBuf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DISCOVERY_INFO_EX
        {
            public int dwDiscoveryInfo;
            public IntPtr lpDiscoveryInfoBuf;
            public int dwDiscoveryInfoSize;
            public int dwReserved;
        }

        /// <summary>
        /// Pairs a level-1 record with the serial that Scan found for it, or "N/A" when none
        /// matched.
        /// </summary>
        public struct DISCOVERY_INFO_LIST
        {
            public DISCOVERY_INFO di;
            public string sSerial;
        }


        /// <summary>
        /// Sends lanParams to the device with dInfo's MAC address. When useIP is false the IP
        /// argument is 0 instead of the discovered address. Returns the native call's result.
        /// </summary>
        public static bool SetupKiaroLan(DISCOVERY_INFO dInfo, LANPARAM lanParams, bool useIP)
        {
            bool result;

            int dwIPAddress = (useIP) ? dInfo.dwIPAddress : 0;

            // The MAC bytes are copied into unmanaged memory because the native call takes a raw
            // pointer; the block is freed once the call returns.
            IntPtr lpbyMACAddress = Marshal.AllocHGlobal(dInfo.byMACaddress.Length);
            Marshal.Copy(dInfo.byMACaddress, 0, lpbyMACAddress, dInfo.byMACaddress.Length);

            result = CFTSetParamLAN(lpbyMACAddress, dwIPAddress, ref lanParams);

            Marshal.FreeHGlobal(lpbyMACAddress);

            return result;
        }

        [DllImport("cftnwif_ql.dll", SetLastError = true)]
        private static extern bool CFTSetParamLAN(
            IntPtr lpbyMACAddress,
            int dwIPaddress,
            ref LANPARAM lpLanParam
        );

        /// <summary>
        /// Passes dInfo by reference together with the port name and returns the DLL's int result
        /// unchanged.
        /// </summary>
        [DllImport("CftnwInst.dll")]
        public static extern int AddCFTPort(ref DISCOVERY_INFO dInfo, string strPortName);

        /// <summary>
        /// Parameter block written by CFTSetParamLAN: a 32-byte descriptor, an 8-byte password and
        /// four 32-bit network values in the same encoding as the discovery records.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct LANPARAM
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] cDescriptor;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] byPassword;
            public int dwDHCP;
            public int dwIPAddress;
            public int dwNetmask;
            public int dwDefaultGW;
        }

        /// <summary>
        /// Parses colon-separated hex pairs: "00:1A:2B:3C:4D:5E" gives {0x00, 0x1A, 0x2B, 0x3C,
        /// 0x4D, 0x5E}. With fewer than six parts the remaining bytes stay 0; a part that is not
        /// hex makes Convert.ToByte throw.
        /// </summary>
        public static byte[] ConvertMACAddressToByteArray(string sMACAddress)
        {
            byte[] array = new byte[6];
            string[] split = sMACAddress.Split(':');
            int pos = 0;
            foreach (string item in split)
            {
                array[pos] = Convert.ToByte(item, 16);
                pos++;
            }
            return array;
        }

        public static int ConvertIPAddressToInt(string sIP)
        {
            string _ip = "";
            string[] sSplitIP = sIP.Split('.');

            foreach (string sIPAddress in sSplitIP)
            {
                int x = int.Parse(sIPAddress);
                _ip = _ip.Insert(0, x.ToString("X2"));// HEX address 35.36.37 is 0x23 0x24 0x25
            }

            return Convert.ToInt32(_ip, 16);
        }

        public static int ConvertIPAddressToIntCorrectly(string sIP)
        {
            string _ip = "";
            string[] sSplitIP = sIP.Split('.');

            foreach (string sIPAddress in sSplitIP)
            {
                int x = int.Parse(sIPAddress);
                _ip += x.ToString("X2");// HEX address 35.36.37 is 0x23 0x24 0x25
            }

            return Convert.ToInt32(_ip, 16);
        }

        /// <summary>
        /// Runs level-1 and level-2 discovery with the same filters. Each level-1 record gets the
        /// serial of the level-2 record whose MAC ends in the same three bytes; when several match,
        /// the last one wins. The result keeps only records whose model text equals model or its
        /// "D" variant.
        /// </summary>
        public static DISCOVERY_INFO_LIST[] Scan(string model, string sIPAddress, string sMACAddress)
        {
            DISCOVERY_INFO[] discInfo = ScanMethod1(sIPAddress, sMACAddress);
            DISCOVERY_INFO_2[] discInfo2 = ScanMethod2(sIPAddress, sMACAddress);

            int length = discInfo.Length;

            DISCOVERY_INFO_LIST[] array = new DISCOVERY_INFO_LIST[length];

            // The result array is sized by the level-1 count, so a device seen only at level 2 is
            // dropped.
            for (int i = 0; i < discInfo.Length; i++)
            {
                array[i].di = discInfo[i];
                array[i].sSerial = "N/A";
                for (int j = 0; j < discInfo2.Length; j++)
                {
                    // Only bytes 3 to 5 are compared, so devices are matched on the low half of
                    // their MAC address.
                    if (discInfo2[j].byMACaddress[3] == discInfo[i].byMACaddress[3] &&
                        discInfo2[j].byMACaddress[4] == discInfo[i].byMACaddress[4] &&
                        discInfo2[j].byMACaddress[5] == discInfo[i].byMACaddress[5])
                    {
                        array[i].sSerial = new string(discInfo2[j].cSerialNumber);
                    }
                }
            }

            string modelD;
            // For this one model string the variant has a space before D; every other model gets
            // the D appended directly, so "X" gives "XD".
            if (model == "FenmeNo Kiaro")
            {

                modelD = model + " D";
            }
            else
            {
                modelD = model + "D";
            }
            // string.Compare with no comparison type is culture-sensitive, and the model text is
            // built from the full fixed-length char array.
            IEnumerable<DISCOVERY_INFO_LIST> retList = array.Where(dil => (0 == string.Compare(model, new string(dil.di.cMDL))) || (0 == string.Compare(modelD, new string(dil.di.cMDL))));
            return retList.ToArray();
        }

        /// <summary>
        /// Level-1 discovery, optionally narrowed to one IP and/or one MAC. It retries with a new
        /// buffer while the call succeeds and reports more records than cbarray, then copies
        /// ret_len records out.
        /// </summary>
        private static DISCOVERY_INFO[] ScanMethod1(string sIPAddress, string sMACAddress)
        {

            int ret_len = 0;
            bool result;
            // Initial capacity in records; the first buffer holds five DISCOVERY_INFO entries.
            int cbarray = 5; //start from 5

            IntPtr databuf = IntPtr.Zero;
            IntPtr param = IntPtr.Zero;

            do
            {
                // Only true on a retry: the previous data buffer is freed and cbarray recomputed
                // from ret_len before the new allocation below.
                if (databuf != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(databuf);
                    /*
                    * cbarray millionbyte too small.
                    * Adjustment size of data buffer and try again.
                    */
                    cbarray = ret_len * Marshal.SizeOf(typeof(DISCOVERY_INFO));
                }

                int dwIPAddress = 0;
                IntPtr ipBuffer = IntPtr.Zero;
                // An array of MAX_IPADDR_STR_LEN (16) ints: element 0 holds the address and the
                // rest stay zero, giving a 64-byte block.
                int[] args = new int[MAX_IPADDR_STR_LEN];
                if (sIPAddress != null && sIPAddress != "" && sIPAddress.Length > 7)
                {
                    dwIPAddress = ConvertIPAddressToInt(sIPAddress);
                    args[0] = dwIPAddress;
                    ipBuffer = Marshal.AllocHGlobal(4 * args.Length);
                    Marshal.Copy(args, 0, ipBuffer, args.Length);
                }

                IntPtr macBuffer = IntPtr.Zero;
                // Only the 17-character colon form "xx:xx:xx:xx:xx:xx" is used as a MAC filter;
                // anything else passes a null pointer.
                if (sMACAddress != null && sMACAddress != "" && sMACAddress.Length == 17)
                {
                    byte[] bs = ConvertMACAddressToByteArray(sMACAddress);

                    macBuffer = Marshal.AllocHGlobal(bs.Length);
                    Marshal.Copy(bs, 0, macBuffer, bs.Length);
                }

                // Buffer capacity is cbarray times the record stride, and the same byte count goes
                // into the header so the DLL knows the limit.
                databuf = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DISCOVERY_INFO)) * cbarray);
                DISCOVERY_INFO_EX discInfoEx = new DISCOVERY_INFO_EX();
                discInfoEx.dwDiscoveryInfo = 1;
                discInfoEx.dwDiscoveryInfoSize = Marshal.SizeOf(typeof(DISCOVERY_INFO)) * cbarray;
                discInfoEx.lpDiscoveryInfoBuf = databuf;
                param = Marshal.AllocHGlobal(Marshal.SizeOf(discInfoEx));
                Marshal.StructureToPtr(discInfoEx, param, false);

                // The header's size is passed as the size argument, while the data buffer's
                // capacity travels inside the header.
                result = CFTDiscoveryLAN(macBuffer, ipBuffer, param,
                Marshal.SizeOf(discInfoEx), ref ret_len);
                // The header, MAC and IP blocks are rebuilt on each pass, so they are freed right
                // after each call; databuf is kept for reading or for the next pass.
                Marshal.FreeHGlobal(param);

                if (macBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(macBuffer);
                }

                if (ipBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ipBuffer);
                }

            } while (result && ret_len > cbarray);

            // Records are read from the last buffer handed to the DLL, one stride apart.
            DISCOVERY_INFO[] arrayDI = new DISCOVERY_INFO[ret_len];
            IntPtr record = databuf;
            for (int i = 0; i < ret_len; i++)
            {
                arrayDI[i] = (DISCOVERY_INFO)Marshal.PtrToStructure(record, typeof(DISCOVERY_INFO));
                record = new IntPtr(record.ToInt64() + Marshal.SizeOf(typeof(DISCOVERY_INFO)));
            }
            if (databuf != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(databuf);
            }

            return arrayDI;
        }

        /// <summary>
        /// Same loop as ScanMethod1, but it requests level 2 and reads DISCOVERY_INFO_2 records,
        /// whose stride includes the serial number.
        /// </summary>
        private static DISCOVERY_INFO_2[] ScanMethod2(string sIPAddress, string sMACAddress)
        {

            int ret_len = 0;
            bool result;
            int cbarray = 5; //start from 5

            IntPtr databuf = IntPtr.Zero;
            IntPtr param = IntPtr.Zero;

            do
            {
                if (databuf != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(databuf);
                    /*
                    * cbarray millionbyte too small.
                    * Adjustment size of data buffer and try again.
                    */
                    cbarray = ret_len * Marshal.SizeOf(typeof(DISCOVERY_INFO_2));
                }

                int dwIPAddress = 0;

                IntPtr ipBuffer = IntPtr.Zero;
                int[] args = new int[MAX_IPADDR_STR_LEN];
                if (sIPAddress != null && sIPAddress != "" && sIPAddress.Length > 7)
                {
                    dwIPAddress = ConvertIPAddressToInt(sIPAddress);
                    args[0] = dwIPAddress;
                    ipBuffer = Marshal.AllocHGlobal(4 * args.Length);
                    Marshal.Copy(args, 0, ipBuffer, args.Length);
                }

                IntPtr macBuffer = IntPtr.Zero;
                if (sMACAddress != null && sMACAddress != "" && sMACAddress.Length == 17)
                {
                    byte[] bs = ConvertMACAddressToByteArray(sMACAddress);

                    macBuffer = Marshal.AllocHGlobal(bs.Length);
                    Marshal.Copy(bs, 0, macBuffer, bs.Length);
                }

                databuf = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DISCOVERY_INFO_2)) * cbarray);
                DISCOVERY_INFO_EX discInfoEx = new DISCOVERY_INFO_EX();
                // Level 2 asks the DLL for records that carry the serial number.
                discInfoEx.dwDiscoveryInfo = 2;
                discInfoEx.dwDiscoveryInfoSize = Marshal.SizeOf(typeof(DISCOVERY_INFO_2)) * cbarray;
                discInfoEx.lpDiscoveryInfoBuf = databuf;
                param = Marshal.AllocHGlobal(Marshal.SizeOf(discInfoEx));
                Marshal.StructureToPtr(discInfoEx, param, false);

                result = CFTDiscoveryLAN(macBuffer, ipBuffer, param,
                Marshal.SizeOf(discInfoEx), ref ret_len);
                Marshal.FreeHGlobal(param);

                if (macBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(macBuffer);
                }

                if (ipBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ipBuffer);
                }

            } while (result && ret_len > cbarray);

            DISCOVERY_INFO_2[] arrayDI2 = new DISCOVERY_INFO_2[ret_len];
            IntPtr record = databuf;
            for (int i = 0; i < ret_len; i++)
            {
                arrayDI2[i] = (DISCOVERY_INFO_2)Marshal.PtrToStructure(record, typeof(DISCOVERY_INFO_2));
                record = new IntPtr(record.ToInt64() + Marshal.SizeOf(typeof(DISCOVERY_INFO_2)));
            }
            if (databuf != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(databuf);
            }

            return arrayDI2;
        }

        /// <summary>
        /// Formats the six MAC bytes as upper-case hex joined by colons, for example
        /// "00:1A:2B:3C:4D:5E". The 17-character result passes the scans' MAC filter and parses
        /// back through ConvertMACAddressToByteArray.
        /// </summary>
        public static string GetMACAddressFromDiscoveryInfo(DISCOVERY_INFO dInfo)
        {
            return dInfo.byMACaddress[0].ToString("X2") + ":" +
            dInfo.byMACaddress[1].ToString("X2") + ":" +
            dInfo.byMACaddress[2].ToString("X2") + ":" +
            dInfo.byMACaddress[3].ToString("X2") + ":" +
            dInfo.byMACaddress[4].ToString("X2") + ":" +
            dInfo.byMACaddress[5].ToString("X2");
        }

        public static string GetIPAddressFromDiscoveryInfo(DISCOVERY_INFO dInfo)
        {
            string sHexIP = dInfo.dwIPAddress.ToString("X8");

            // X8 on a negative int still gives eight digits of its two's-complement form, so
            // addresses above 127 in the last octet decode correctly.
            return Convert.ToInt32(sHexIP.Substring(6, 2), 16).ToString() + "." +
                Convert.ToInt32(sHexIP.Substring(4, 2), 16).ToString() + "." +
                Convert.ToInt32(sHexIP.Substring(2, 2), 16).ToString() + "." +
                Convert.ToInt32(sHexIP.Substring(0, 2), 16).ToString();
        }

        /// <summary>
        /// Decodes the gateway with the same reversed byte order as the IP address.
        /// </summary>
        public static string GetDefaultGatewayFromDiscoveryInfo(DISCOVERY_INFO dInfo)
        {
            string sHexIP = dInfo.dwDefaultGW.ToString("X8");

            return Convert.ToInt32(sHexIP.Substring(6, 2), 16).ToString() + "." +
                Convert.ToInt32(sHexIP.Substring(4, 2), 16).ToString() + "." +
                Convert.ToInt32(sHexIP.Substring(2, 2), 16).ToString() + "." +
                Convert.ToInt32(sHexIP.Substring(0, 2), 16).ToString();
        }

        public static string GetSubnetMaskFromDiscoveryInfo(DISCOVERY_INFO dInfo)
        {
            string sHexIP = dInfo.dwNetmask.ToString("X8");

            return Convert.ToInt32(sHexIP.Substring(6, 2), 16).ToString() + "." +
                Convert.ToInt32(sHexIP.Substring(4, 2), 16).ToString() + "." +
                Convert.ToInt32(sHexIP.Substring(2, 2), 16).ToString() + "." +
                Convert.ToInt32(sHexIP.Substring(0, 2), 16).ToString();
        }

        /// <summary>
        /// Converts the whole fixed 16-character array, so any trailing null characters remain in
        /// the string.
        /// </summary>
        public static string GetFirmwareVersionFromDiscoveryInfo(DISCOVERY_INFO dInfo)
        {
            return new string(dInfo.cFWVersion);
        }

        /// <summary>
        /// Joins the last three MAC bytes as hex without separators: 00:1A:2B:3C:4D:5E gives
        /// "3C4D5E". These are the same bytes Scan uses to match records.
        /// </summary>
        public static string MakeAPortStringFromDiscoveryInfo(DISCOVERY_INFO dInfo)
        {
            return dInfo.byMACaddress[3].ToString("X2") +
                dInfo.byMACaddress[4].ToString("X2") +
                dInfo.byMACaddress[5].ToString("X2");
        }

        #endregion
        #endregion
        #region Fields
        /// <summary>
        /// SUOI_FORCEDELETE is the only flag UninstallOEMInf passes.
        /// </summary>
        public enum SetupUOInfFlags : uint
        {
            NONE = 0,
            SUOI_FORCEDELETE = 0x0000001
        }

        /// <summary>
        /// Character counts for the fixed strings in PortData and DeletePortData; changing any of
        /// them changes the marshaled block size sent to the port monitor.
        /// </summary>
        private const int MAX_PORTNAME_LEN = 64;
        private const int MAX_NETWORKNAME_LEN = 49;
        private const int MAX_SNMP_COMMUNITY_STR_LEN = 33;
        private const int MAX_QUEUENAME_LEN = 33;
        /// <summary>
        /// Used as the IP string length in PortData, and also as the int count of the IP block
        /// built in the scans.
        /// </summary>
        private const int MAX_IPADDR_STR_LEN = 16;
        /// <summary>
        /// Size of PortData's reserved byte array, placed between the IP string and the port
        /// number.
        /// </summary>
        private const int RESERVED_BYTE_ARRAY_SIZE = 540;
        #endregion
    }
}
