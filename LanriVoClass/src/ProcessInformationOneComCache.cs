/*
 * Builds a snapshot of running processes with CPU percentage, working-set bytes, owner, session,
 * command line and total installed memory, using System.Diagnostics and WMI. ListaProcessosUltra
 * first refreshes the shared command-line and owner caches (rebuilt at most once per interval),
 * loads installed memory once, then sends every Process through ProcessarProcesso in parallel. CPU
 * usage comes from per-instance baseline dictionaries, so a PID's first sample on an instance
 * reads 0 and later calls report the change since the previous call. The constructor starts one
 * pass on a separate thread to seed those baselines and caches. The nested comparers compare
 * snapshots by their pid, cpu and memoria strings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;        // NameValueCollection
using System.Diagnostics;
using System.DirectoryServices;              // DirectoryEntry / DirectorySearcher
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.IO.Pipes;
using System.Linq;
using System.Management;                     // WMI
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;              // WindowsIdentity / GenericPrincipal
using System.ServiceModel;                   // WCF ServiceHost
using System.ServiceProcess;                 // ServiceBase
using System.Threading;
using System.Threading.Tasks;
using System.Timers;                         // Timer

// Alias opcionais para evitar ambiguidade System.Drawing.Printing.PrintDocument
using PrintingPrintDocument = System.Drawing.Printing.PrintDocument;

namespace LanriVo.Class
{
    public class ProcessInformationOneComCache
    {
        // Cache estático
        private static readonly ConcurrentDictionary<int, string> _cmdCache = new ConcurrentDictionary<int, string>();
        private static readonly ConcurrentDictionary<int, string> _userCache = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Both refresh stamps start at MinValue, so the first call always rebuilds; the caches are
        /// rebuilt only when 10 or more seconds have passed, e.g. a call 4 s after a refresh reuses
        /// the old data.
        /// </summary>
        private static DateTime _lastCmdUpdate = DateTime.MinValue;
        private static DateTime _lastUserUpdate = DateTime.MinValue;
        /// <summary>
        /// Holds TotalPhysicalMemory in bytes; it stays 0 until the WMI query succeeds and returns
        /// a row.
        /// </summary>
        private static ulong _memoriaInstaladaCache = 0;
        private static bool _memoriaLoaded = false;
        private static readonly object _memoriaLock = new object();
        
        // Cache de CPU para cálculo mais preciso
        private readonly Dictionary<int, TimeSpan> _lastCpuTimes = new Dictionary<int, TimeSpan>();
        /// <summary>
        /// Together with _lastCpuTimes this keeps the previous CPU-time sample per PID; both are
        /// plain dictionaries, so every access goes through _cpuLock because ProcessarProcesso runs
        /// on parallel workers.
        /// </summary>
        private readonly Dictionary<int, DateTime> _lastCheckTimes = new Dictionary<int, DateTime>();
        private readonly object _cpuLock = new object();
        
        // Constantes
        private const int CACHE_UPDATE_INTERVAL_SECONDS = 10;
        /// <summary>
        /// Bounds used to clamp computed CPU percentages into 0..100.
        /// </summary>
        private const int MAX_CPU_PERCENTAGE = 100;
        private const double MIN_CPU_PERCENTAGE = 0.0;
        
        // Cancellation
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Kicks off a full pass in the background and discards its result; the pass fills the
        /// shared caches and this instance's CPU baselines so a later call can report non-zero CPU.
        /// </summary>
        public ProcessInformationOneComCache()
        {
            // Only thread creation and start are covered here; failures inside the pass are caught
            // and logged by ListaProcessosUltra itself.
            try
            {
                // Otimização: inicia uma thread em segundo plano que não bloqueia a inicialização
                var thread = new Thread(() =>
                {
                    ListaProcessosUltra();
                })
                {
                    // A foreground thread keeps the host process alive until this pass finishes.
                    IsBackground = false // Pode ser true se não precisar terminar o programa
                };
                thread.Start();
            }
            catch (Exception ex)
            {
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogConectaService.txt",
                    "ProcessInformationOne Error: " + ex.Message + " - " + DateTime.Now.ToString() + Environment.NewLine);
            }
        }

        /// <summary>
        /// Returns one entry per process that could be read, in no defined order because results
        /// are gathered in a ConcurrentBag from parallel workers; any failure before or during the
        /// parallel loop yields an empty list instead.
        /// </summary>
        public List<PrisaZa.ProcessUtil> ListaProcessosUltra()
        {
            var listaProcessos = new ConcurrentBag<PrisaZa.ProcessUtil>();
            // Core count and one shared timestamp are captured once so every process in this pass
            // is measured against the same instant.
            int nucleos = Environment.ProcessorCount;
            DateTime now = DateTime.UtcNow;

            try
            {
                // Atualiza caches se necessário
                UpdateCommandLineCache();
                // Each refresh returns early if its interval has not elapsed, so calling both on
                // every pass is cheap.
                UpdateUserCache();
                
                // Carrega memória instalada
                LoadMemoriaInstalada();
                // Repeated calls return immediately once the value has been loaded.
                LoadMemoriaInstalada();
                
                // Coleta processos
                var processes = Process.GetProcesses();
                
                // Otimização: usa Parallel.ForEach para processamento paralelo
                Parallel.ForEach(processes, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, 
                    (proc) =>
                    {
                        // A failure on one process is logged and the loop continues with the rest.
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
                return new List<PrisaZa.ProcessUtil>();
            }

            return listaProcessos.ToList();
        }

        /// <summary>
        /// Skips processes that have exited, then combines the CPU sample, working set, cached
        /// owner and cached command line into one ProcessUtil added to the shared bag.
        /// </summary>
        private void ProcessarProcesso(Process proc, int nucleos, DateTime now, ConcurrentBag<PrisaZa.ProcessUtil> listaProcessos)
        {
            if (proc == null) return;

            try
            {
                int pid = proc.Id;
                
                // Verifica se o processo ainda está rodando
                if (!IsProcessRunning(pid))
                    return;

                // Calcula uso de CPU com precisão
                double cpuUsage = CalcularUsoCPU(proc, pid, now, nucleos);

                // Obtém memória do processo
                long memoriaProcesso = ObterMemoriaProcesso(proc);

                // Obtém proprietário do processo
                string processOwner = null;
                // Cache miss falls back to a per-PID WMI query; only non-empty owners are stored
                // so a later pass can retry PIDs whose owner could not be read.
                if (!_userCache.TryGetValue(pid, out processOwner))
                {
                    processOwner = GetProcessOwner(pid);
                    if (!string.IsNullOrEmpty(processOwner))
                    {
                        _userCache.TryAdd(pid, processOwner);
                    }
                }
                
                // Fallback para nomes comuns
                if (string.IsNullOrEmpty(processOwner))
                {
                    // Any process whose owner stays unknown is reported as SYSTEM.
                    processOwner = "SYSTEM";
                }

                // Obtém linha de comando
                string commandLine;
                // A PID started after the last refresh has no entry, which leaves commandLine null
                // and later an empty string.
                _cmdCache.TryGetValue(pid, out commandLine);

                // The cpu string uses invariant culture with two decimals, e.g. 12.5 becomes
                // "12.50", while cpuInt truncates it to 12.
                var processUtil = new PrisaZa.ProcessUtil
                {
                    name = proc.ProcessName ?? "Unknown",
                    pid = pid.ToString(),
                    pidInt = pid,
                    cpu = cpuUsage.ToString("F2", System.Globalization.CultureInfo.InvariantCulture),
                    cpuInt = (int)cpuUsage,
                    memoria = memoriaProcesso.ToString(),
                    memoriaLong = memoriaProcesso,
                    memoriainstalada = _memoriaInstaladaCache.ToString(),
                    idSession = proc.SessionId.ToString(),
                    nameUser = processOwner,
                    commandLine = commandLine ?? string.Empty,
                    processoRunning = true
                };

                listaProcessos.Add(processUtil);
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
                using (var searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_Process WHERE ProcessId = {pid}"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        try
                        {
                            // GetOwner fills this array through its out parameters: index 0
                            // receives the user and index 1 the domain.
                            object[] args = new object[2];
                            int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", args));
                            
                            if (returnVal == 0 && args[0] != null && args[1] != null)
                            {
                                return $"{args[1]}\\{args[0]}";
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"GetProcessOwner Error for PID {pid}", ex);
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the owner cache for all processes in one WMI query, running the per-process
        /// GetOwner calls in parallel; entries are added only when GetOwner succeeds.
        /// </summary>
        private void UpdateUserCache()
        {
            if ((DateTime.Now - _lastUserUpdate).TotalSeconds < CACHE_UPDATE_INTERVAL_SECONDS)
                return;

            try
            {
                var newCache = new ConcurrentDictionary<int, string>();
                
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId FROM Win32_Process"))
                {
                    Parallel.ForEach(searcher.Get().Cast<ManagementObject>(), (obj) =>
                    {
                        try
                        {
                            int pid = Convert.ToInt32(obj["ProcessId"]);
                            object[] args = new object[2];
                            int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", args));
                            
                            if (returnVal == 0 && args[0] != null && args[1] != null)
                            {
                                string owner = $"{args[1]}\\{args[0]}";
                                newCache.TryAdd(pid, owner);
                            }
                        }
                        catch { }
                    });
                }
                
                // The shared cache is replaced only after the whole query succeeded; an exception
                // earlier jumps to the catch and leaves the previous contents in place.
                _userCache.Clear();
                foreach (var kvp in newCache)
                {
                    _userCache.TryAdd(kvp.Key, kvp.Value);
                }
                _lastUserUpdate = DateTime.Now;
                // Writes an informational line through the error log, with no exception attached.
                LogError($"UpdateUserCache - Cache updated with {_userCache.Count} users", null);
            }
            catch (Exception ex)
            {
                LogError("UpdateUserCache Error", ex);
            }
        }

        /// <summary>
        /// Returns the CPU share averaged over all cores since this instance last sampled the PID,
        /// or 0 on the first sample or on failure.
        /// </summary>
        private double CalcularUsoCPU(Process proc, int pid, DateTime now, int nucleos)
        {
            double cpuUsage = 0;
            
            lock (_cpuLock)
            {
                try
                {
                    TimeSpan currentCpuTime = proc.TotalProcessorTime;
                    
                    if (_lastCpuTimes.TryGetValue(pid, out TimeSpan lastCpuTime) && 
                        _lastCheckTimes.TryGetValue(pid, out DateTime lastCheck))
                    {
                        // Zero or negative elapsed time, as when the same pass sees a PID twice,
                        // leaves the result at 0 but still moves the baseline forward.
                        double timeDiffMs = (now - lastCheck).TotalMilliseconds;
                        
                        if (timeDiffMs > 0)
                        {
                            // Calcula uso de CPU preciso
                            cpuUsage = (currentCpuTime - lastCpuTime).TotalMilliseconds / (timeDiffMs * nucleos) * 100;
                            // Example: 500 ms of CPU time over 1000 ms on 4 cores gives 500 /
                            // (1000 * 4) * 100 = 12.5, then clamped to 0..100.
                            cpuUsage = Math.Max(MIN_CPU_PERCENTAGE, Math.Min(MAX_CPU_PERCENTAGE, cpuUsage));
                        }
                        
                        // Atualiza cache
                        _lastCpuTimes[pid] = currentCpuTime;
                        _lastCheckTimes[pid] = now;
                    }
                    else
                    {
                        // Primeira medição - define valores iniciais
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
        /// Reading WorkingSet64 can throw once the process has exited or cannot be accessed; such
        /// cases report 0 bytes.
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
        /// GetProcessById throws when the PID is no longer running, which maps to false, as does
        /// any access failure.
        /// </summary>
        private bool IsProcessRunning(int pid)
        {
            try
            {
                using (Process process = Process.GetProcessById(pid))
                    return !process.HasExited;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same refresh pattern as UpdateUserCache; a null CommandLine, common when access is
        /// denied, is stored as an empty string.
        /// </summary>
        private void UpdateCommandLineCache()
        {
            if ((DateTime.Now - _lastCmdUpdate).TotalSeconds < CACHE_UPDATE_INTERVAL_SECONDS)
                return;

            try
            {
                var newCache = new ConcurrentDictionary<int, string>();
                
                using (var searcher = new ManagementObjectSearcher("SELECT ProcessId, CommandLine FROM Win32_Process"))
                {
                    Parallel.ForEach(searcher.Get().Cast<ManagementObject>(), (obj) =>
                    {
                        try
                        {
                            int pid = Convert.ToInt32(obj["ProcessId"]);
                            string cmd = obj["CommandLine"]?.ToString() ?? string.Empty;
                            newCache[pid] = cmd;
                        }
                        catch { }
                    });
                }
                
                _cmdCache.Clear();
                foreach (var kvp in newCache)
                {
                    _cmdCache[kvp.Key] = kvp.Value;
                }
                _lastCmdUpdate = DateTime.Now;
            }
            catch (Exception ex)
            {
                LogError("UpdateCommandLineCache Error", ex);
            }
        }

        /// <summary>
        /// Double-checked lock: the outer check avoids locking after the first load, and the inner
        /// check stops a second thread that waited on the lock from querying again.
        /// </summary>
        private void LoadMemoriaInstalada()
        {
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
                            // TotalPhysicalMemory is unboxed as ulong; only the first returned row
                            // is used.
                            _memoriaInstaladaCache = (ulong)obj["TotalPhysicalMemory"];
                            break;
                        }
                    }
                    // Set only after the query completes, so a thrown exception leaves the flag
                    // false and the next call retries; an empty result still marks it loaded with
                    // 0.
                    _memoriaLoaded = true;
                }
                catch (Exception ex)
                {
                    LogError("LoadMemoriaInstalada Error", ex);
                }
            }
        }

        /// <summary>
        /// Appends a timestamped line to a log in the application base directory, adding message,
        /// inner message and stack trace when an exception is given; write failures are swallowed.
        /// </summary>
        private static void LogError(string context, Exception ex = null)
        {
            try
            {
                string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogConectaService.log");
                string message = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {context}";
                
                if (ex != null)
                {
                    message += $": {ex.Message}";
                    if (ex.InnerException != null)
                    {
                        message += $" | Inner: {ex.InnerException.Message}";
                    }
                    message += $"\nStack Trace: {ex.StackTrace}";
                }
                
                File.AppendAllText(logPath, message + Environment.NewLine);
            }
            catch
            {
                // Silenciar erros de log para não afetar o serviço principal
            }
        }

        /// <summary>
        /// Cancels and releases the token source; calling it a second time reaches Cancel on a
        /// disposed source.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// Equality over the pid, cpu and memoria strings; here two null references are treated as
        /// unequal.
        /// </summary>
        public class ProcessUtilCompara
        {
            public class ProcessComparer : IEqualityComparer<PrisaZa.ProcessUtil>
            {
                public bool Equals(PrisaZa.ProcessUtil process1, PrisaZa.ProcessUtil process2)
                {
                    if (process1 == null || process2 == null) return false;
                    
                    return process1.pid == process2.pid && 
                           process1.cpu == process2.cpu && 
                           process1.memoria == process2.memoria;
                }
                
                public int GetHashCode(PrisaZa.ProcessUtil process)
                {
                    if (process == null) return 0;
                    
                    int pidHash = process.pid?.GetHashCode() ?? 0;
                    int cpuHash = process.cpu?.GetHashCode() ?? 0;
                    int memoryHash = process.memoria?.GetHashCode() ?? 0;
                    
                    // XOR of the three string hashes, so snapshots equal under Equals always hash
                    // alike.
                    return pidHash ^ cpuHash ^ memoryHash;
                }
            }
        }

        /// <summary>
        /// Same equality rule as ProcessUtilCompara, except identical references, including two
        /// nulls, compare equal.
        /// </summary>
        public class ProcessUtilComparaOriginal
        {
            public class ProcessComparer : IEqualityComparer<PrisaZa.ProcessUtil>
            {
                public bool Equals(PrisaZa.ProcessUtil process1, PrisaZa.ProcessUtil process2)
                {
                    if (ReferenceEquals(process1, process2)) return true;
                    if (process1 == null || process2 == null) return false;

                    return process1.pid == process2.pid &&
                           process1.cpu == process2.cpu &&
                           process1.memoria == process2.memoria;
                }

                public int GetHashCode(PrisaZa.ProcessUtil process)
                {
                    if (process == null) return 0;
                    // Hashing only pid stays consistent with Equals because equal snapshots must
                    // share a pid; snapshots of the same PID with different cpu or memoria land in
                    // the same bucket.
                    return process.pid?.GetHashCode() ?? 0;
                }
            }
        }
    }
}
