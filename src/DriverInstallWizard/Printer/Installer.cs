/*
 * Provides the shared install steps for a printer model, which subclasses configure through the
 * protected fields and hooks. Install runs in a fixed order: Preinstall, port and printer
 * creation, the optional default printer, driver package preinstall, then writing the package's
 * INF location and driver version to a per-model registry key, and PostInstall. The stored Version
 * is what IsInstalledDriverThisVersion later compares against the INF's DriverVer value.
 * GetMissingFiles checks the subclass's needed files together with every file that the INF's
 * source-disk sections list, all relative to exePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Web.Script.Serialization;
using DriverInstallWizard.InstallUI;
using DriverInstallWizard.Interop;
using Microsoft.Win32;

namespace DriverInstallWizard.Printer
{
    /// <summary>
    /// Base class for the printer specific driver installers.
    /// </summary>
    public abstract class Installer
    {
        /// <summary>
        /// Result codes compared against the values returned by the driver package interop calls in
        /// InstallPlugNPlay and RecordInfLocation.
        /// </summary>
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_ALREADY_EXISTS = 183;
        private const int DRIVER_PACKAGE_LEGACY_MODE = 0x10;

        /// <summary>
        /// Subclass constructors set these fields. portName is the exception: CreateEthernetPort or
        /// the parallel branch of Install sets it, and CreatePrinter needs it set first.
        /// </summary>
        protected string modelName;
        protected string infPath;
        protected string portPrefix;
        protected string portName;
        protected string exePath;
        protected string displayName;
        protected string[] neededFiles;

        public abstract Solid.State.SolidMachine<WizardTrigger> GetInstallWizardStateMachine(InstallerDataSet context);

        public abstract System.Drawing.Bitmap GetBackground(Type page);

        public string ModelName
        {
            get { return modelName; }
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// Driver version as stated by the DriverVer entry of the inf file.
        /// </summary>
        public string Version
        {
            // Reads the second field of the DriverVer line in the Version section, which in the
            // INF format is the version that follows the date. It returns "0.0" if the INF cannot
            // be opened or the line has fewer than two fields.
            get
            {
                var inf = new SetupApiWrapper.InfFile(infPath);
                if (inf.Open() == 0)
                {
                    SetupApiWrapper.InfLine line = inf.FindFirstKey("Version", "DriverVer");
                    if (line.GetFieldCount() >= 2)
                        return line.GetString(2);
                }
                return "0.0";
            }
        }

        public virtual string DriverDisplayVersion
        {
            get
            {
                // VersionInfo.json beside the installer is read and parsed again on every access
                // to this property.
                var reader = new StreamReader(exePath + "VersionInfo.json");
                string json = reader.ReadToEnd();
                reader.Close();
                var serializer = new JavaScriptSerializer();
                VersionInfo info = serializer.Deserialize<VersionInfo>(json);
                return info.driver;
            }
        }

        public virtual string MediaDisplayVersion
        {
            get
            {
                var reader = new StreamReader(exePath + "VersionInfo.json");
                string json = reader.ReadToEnd();
                reader.Close();
                var serializer = new JavaScriptSerializer();
                VersionInfo info = serializer.Deserialize<VersionInfo>(json);
                return info.media;
            }
        }

        public string UtilitesDisplayVersion
        {
            get
            {
                var reader = new StreamReader(exePath + "VersionInfo.json");
                string json = reader.ReadToEnd();
                reader.Close();
                var serializer = new JavaScriptSerializer();
                VersionInfo info = serializer.Deserialize<VersionInfo>(json);
                return info.utilities;
            }
        }

        public virtual bool MakeVersionsVisible
        {
            get { return false; }
        }

        public virtual CommunicationType DefaultCommunication
        {
            get { return CommunicationType.Ethernet; }
        }

        /// <summary>
        /// The installed copy counts as this version only if the model's registry key exists and
        /// its "Version" value, written by RecordDriverVersion, matches the INF's current DriverVer
        /// string. A missing value reads as "", which never equals "0.0" or a real version.
        /// </summary>
        public virtual bool IsInstalledDriverThisVersion()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\FenmeNo Systems\\" + modelName);
            if (key == null)
                return false;

            var installedVersion = (string)key.GetValue("Version", "");
            key.Close();

            return installedVersion == Version;
        }

        public virtual bool UseCftNetworkDiscovery()
        {
            return false;
        }

        public virtual void Install(InstallerDataSet ids)
        {
            Preinstall();

            // CreateEthernetPort has to run before CreatePrinter, because it sets the portName
            // that printui receives. With any other communication type, such as USB, no port or
            // printer is created, and Install goes straight to the driver package.
            if (ids.CreateEthernetPort || ids.CommType == CommunicationType.Ethernet)
            {
                if (!CreateEthernetPort(ids.IP))
                    throw new Exception(Messages.EthernetPortCreateError);
                if (!CreatePrinter(ids.PrinterFriendlyName))
                    throw new Exception(Messages.PrinterCreateError);
            }
            else if (ids.CommType == CommunicationType.Parallel)
            {
                portName = ids.LptPortName;
                if (!CreatePrinter(ids.PrinterFriendlyName))
                    throw new Exception(Messages.PrinterCreateError);
            }

            if (ids.SetAsDefault && ids.PrinterFriendlyName != null)
                InteropWrapper.SetDefaultPrinter(ids.PrinterFriendlyName);

            // This runs after any printer is created, and an exception here stops the registry
            // writes, so a failed package install records neither the INF path nor the version.
            if (!InstallPlugNPlay())
                throw new Exception(Messages.DriverInstallError);

            if (!RecordInfLocation())
                throw new Exception(Messages.DriverInstallError);
            // Its result is ignored because RecordDriverVersion always returns true.
            RecordDriverVersion();
            PostInstall();
        }

        protected virtual void Preinstall()
        {
        }

        protected virtual void PostInstall()
        {
        }

        protected virtual bool CreateEthernetPort(string ip)
        {
            portName = portPrefix + ip.Replace(".", "_");

            if (Utility.IsXP64())
                return InteropWrapper.CreateEthernetPrinterPort(ip, portName);

            var portClass = new ManagementClass("Win32_TCPIPPrinterPort");
            ManagementObject port = portClass.CreateInstance();
            port["Name"] = portName;
            port["HostAddress"] = ip;
            port["PortNumber"] = 9100;
            port["Protocol"] = 1;
            port["SNMPEnabled"] = false;

            var options = new PutOptions();
            // UpdateOrCreate lets a second install to the same IP overwrite the existing port
            // instead of failing.
            options.Type = PutType.UpdateOrCreate;
            port.Put(options);

            // Success is judged by querying WMI for a port whose name ends with portName, not by
            // the result of Put.
            string strQuery = string.Format("Select * from Win32_TCPIPPrinterPort Where Name Like '%{0}'", portName);
            ManagementObjectSearcher mqs = new ManagementObjectSearcher(strQuery);
            ManagementObjectCollection mqrs = mqs.Get();

            return mqrs.Count > 0;
        }

        protected virtual bool CreatePrinter(string name)
        {
            return CreatePrinter(name, modelName);
        }

        /// <summary>
        /// The exit status of rundll32 is not checked. The result comes from whether WMI afterwards
        /// lists a printer whose name starts with the requested name.
        /// </summary>
        protected virtual bool CreatePrinter(string name, string modelOverride)
        {
            string command = "rundll32";
            string args = "";
            args += "printui.dll,PrintUIEntry /if ";
            args += "/b \"" + EscapeArgument(name) + "\" ";
            args += "/f \"" + infPath + "\" ";
            args += "/r \"" + portName + "\" ";
            args += "/m \"" + modelOverride + "\" ";
            Utility.RunCommand(command, args);

            string strQuery = string.Format("Select Name from Win32_Printer Where Name Like '{0}%'", EscapeWql(name));
            ManagementObjectSearcher mqs = new ManagementObjectSearcher(strQuery);
            ManagementObjectCollection mqrs = mqs.Get();

            return mqrs.Count > 0;
        }

        private static string EscapeArgument(string value)
        {
            // Null passes through unchanged. Each double quote gets a backslash in front, so My
            // "A" becomes My \"A\" inside the quoted /b argument.
            return value == null ? null : value.Replace("\"", "\\\"");
        }

        private static string EscapeWql(string value)
        {
            // Backslashes are doubled before quotes are escaped so the backslash added for a quote
            // is not doubled again. For example, O'Hare\Lab becomes O\'Hare\\Lab.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        protected virtual bool InstallPlugNPlay()
        {
            // ERROR_ALREADY_EXISTS counts as success, so reinstalling over a package that is
            // already in the store still continues.
            switch (InteropWrapper.DriverPackagePreinstall(infPath, DRIVER_PACKAGE_LEGACY_MODE))
            {
                case ERROR_SUCCESS:
                case ERROR_ALREADY_EXISTS:
                    return true;
            }
            return false;
        }

        protected bool RecordInfLocation()
        {
            // The buffer is a string of pathLength - 1 spaces, so 255 at first. On
            // ERROR_INSUFFICIENT_BUFFER it is widened to the length the first call reported, and
            // the call is retried once. Any other non-success result returns false before the
            // registry is touched.
            int pathLength = 256;
            string infLocation = string.Empty;
            infLocation = infLocation.PadLeft(pathLength - 1);

            int result = InteropWrapper.DriverPackageGetPath(infPath, infLocation, out pathLength);
            if (result == ERROR_INSUFFICIENT_BUFFER)
            {
                infLocation = infLocation.PadLeft(pathLength - 1);
                result = InteropWrapper.DriverPackageGetPath(infPath, infLocation, out pathLength);
            }
            if (result != ERROR_SUCCESS)
                return false;

            RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\FenmeNo Systems\\" + modelName);
            key.SetValue("INFPath", infLocation);
            key.Close();
            return true;
        }

        protected bool RecordDriverVersion()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\FenmeNo Systems\\" + modelName);
            key.SetValue("Version", Version);
            key.Close();
            return true;
        }

        /// <summary>
        /// Lists the files needed for the install that are not present beside the installer.
        /// </summary>
        public virtual List<string> GetMissingFiles()
        {
            // Files listed in the INF are returned as relative paths such as "..\x64\a.dll", and
            // they are checked against exePath just as the plain neededFiles names are.
            var missingFiles = new List<string>();

            foreach (string file in neededFiles)
            {
                if (!File.Exists(exePath + file))
                    missingFiles.Add(file);
            }

            foreach (string file in GetListOfInfFiles())
            {
                if (!File.Exists(exePath + file))
                    missingFiles.Add(file);
            }

            return missingFiles;
        }

        /// <summary>
        /// Maps each line's key, the disk id, to ".." plus field 4, the disk path. For example, 1 =
        /// "Disk",,,\x64 maps "1" to "..\x64". It returns null when the INF does not open or the
        /// section is absent. Any exception while reading a line, including a repeated key in Add,
        /// also makes the whole section return null.
        /// </summary>
        private Dictionary<string, string> GetInfFolderMapping(string source)
        {
            Dictionary<string, string> mapping = null;

            var inf = new SetupApiWrapper.InfFile(infPath);
            if (inf.Open() == 0)
            {
                SetupApiWrapper.InfLine line = inf.FindFirstLine(source);
                if (line != null)
                {
                    mapping = new Dictionary<string, string>();
                    do
                    {
                        try
                        {
                            mapping.Add(line.GetString(0), ".." + line.GetString(4));
                        }
                        catch
                        {
                            return null;
                        }
                    } while (line.FindNextLine() == 0);
                }
            }

            return mapping;
        }

        private List<string> GetListOfInfFiles()
        {
            var mappings = new List<Dictionary<string, string>>();
            var files = new List<string>();

            // The amd64 and x86 sections are both collected, so files for both architectures are
            // expected. The generic SourceDisksNames section is used only when neither of them
            // yields a mapping.
            Dictionary<string, string> mapping = GetInfFolderMapping("SourceDisksNames.amd64");
            if (mapping != null)
                mappings.Add(mapping);

            mapping = GetInfFolderMapping("SourceDisksNames.x86");
            if (mapping != null)
                mappings.Add(mapping);

            if (mappings.Count == 0)
            {
                mapping = GetInfFolderMapping("SourceDisksNames");
                if (mapping != null)
                    mappings.Add(mapping);
            }

            var inf = new SetupApiWrapper.InfFile(infPath);
            if (inf.Open() == 0)
            {
                SetupApiWrapper.InfLine line = inf.FindFirstLine("SourceDisksFiles");
                if (line != null)
                {
                    do
                    {
                        foreach (Dictionary<string, string> folders in mappings)
                        {
                            // Each SourceDisksFiles line names a file and its disk id, and that id
                            // picks the folder from each mapping. For example, a.dll = 1 with "1"
                            // mapped to "..\x64" gives "..\x64\a.dll". A path already in the list
                            // is not added again.
                            string file = folders[line.GetString(1)] + "\\" + line.GetString(0);
                            if (!files.Exists(existing => existing.CompareTo(file) == 0))
                                files.Add(file);
                        }
                    } while (line.FindNextLine() == 0);
                }
            }

            return files;
        }
    }
}
