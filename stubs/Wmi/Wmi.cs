// Stand-in for WMI (System.Management): Mono's System.Management throws NotImplemented and these
// machines have no WMI host. It answers only the queries that LanriVoClass makes, from this
// machine's own data: Win32_Process (/proc, /etc/passwd), Win32_ComputerSystem (/proc/meminfo) and
// Win32_Service (the scripts in /etc/init.d, their LSB headers, rc2.d links and "status" exit code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string query) { this.query = query; }

        public ManagementObjectCollection Get()
        {
            // Only the class after FROM and at most one single equality after WHERE are read; the
            // SELECT list is ignored, so every property is returned, and a WHERE the pattern
            // cannot take (AND, LIKE) is dropped and all rows come back, unlike WMI, which
            // projects and filters by the whole WQL.
            Match m = Regex.Match(query, @"FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'?([^']+?)'?\s*$)?", RegexOptions.IgnoreCase);
            if (!m.Success) throw new ManagementException("Invalid query: " + query);
            IEnumerable<ManagementObject> rows;
            switch (m.Groups[1].Value.ToLowerInvariant())
            {
                case "win32_process": rows = Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(n => n.All(char.IsDigit)).Select(ProcessRow).Where(r => r != null); break;
                case "win32_computersystem": rows = new[] { ComputerSystemRow() }; break;
                case "win32_service": rows = Directory.Exists("/etc/init.d") ? Directory.GetFiles("/etc/init.d").Where(f => !Path.GetFileName(f).StartsWith(".") && Path.GetFileName(f) != "README").Select(ServiceRow) : Enumerable.Empty<ManagementObject>(); break;
                default: throw new ManagementException("Invalid class: " + m.Groups[1].Value);
            }
            if (m.Groups[2].Success)
                rows = rows.Where(r => string.Equals(Convert.ToString(r[m.Groups[2].Value]), m.Groups[3].Value, StringComparison.OrdinalIgnoreCase));
            return new ManagementObjectCollection(rows.ToList());
        }

        private static ManagementObject ProcessRow(string pid)
        {
            try
            {
                string status = File.ReadAllText("/proc/" + pid + "/status");
                var row = new ManagementObject();
                row.Set("ProcessId", Convert.ToUInt32(pid));
                row.Set("Name", Regex.Match(status, @"^Name:\s*(.*)$", RegexOptions.Multiline).Groups[1].Value);
                string uid = Regex.Match(status, @"^Uid:\s*(\d+)", RegexOptions.Multiline).Groups[1].Value;
                string cmd = null;
                try { cmd = File.ReadAllText("/proc/" + pid + "/cmdline").Replace('\0', ' ').Trim(); } catch (Exception) { }
                row.Set("CommandLine", string.IsNullOrEmpty(cmd) ? null : cmd);
                row.Metodos["GetOwner"] = args =>
                {
                    string user = File.ReadLines("/etc/passwd").Select(l => l.Split(':')).Where(p => p.Length > 2 && p[2] == uid).Select(p => p[0]).FirstOrDefault();
                    if (user == null) return 8u;
                    args[0] = user;
                    // The domain is always this machine's name here, whereas WMI's GetOwner
                    // returns the owning account's domain.
                    args[1] = Environment.MachineName;
                    return 0u;
                };
                return row;
            }
            catch (IOException) { return null; } // processo terminou durante a leitura
            catch (UnauthorizedAccessException) { return null; }
        }

        private static ManagementObject ComputerSystemRow()
        {
            string total = Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s*(\d+)\s*kB").Groups[1].Value;
            var row = new ManagementObject();
            row.Set("Name", Environment.MachineName);
            row.Set("TotalPhysicalMemory", Convert.ToUInt64(total) * 1024UL);
            return row;
        }

        private static ManagementObject ServiceRow(string script)
        {
            string name = Path.GetFileName(script);
            string text = File.ReadAllText(script);
            Func<string, string> cabecalho = campo => Regex.Match(text, @"^#\s*" + campo + @":\s*(.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
            bool running;
            using (Process p = Process.Start(new ProcessStartInfo(script, "status") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                running = p.ExitCode == 0;
            }
            bool auto = Directory.Exists("/etc/rc2.d") && Directory.GetFiles("/etc/rc2.d", "S*" + name).Any(f => Regex.IsMatch(Path.GetFileName(f), @"^S\d\d" + Regex.Escape(name) + "$"));
            string display = cabecalho("Short-Description");
            var row = new ManagementObject();
            row.Set("Name", name);
            row.Set("DisplayName", display.Length > 0 ? display : name);
            row.Set("Description", cabecalho("Description"));
            row.Set("State", running ? "Running" : "Stopped");
            row.Set("StartMode", auto ? "Auto" : "Manual");
            // Fixed at OK, whereas WMI's Win32_Service Status reports the service's actual
            // condition.
            row.Set("Status", "OK");
            row.Set("AcceptStop", running);
            row.Set("PathName", script);
            return row;
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> rows;
        internal ManagementObjectCollection(List<ManagementObject> rows) { this.rows = rows; }
        public int Count => rows.Count;
        public IEnumerator GetEnumerator() => rows.GetEnumerator();
        public void Dispose() { }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, Func<object[], object>> Metodos = new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase);

        internal void Set(string nome, object valor) { valores[nome] = valor; }

        public object this[string propertyName]
        {
            get
            {
                if (!valores.TryGetValue(propertyName, out object valor)) throw new ManagementException("Not found: " + propertyName);
                return valor;
            }
        }

        public PropertyDataCollection Properties => new PropertyDataCollection(this);

        public object InvokeMethod(string methodName, object[] args)
        {
            if (!Metodos.TryGetValue(methodName, out var metodo)) throw new ManagementException("Method not found: " + methodName);
            return metodo(args);
        }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementObject dono;
        internal PropertyDataCollection(ManagementObject dono) { this.dono = dono; }
        public PropertyData this[string propertyName] => new PropertyData(dono[propertyName]);
    }

    public class PropertyData
    {
        internal PropertyData(object value) { Value = value; }
        public object Value { get; }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }
}
