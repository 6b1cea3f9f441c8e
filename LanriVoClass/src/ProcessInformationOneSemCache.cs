/*
 * Builds a snapshot list of running processes with CPU percentage, working set, owner, session and
 * command line. ListaProcessosUltra first refreshes a static pid-to-command-line cache from WMI
 * (at most every 10 seconds) and loads total physical memory once, then hands each Process to
 * ProcessarProcesso in parallel, which adds one ProcessUtil to a concurrent bag. CPU usage is the
 * change in processor time since this instance last saw the same pid, so a pid seen for the first
 * time reports 0. The command-line, owner and memory caches are static and shared by all
 * instances, while CPU history belongs to each instance. Errors are logged to a file and swallowed
 * rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using PrisaZa;
using System.Management;
using System.ServiceModel.Channels;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace LanriVo.Class
{
    /// <summary>
    /// Each instance keeps its own CPU sample history, so percentages are only meaningful from the
    /// second listing onward on the same instance.
    /// </summary>
    public class ProcessInformationOneSemCache
    {
        // Cache to store command lines for processes
        private static readonly ConcurrentDictionary<int, string> _cmdCache = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Owner per pid, written whenever the WMI GetOwner call succeeds and read back as a
        /// fallback when a later lookup returns nothing.
        /// </summary>
        private static readonly ConcurrentDictionary<int, string> _userCache = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Local time of the last successful command-line refresh; MinValue makes the first call
        /// always rebuild the cache.
        /// </summary>
        private static DateTime _lastCmdUpdate = DateTime.MinValue;
        private static DateTime _lastUserUpdate = DateTime.MinValue;
        /// <summary>
        /// Minimum age in seconds before UpdateCommandLineCache queries WMI again.
        /// </summary>
        private const int CACHE_UPDATE_INTERVAL_SECONDS = 10;

        // Performance thresholds
        private const int MAX_CPU_PERCENTAGE = 100;
        /// <summary>
        /// Lower and upper bounds used to clamp the computed CPU percentage.
        /// </summary>
        private const double MIN_CPU_PERCENTAGE = 0.0;

        // Memory information cache
        private static ulong _memoriaInstaladaCache = 0;
        /// <summary>
        /// Set only after a successful WMI read, so a failed load is retried on the next listing.
        /// </summary>
        private static bool _memoriaLoaded = false;
        private static readonly object _memoriaLock = new object();

        /// <summary>
        /// Last TotalProcessorTime and sample time per pid; plain dictionaries, so every access
        /// goes through _cpuLock because the parallel workers call into them concurrently.
        /// </summary>
        private readonly Dictionary<int, TimeSpan> _lastCpuTimes = new Dictionary<int, TimeSpan>();
        private readonly Dictionary<int, DateTime> _lastCheckTimes = new Dictionary<int, DateTime>();
        private readonly object _cpuLock = new object();
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Runs one listing on a new thread and discards the result; its effect is to seed CPU
        /// samples and caches for the next call.
        /// </summary>
        public ProcessInformationOneSemCache()
        {
            try
            {
                // Background performance cache update (CPU, memory)
                Thread thread = new Thread(() => { ListaProcessosUltra(); });
                // A foreground thread keeps the host process alive until this first listing
                // finishes.
                thread.IsBackground = false;
                thread.Start();
            }
            catch (Exception ex)
            {
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogConectaService.txt", "ProcessInformationOne Error: " + ex.Message + " - " + DateTime.Now + Environment.NewLine);
            }
        }

        // Ultra-optimized process listing method
        public List<ProcessUtil> ListaProcessosUltra()
        {
            // A ConcurrentBag is used because the parallel workers add to it at the same time.
            var listaProcessos = new ConcurrentBag<ProcessUtil>();
            int nucleos = Environment.ProcessorCount;
            // One timestamp is shared by every process in this pass, so CPU deltas are measured
            // between passes rather than between individual reads.
            var now = DateTime.UtcNow; // Using UTC for consistent timing

            try
            {
                // The command-line cache must be refreshed before the workers start, since
                // ProcessarProcesso only reads it and never queries WMI for it.
                UpdateCommandLineCache();
                LoadMemoriaInstalada();

                // Get all processes efficiently
                var processes = Process.GetProcesses();

                // Process in parallel for better performance
                Parallel.ForEach(processes, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, proc =>
                {
                    try
                    {
                        ProcessarProcesso(proc, nucleos, now, listaProcessos);
                    }
                    catch (Exception ex)
                    {
                        LogError($"Process {proc?.Id} processing error", ex);
                    }
                    finally { proc?.Dispose(); }
                });
            }
            catch (Exception ex)
            {
                LogError("ListaProcessosUltra Error", ex);
                // Any failure outside the per-process handler returns an empty list, discarding
                // entries already collected.
                return new List<ProcessUtil>();
            }

            // Bag order is unspecified, so callers get processes in no particular order.
            return listaProcessos.ToList();
        }

        private void ProcessarProcesso(Process proc, int nucleos, DateTime now, ConcurrentBag<ProcessUtil> listaProcessos)
        {
            if (proc == null) return;

            try
            {
                var pid = proc.Id;
                // Skip if process is no longer running
                if (!IsProcessRunning(pid)) return;

                // Calculate CPU usage with improved accuracy
                double cpuUsage = CalcularUsoCPU(proc, pid, now, nucleos);

                // Get working set (memory) directly from process
                long memoriaBytes = ObterMemoriaProcesso(proc);

                // Get process owner using WMI (query topo apenas)
                string processOwner = GetProcessOwner(pid);
                // An owner from WMI overwrites the cached value; an empty result falls back to
                // whatever was cached earlier for the pid.
                if (string.IsNullOrEmpty(processOwner))
                {
                    // Try cache
                    _userCache.TryGetValue(pid, out processOwner);
                }
                else _userCache[pid] = processOwner;
                if (string.IsNullOrEmpty(processOwner))
                {
                    // Used when neither WMI nor the cache produced an owner.
                    processOwner = "SYSTEM";
                }

                // Get command line from cache (do not relaunch WMI)
                string commandLine;
                // A pid that started after the last cache refresh has no entry, leaving
                // commandLine null and stored as an empty string.
                _cmdCache.TryGetValue(pid, out commandLine);

                var processInfo = new ProcessUtil
                {
                    name = proc.ProcessName ?? "Unknown",
                    pid = pid.ToString(),
                    pidInt = pid,
                    cpu = cpuUsage.ToString("F2", CultureInfo.InvariantCulture),
                    cpuInt = (int)cpuUsage,
                    memoria = memoriaBytes.ToString(),
                    memoriaLong = memoriaBytes,
                    memoriainstalada = _memoriaInstaladaCache.ToString(),
                    idSession = proc.SessionId.ToString(),
                    nameUser = processOwner,
                    commandLine = commandLine ?? string.Empty,
                    processoRunning = true
                };

                listaProcessos.Add(processInfo);
            }
            catch (Exception ex)
            {
                LogError($"ProcessarProcesso Error for PID {proc?.Id}", ex);
            }
        }

        private string GetProcessOwner(int pid)
        {
            try
            {
                // Usar WMI para obter o owner completo
                using (var searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_Process WHERE ProcessId = {pid}"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        try
                        {
                            var args = new object[2];
                            var result = Convert.ToInt32(obj.InvokeMethod("GetOwner", args));

                            if (result == 0 && args[0] != null && args[1] != null)
                            {
                                return $"{args[1]}\\{args[0]}"; //domain\user format
                            }
                        }
                        catch
                        {
                            // Tentar próximo objeto se este falhar
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"GetProcessOwner Error for PID {pid}", ex);
            }

            return null;
        }

        // Cálculo da CPU
        private double CalcularUsoCPU(Process proc, int pid, DateTime now, int nucleos)
        {
            double cpuUsage = 0.0;

            // Serialises all workers on one lock, including the TotalProcessorTime read.
            lock (_cpuLock)
            {
                try
                {
                    var currentCpuTime = proc.TotalProcessorTime;

                    if (_lastCpuTimes.TryGetValue(pid, out TimeSpan lastTime) &&
                        _lastCheckTimes.TryGetValue(pid, out DateTime lastCheck))
                    {
                        var deltaTime = (now - lastCheck).TotalMilliseconds;

                        // Guards against division by zero when two samples share a timestamp; the
                        // sample is still stored below.
                        if (deltaTime > 0)
                        {
                            var cpuInterval = (currentCpuTime - lastTime).TotalMilliseconds;

                            cpuUsage = (cpuInterval / (deltaTime * nucleos)) * 100.0;
                            // Clamps to the 0 to 100 range.
                            cpuUsage = Math.Max(MIN_CPU_PERCENTAGE, Math.Min(MAX_CPU_PERCENTAGE, cpuUsage));
                        }

                        _lastCpuTimes[pid] = currentCpuTime;
                        _lastCheckTimes[pid] = now;
                    }
                    else
                    {
                        _lastCpuTimes[pid] = currentCpuTime;
                        _lastCheckTimes[pid] = now;
                    }
                }
                catch (Exception ex)
                {
                    LogError($"CalcularUsoCPU Error for PID {pid}", ex);
                }
            }

            return cpuUsage;
        }

        /// <summary>
        /// Returns 0 when reading the working set throws, for example after the process has exited.
        /// </summary>
        private long ObterMemoriaProcesso(Process proc)
        {
            try
            {
                return proc.WorkingSet64;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// False both when the pid no longer exists and when opening or querying it throws.
        /// </summary>
        private bool IsProcessRunning(int pid)
        {
            try
            {
                using (var process = Process.GetProcessById(pid))
                    return !process.HasExited;
            }
            catch
            {
                return false;
            }
        }

        private void UpdateCommandLineCache()
        {
            // Skips the WMI query when the last successful refresh is under 10 seconds old.
            if ((DateTime.Now - _lastCmdUpdate).TotalSeconds < CACHE_UPDATE_INTERVAL_SECONDS) return;

            try
            {
                // Built separately so the shared cache is only touched once the full query has
                // been read.
                var newCache = new ConcurrentDictionary<int, string>();

                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, CommandLine FROM Win32_Process"))
                {
                    Parallel.ForEach(searcher.Get().Cast<ManagementObject>(),
                    obj =>
                    {
                        try
                        {
                            // Rows whose pid cannot be converted are skipped silently; a null
                            // CommandLine becomes an empty string.
                            var pid = Convert.ToInt32(obj["ProcessId"]);
                            var cmd = obj["CommandLine"]?.ToString() ?? string.Empty;
                            newCache[pid] = cmd;
                        }
                        catch { }
                    });
                }

                // Substitui toda a cache
                _cmdCache.Clear();
                foreach (var item in newCache)
                {
                    _cmdCache[item.Key] = item.Value;
                }

                // Updated only on success, so a failed refresh is retried on the next listing.
                _lastCmdUpdate = DateTime.Now;
            }
            catch (Exception ex)
            {
                LogError("UpdateCommandLineCache Error", ex);
            }
        }

        private void LoadMemoriaInstalada()
        {
            // Double-checked flag: a cheap read outside the lock, then a re-check inside it so
            // only one thread performs the WMI query.
            if (_memoriaLoaded) return;

            lock (_memoriaLock)
            {
                if (_memoriaLoaded) return;

                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            // Takes the first row's value, unboxed from its UInt64 WMI type.
                            _memoriaInstaladaCache = (ulong)obj["TotalPhysicalMemory"];
                            break;
                        }
                    }
                    _memoriaLoaded = true;
                }
                catch (Exception ex)
                {
                    LogError("LoadMemoriaInstalada Error", ex);
                }
            }
        }

        /// <summary>
        /// Appends one entry formatted as "yyyy-MM-dd HH:mm:ss - context", followed by the message,
        /// any inner message and the stack trace when an exception is given. Failures while writing
        /// are ignored.
        /// </summary>
        private static void LogError(string context, Exception ex = null)
        {
            try
            {
                var logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogConectaService.log");
                var logMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {context}";
                if (ex != null)
                {
                    logMessage += $": {ex.Message}";
                    if (ex.InnerException != null)
                    {
                        logMessage += $" | Inner: {ex.InnerException.Message}";
                    }
                    logMessage += $"\nStack Trace: {ex.StackTrace}";
                }
                File.AppendAllText(logPath, logMessage + Environment.NewLine);
            }
            catch
            {
                // Silencia erros de logging para não quebrar o serviço
            }
        }

        public void Dispose()
        {
            // Cancels and then disposes the token source; the null-conditional calls tolerate a
            // missing instance.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// Treats two entries as equal when pid, cpu and memoria strings all match; a null on
        /// either side, even both, compares unequal. The hash XORs the same three fields, so equal
        /// entries always hash alike.
        /// </summary>
        public class ProcessUtilCompara
        {
            public class ProcessComparer : IEqualityComparer<ProcessUtil>
            {
                public bool Equals(ProcessUtil process1, ProcessUtil process2)
                {
                    if (process1 == null || process2 == null)
                        return false;
                    return process1.pid == process2.pid &&
                           process1.cpu == process2.cpu &&
                           process1.memoria == process2.memoria;
                }

                public int GetHashCode(ProcessUtil process)
                {
                    if (process == null) return 0;
                    int hashPid = process.pid?.GetHashCode() ?? 0;
                    int hashCpu = process.cpu?.GetHashCode() ?? 0;
                    int hashMemoria = process.memoria?.GetHashCode() ?? 0;
                    return hashPid ^ hashCpu ^ hashMemoria;
                }
            }
        }

        /// <summary>
        /// Same field equality, but a reference check first makes two nulls, or the same instance,
        /// equal. Hashing by pid alone stays consistent because equal entries must share a pid; all
        /// samples of one pid fall into the same bucket.
        /// </summary>
        public class ProcessUtilComparaOriginal
        {
            public class ProcessComparer : IEqualityComparer<ProcessUtil>
            {
                public bool Equals(ProcessUtil process1, ProcessUtil process2)
                {
                    if (ReferenceEquals(process1, process2))
                        return true;
                    if (process1 == null || process2 == null)
                        return false;
                    return process1.pid == process2.pid &&
                           process1.cpu == process2.cpu &&
                           process1.memoria == process2.memoria;
                }

                public int GetHashCode(ProcessUtil process)
                {
                    if (process == null) return 0;
                    return process.pid?.GetHashCode() ?? 0;
                }
            }
        }
    }
}
