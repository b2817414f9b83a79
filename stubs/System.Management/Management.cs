// Stands in for Windows' System.Management (WMI): the searcher evaluates the WQL the wizard sends
// against the simulated machine's spooler.txt, and Put of a Win32_TCPIPPrinterPort instance adds or
// updates the port there.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum PutType { None = 0, UpdateOnly = 1, CreateOnly = 2, UpdateOrCreate = 3 }

    public class PutOptions
    {
        public PutType Type { get; set; }
    }

    public class ManagementObject
    {
        internal string ClassName;
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            // A property that was never set throws KeyNotFoundException here, where
            // System.Management throws a ManagementException for an unknown property; a SELECT
            // list naming a property the row lacks fails the same way inside Get.
            get { return properties[propertyName]; }
            set { properties[propertyName] = value; }
        }

        /// <summary>
        /// Only a TCP/IP port with UpdateOrCreate is put: the port of that name is replaced, or added.
        /// </summary>
        public void Put(PutOptions options)
        {
            // Any other class or put type throws NotSupportedException here, while
            // System.Management hands the instance to WMI; a null options also throws here, where
            // System.Management falls back to default put options.
            if (!string.Equals(ClassName, "Win32_TCPIPPrinterPort", StringComparison.OrdinalIgnoreCase) || options.Type != PutType.UpdateOrCreate)
                throw new NotSupportedException(ClassName + " " + options.Type);
            string name = (string)this["Name"];
            string line = "port|" + name + "|Standard TCP/IP Port|" + this["HostAddress"];
            List<string> lines = Spooler.Read();
            int i = lines.FindIndex(l => l.StartsWith("port|" + name + "|", StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                lines.Add(line);
            else
                lines[i] = line;
            Spooler.Write(lines);
        }
    }

    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObject CreateInstance()
        {
            return new ManagementObject { ClassName = className };
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count { get { return objects.Count; } }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        /// <summary>
        /// The results are plain objects; there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : ComponentModel.Component
    {
        // SELECT * | prop, ... FROM class [WHERE prop LIKE 'pattern' [OR prop LIKE 'pattern']...];
        // inside the quotes \\ and \' stand for \ and '.
        private const string Like = @"(?<prop>\w+)\s+like\s+'(?<pattern>(?:[^'\\]|\\.)*)'";
        private static readonly Regex Wql = new Regex(
            @"^\s*select\s+(?<select>\*|\w+(?:\s*,\s*\w+)*)\s+from\s+(?<class>\w+)(?:\s+where\s+" + Like + @"(?:\s+or\s+" + Like + @")*)?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Wql.Match(query);
            // A query outside this small grammar throws NotSupportedException; System.Management
            // passes any WQL to WMI and reports a bad one as a ManagementException.
            if (!m.Success)
                throw new NotSupportedException(query);
            string[] select = Regex.Split(m.Groups["select"].Value, @"\s*,\s*");
            var result = new List<ManagementObject>();
            foreach (ManagementObject row in Rows(m.Groups["class"].Value))
            {
                bool match = m.Groups["prop"].Captures.Count == 0;
                for (int i = 0; i < m.Groups["prop"].Captures.Count && !match; i++)
                    match = LikeRegex(m.Groups["pattern"].Captures[i].Value).IsMatch(Convert.ToString(row[m.Groups["prop"].Captures[i].Value]));
                if (!match)
                    continue;
                ManagementObject found = row;
                if (select[0] != "*")
                {
                    found = new ManagementObject { ClassName = row.ClassName };
                    foreach (string prop in select)
                        found[prop] = row[prop];
                }
                result.Add(found);
            }
            return new ManagementObjectCollection(result);
        }

        /// <summary>
        /// The class's instances, from the spooler's lines; a driver is named "NAME,3,ENVIRONMENT" as on Windows.
        /// </summary>
        private static List<ManagementObject> Rows(string className)
        {
            var rows = new List<ManagementObject>();
            foreach (string line in Spooler.Read())
            {
                string[] f = line.Split('|');
                if (f.Length < 4)
                    continue;
                var row = new ManagementObject { ClassName = className };
                if (string.Equals(className, "Win32_Printer", StringComparison.OrdinalIgnoreCase) && f[0] == "printer")
                {
                    row["Name"] = f[1];
                    row["DriverName"] = f[2];
                    row["PortName"] = f[3];
                }
                else if (string.Equals(className, "Win32_PrinterDriver", StringComparison.OrdinalIgnoreCase) && f[0] == "driver")
                    row["Name"] = f[1] + ",3," + f[2];
                else if (string.Equals(className, "Win32_TCPIPPrinterPort", StringComparison.OrdinalIgnoreCase) && f[0] == "port" && f[2] == "Standard TCP/IP Port")
                {
                    row["Name"] = f[1];
                    row["HostAddress"] = f[3];
                }
                else
                    continue;
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// WQL LIKE, case-insensitive: % is any run of characters, _ one character; a backslash
        /// makes the next character literal.
        /// </summary>
        private static Regex LikeRegex(string pattern)
        {
            var sb = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '\\' && i + 1 < pattern.Length)
                    sb.Append(Regex.Escape(pattern[++i].ToString()));
                else if (c == '%')
                    sb.Append(".*");
                else if (c == '_')
                    sb.Append('.');
                else
                    sb.Append(Regex.Escape(c.ToString()));
            }
            sb.Append('$');
            return new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }
    }

    /// <summary>
    /// The simulated machine's spooler.txt: one object a line, fields separated by '|'; a missing file is empty.
    /// </summary>
    internal static class Spooler
    {
        private static string FilePath
        {
            get
            {
                string machine = Environment.GetEnvironmentVariable("DRIVERWIZARD_MACHINE");
                if (string.IsNullOrEmpty(machine))
                    machine = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".driverwizard", "machine");
                return Path.Combine(machine, "spooler.txt");
            }
        }

        internal static List<string> Read()
        {
            return File.Exists(FilePath) ? new List<string>(File.ReadAllLines(FilePath)) : new List<string>();
        }

        internal static void Write(List<string> lines)
        {
            File.WriteAllLines(FilePath, lines);
        }
    }
}
