// Stand-in for WMI (System.Management): Mono's System.Management throws NotImplementedException,
// so this gives the few members that the suite calls. Win32_Process comes from /proc and
// Win32_PnPEntity from the USB devices of sysfs (or the folder named by PNP_DEVICES_DIR).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        readonly Dictionary<string, object> proprieta = new Dictionary<string, object>();
        internal string cartella;

        public object this[string nome]
        {
            // An unknown property name gives null in this stub, unlike System.Management, which
            // throws a ManagementException.
            get { return proprieta.TryGetValue(nome, out object v) ? v : null; }
            internal set { proprieta[nome] = value; }
        }

        /// <summary>Disable and Enable write 0 and 1 into the device's authorized file.</summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            switch (methodName)
            {
                case "Disable": File.WriteAllText(Path.Combine(cartella, "authorized"), "0"); break;
                case "Enable": File.WriteAllText(Path.Combine(cartella, "authorized"), "1"); break;
                default: throw new ManagementException("Metodo non supportato: " + methodName);
            }
            return 0;
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> oggetti;
        internal ManagementObjectCollection(List<ManagementObject> oggetti) { this.oggetti = oggetti; }
        public int Count { get { return oggetti.Count; } }
        public IEnumerator GetEnumerator() { return oggetti.GetEnumerator(); }
        /// <summary>Holds nothing to release here.</summary>
        public void Dispose() { }
    }

    public class ManagementClass
    {
        readonly string classe;
        public ManagementClass(string path) { classe = path; }

        public ManagementObjectCollection GetInstances()
        {
            // Only Win32_Process is listed here, whereas System.Management returns the instances
            // of any WMI class.
            if (classe != "Win32_Process") throw new ManagementException("Classe non supportata: " + classe);
            List<ManagementObject> l = new List<ManagementObject>();
            foreach (string d in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(d), out int pid)) continue;
                try
                {
                    string[] a = File.ReadAllText(Path.Combine(d, "cmdline")).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    string nome = File.ReadAllText(Path.Combine(d, "comm")).Trim();
                    int i = 0;
                    if (a.Length > 0 && Path.GetFileName(a[0]).StartsWith("mono"))
                    {
                        int e = Array.FindIndex(a, s => s.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
                        if (e >= 0) { i = e; nome = Path.GetFileName(a[e]); }
                    }
                    ManagementObject mo = new ManagementObject();
                    mo["Name"] = nome;
                    mo["ProcessId"] = (uint)pid;
                    mo["CommandLine"] = string.Join(" ", a.Skip(i));
                    l.Add(mo);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return new ManagementObjectCollection(l);
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string query;
        public ManagementObjectSearcher(string queryString) { query = queryString; }
        /// <summary>Holds nothing to release here.</summary>
        public void Dispose() { }

        public ManagementObjectCollection Get()
        {
            // Only this one WQL form is accepted, with the pattern in double quotes; any other
            // query throws here, where System.Management would run it.
            Match m = Regex.Match(query, @"^\s*SELECT\s+\*\s+FROM\s+Win32_PnPEntity\s+where\s+Name\s+Like\s+""((?:\\""|[^""])*)""\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new ManagementException("Query non valida");
            Regex like = likeRegex(m.Groups[1].Value.Replace("\\\"", "\""));
            string radice = Environment.GetEnvironmentVariable("PNP_DEVICES_DIR");
            if (string.IsNullOrEmpty(radice)) radice = "/sys/bus/usb/devices";
            List<ManagementObject> l = new List<ManagementObject>();
            if (Directory.Exists(radice))
            {
                foreach (string d in Directory.GetDirectories(radice).OrderBy(x => x))
                {
                    string product = Path.Combine(d, "product");
                    if (!File.Exists(product)) continue;
                    string nome = File.ReadAllText(product).Trim();
                    if (!like.IsMatch(nome)) continue;
                    ManagementObject mo = new ManagementObject();
                    mo.cartella = d;
                    mo["Name"] = nome;
                    mo["DeviceID"] = Path.GetFileName(d);
                    l.Add(mo);
                }
            }
            return new ManagementObjectCollection(l);
        }

        /// <summary>WQL LIKE: '%' is any run of characters, '_' one character, case ignored.</summary>
        static Regex likeRegex(string pattern)
        {
            StringBuilder sb = new StringBuilder("^");
            foreach (char c in pattern)
            {
                if (c == '%') sb.Append(".*");
                else if (c == '_') sb.Append('.');
                else sb.Append(Regex.Escape(c.ToString()));
            }
            return new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
