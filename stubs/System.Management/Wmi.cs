// Stand-in for Windows WMI (System.Management): Mono's System.Management throws
// NotImplementedException. This assembly holds only the members the project calls and
// evaluates their WQL against an instance repository, the folder named by WMI_REPOSITORY:
//   <namespace path>/<Class>.txt  e.g. root/cimv2/Win32_PnPEntity.txt (names case-insensitive)
// Instances are separated by blank lines, one "Property=value" a line; "Property:ushort[]=1|2"
// and "Property:string[]=a|b" give typed arrays. __NAMESPACE lists a namespace's subfolders.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    internal static class Repository
    {
        public static string Namespace(string scope)
        {
            string ns = scope.Replace('/', '\\');
            if (ns.StartsWith(@"\\"))
            {
                int end = ns.IndexOf('\\', 2);
                ns = end < 0 ? "" : ns.Substring(end + 1);
            }
            return ns.Trim('\\');
        }

        static string Folder(string ns)
        {
            string folder = Environment.GetEnvironmentVariable("WMI_REPOSITORY") ?? "";
            foreach (string part in ns.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(folder)) return null;
                folder = Directory.GetDirectories(folder).FirstOrDefault(d => Path.GetFileName(d).Equals(part, StringComparison.OrdinalIgnoreCase));
                if (folder == null) return null;
            }
            return Directory.Exists(folder) ? folder : null;
        }

        public static List<ManagementObject> Instances(string ns, string className)
        {
            List<ManagementObject> list = new List<ManagementObject>();
            string folder = Folder(ns);
            if (folder == null)
                throw new ManagementException("Invalid namespace " + ns);
            if (className.Equals("__NAMESPACE", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string sub in Directory.GetDirectories(folder))
                    list.Add(new ManagementObject(ns, className, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "Name", Path.GetFileName(sub) } }));
                return list;
            }
            string file = Directory.GetFiles(folder, "*.txt").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(className, StringComparison.OrdinalIgnoreCase));
            if (file == null)
                throw new ManagementException("Invalid class " + className);
            Dictionary<string, object> properties = null;
            foreach (string raw in File.ReadAllLines(file).Concat(new[] { "" }))
            {
                string line = raw.Trim();
                if (line.Length == 0)
                {
                    if (properties != null) list.Add(new ManagementObject(ns, className, properties));
                    properties = null;
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                if (properties == null) properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                string name = line.Substring(0, eq), value = line.Substring(eq + 1);
                if (name.EndsWith(":ushort[]"))
                    properties[name.Substring(0, name.Length - 9)] = value.Split('|').Select(ushort.Parse).ToArray();
                else if (name.EndsWith(":string[]"))
                    properties[name.Substring(0, name.Length - 9)] = value.Split('|');
                else
                    properties[name] = value;
            }
            return list;
        }

        public static bool Matches(object value, string op, string expected)
        {
            string text = value == null ? "" : value.ToString();
            if (op == "like")
            {
                string pattern = "^" + Regex.Escape(expected).Replace("%", ".*").Replace("_", ".") + "$";
                return Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            bool equal = text.Equals(expected, StringComparison.OrdinalIgnoreCase);
            return op == "=" ? equal : !equal;
        }

        public static string Unquote(string value)
        {
            value = value.Trim();
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                value = value.Substring(1, value.Length - 2);
            return value;
        }
    }

    public class ManagementPath
    {
        public ManagementPath() { Path = ""; }
        public ManagementPath(string path) { Path = path; }
        public string Path { get; set; }
        public override string ToString() { return Path; }
    }

    public class ManagementObject : IDisposable
    {
        private Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private string ns = "", className = "";

        public ManagementObject() { Path = new ManagementPath(); }

        internal ManagementObject(string ns, string className, Dictionary<string, object> properties)
        {
            this.ns = ns;
            this.className = className;
            this.properties = properties;
            Path = new ManagementPath(@"\\.\" + ns + ":" + className);
        }

        public ManagementPath Path { get; set; }

        public object this[string propertyName]
        {
            get
            {
                object value;
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }

        /// <summary>binds to the instance that Path names, e.g. \\.\root\cimv2:Win32_Account.Domain="D",Name="bob"</summary>
        public void Get()
        {
            Match m = Regex.Match(Path.Path, @"^(?<ns>[^:]*):(?<cls>\w+)(\.(?<keys>.*))?$");
            if (!m.Success)
                throw new ManagementException("Invalid object path " + Path.Path);
            string ns = Repository.Namespace(m.Groups["ns"].Value);
            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (Match k in Regex.Matches(m.Groups["keys"].Value, "(\\w+)=(\"((?:[^\"\\\\]|\\\\.)*)\"|[^,]*)"))
                keys[k.Groups[1].Value] = k.Groups[3].Success ? Regex.Unescape(k.Groups[3].Value) : k.Groups[2].Value;
            ManagementObject found = Repository.Instances(ns, m.Groups["cls"].Value)
                .FirstOrDefault(o => keys.All(k => Repository.Matches(o[k.Key], "=", k.Value)));
            if (found == null)
                throw new ManagementException("Not found");
            this.ns = ns;
            className = found.className;
            properties = found.properties;
        }

        public override string ToString() { return Path.Path; }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public IEnumerator<ManagementObject> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string scope, query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            query = queryString;
        }

        /// <summary>evaluates SELECT * FROM Class [WHERE a = "x" and/or b like "%y"]</summary>
        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query, @"^\s*select\s+.+?\s+from\s+(?<cls>\w+)(\s+where\s+(?<where>.+?))?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ManagementException("Invalid query");
            List<ManagementObject> all = Repository.Instances(Repository.Namespace(scope), m.Groups["cls"].Value);
            if (!m.Groups["where"].Success)
                return new ManagementObjectCollection(all);
            string[] alternatives = Regex.Split(m.Groups["where"].Value, @"\s+or\s+", RegexOptions.IgnoreCase);
            return new ManagementObjectCollection(all.Where(o => alternatives.Any(alt =>
                Regex.Split(alt, @"\s+and\s+", RegexOptions.IgnoreCase).All(condition =>
                {
                    Match c = Regex.Match(condition, @"^\s*(\w+)\s*(=|<>|!=|like\b)\s*(.*)$", RegexOptions.IgnoreCase);
                    if (!c.Success)
                        throw new ManagementException("Invalid query");
                    return Repository.Matches(o[c.Groups[1].Value], c.Groups[2].Value.ToLowerInvariant(), Repository.Unquote(c.Groups[3].Value));
                }))).ToList());
        }

        public void Dispose() { }
    }

    public static class ManagementDateTimeConverter
    {
        /// <summary>DMTF text yyyyMMddHHmmss.ffffff+UUU, UUU the offset from UTC in minutes</summary>
        public static string ToDmtfDateTime(DateTime date)
        {
            TimeSpan offset = date.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZoneInfo.Local.GetUtcOffset(date);
            long micro = (date.Ticks % TimeSpan.TicksPerSecond) / 10;
            int minutes = (int)offset.TotalMinutes;
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "." + micro.ToString("D6")
                + (minutes < 0 ? "-" : "+") + Math.Abs(minutes).ToString("D3");
        }

        public static DateTime ToDateTime(string dmtfDate)
        {
            Match m = Regex.Match(dmtfDate ?? "", @"^(\d{14})\.(\d{6})([+-])(\d{3})$");
            if (!m.Success)
                throw new ArgumentOutOfRangeException("dmtfDate");
            DateTime local = DateTime.ParseExact(m.Groups[1].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture)
                .AddTicks(long.Parse(m.Groups[2].Value) * 10);
            int minutes = int.Parse(m.Groups[4].Value) * (m.Groups[3].Value == "-" ? -1 : 1);
            return DateTime.SpecifyKind(local.AddMinutes(-minutes), DateTimeKind.Utc).ToLocalTime();
        }
    }
}
