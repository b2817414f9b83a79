// Stands in for the maker's setups in a driver package (vcredist_x86.exe, vcredist_x64.exe,
// "FenmeNo Kiaro! N Utilities.exe", FenmeNoMedia.exe): the package holds copies of this exe under
// those names. Each run appends "NAME ARGS" to the simulated machine's setups.log; the Utilities and
// Media copies write on install, and delete on removal, the registry value that the wizard's matching
// component reads, with the version from the package's VersionInfo.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace Setup
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string self = Assembly.GetEntryAssembly().Location;
            string name = Path.GetFileName(self);
            string machine = Environment.GetEnvironmentVariable("DRIVERWIZARD_MACHINE");
            if (string.IsNullOrEmpty(machine))
                machine = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".driverwizard", "machine");
            File.AppendAllText(Path.Combine(machine, "setups.log"), name + " " + string.Join(" ", args) + "\n");

            string key, value, field;
            bool remove;
            Match utilities = Regex.Match(name, @"^FenmeNo Kiaro! (\d+) Utilities\.exe$", RegexOptions.IgnoreCase);
            if (utilities.Success)
            {
                // "+driver +silent" installs, "+silent /removeonly" removes.
                key = "FenmeNo Kiaro " + utilities.Groups[1].Value;
                value = "KUI " + utilities.Groups[1].Value + " Version";
                field = "utilities";
                remove = Array.IndexOf(args, "/removeonly") >= 0;
            }
            else if (string.Equals(name, "FenmeNoMedia.exe", StringComparison.OrdinalIgnoreCase))
            {
                // "+driver" installs, "+driver +uninstall" removes.
                key = "FenmeNo Media";
                value = "Version";
                field = "media";
                remove = Array.IndexOf(args, "+uninstall") >= 0;
            }
            else
                return;

            string keyPath = @"SOFTWARE\FenmeNo Systems\" + key;
            if (remove)
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(keyPath, true))
                    if (rk != null)
                        rk.DeleteValue(value, false);
            }
            else
            {
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(keyPath))
                    rk.SetValue(value, PackageVersion(Path.GetDirectoryName(self), field));
            }
        }

        /// <summary>
        /// The field of VersionInfo.json, which sits beside the wizard in the package's 64-bit or
        /// 32-bit folder while the setups sit in shared.
        /// </summary>
        private static string PackageVersion(string dir, string field)
        {
            foreach (string folder in new[] { Path.Combine(dir, "..", "64-bit"), Path.Combine(dir, "..", "32-bit"), dir })
            {
                string file = Path.Combine(folder, "VersionInfo.json");
                if (File.Exists(file))
                    return new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(File.ReadAllText(file))[field];
            }
            throw new FileNotFoundException("VersionInfo.json not found", Path.Combine(dir, "VersionInfo.json"));
        }
    }
}
