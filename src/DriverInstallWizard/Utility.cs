using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DriverInstallWizard
{
    /// <summary>
    /// Helpers shared by the installers and their components.
    /// </summary>
    static class Utility
    {
        public static bool Is64BitOS()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Windows XP x64 and Server 2003 are NT 5.2.
        /// </summary>
        public static bool IsXP64()
        {
            OperatingSystem os = Environment.OSVersion;
            return Is64BitOS() && os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor == 2;
        }

        /// <summary>
        /// Starts the program and waits for it to exit; its exit code is not read.
        /// </summary>
        public static void RunCommand(string file, string args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(file, args);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Overwrites dst. A null dst (the 32-bit copy on a 32-bit OS) copies nothing.
        /// </summary>
        public static void CopyFile(string src, string dst)
        {
            if (dst != null)
                File.Copy(src, dst, true);
        }

        /// <summary>
        /// A null or missing path deletes nothing.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (path != null && File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// The "INFPath" value under HKLM\keyName, or "" when there is none. Some callers double
        /// the backslashes, and RecordInfLocation stores the path '\0'-padded to its buffer.
        /// </summary>
        public static string GetInfPath(string keyName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName.Replace("\\\\", "\\")))
            {
                if (key == null)
                    return "";

                string infPath = (string)key.GetValue("INFPath", "");
                int end = infPath.IndexOf('\0');
                return (end < 0 ? infPath : infPath.Substring(0, end)).Trim();
            }
        }

        /// <summary>
        /// Stops the spooler and starts it again, waiting for each state.
        /// </summary>
        public static void RestartSpooler()
        {
            ServiceController controller = new ServiceController();
            controller.ServiceName = "Spooler";
            controller.MachineName = SystemInformation.ComputerName;
            controller.Stop();
            controller.WaitForStatus(ServiceControllerStatus.Stopped);
            controller.Start();
            controller.WaitForStatus(ServiceControllerStatus.Running);
        }
    }
}
