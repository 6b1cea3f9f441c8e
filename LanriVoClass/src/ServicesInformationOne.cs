/*
 * Takes snapshots of the Windows services reported by WMI (Win32_Service) and reports what changed
 * between calls. The constructor starts a foreground thread whose first call stores a full
 * snapshot as the baseline. Each later call to ListaServicesInformationListaAtual takes a fresh
 * snapshot through ListaServicesInformationIndividual. It either returns the whole list and resets
 * the baseline, or returns only the services that differ from the baseline by name, start mode or
 * state, then makes the new snapshot the baseline. A lock keeps the current list and the baseline
 * consistent across threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using PrisaZa;

namespace LanriVo.Class
{
    public class ServicesInformationOne
    {
        /// <summary>
        /// Baseline that later snapshots are compared against; it is replaced after every
        /// successful full or diff call.
        /// </summary>
        private List<ServicesUtil> listaServicesUserPcAnterior = new List<ServicesUtil>();

        /// <summary>
        /// Most recent snapshot, reassigned on every call under the lock; readers outside the lock
        /// may see an empty list while a call is running.
        /// </summary>
        public List<ServicesUtil> listaServicesUserPcAtual = new List<ServicesUtil>();

        private readonly object listaLock = new object();

        public ServicesInformationOne()
        {
            try
            {
                // The first snapshot runs off the caller's thread, so construction does not wait
                // for the WMI query.
                Thread thread = new Thread(() =>
                {
                    // Passing true makes this first result the baseline, so a caller's first diff
                    // call compares against it.
                    this.ListaServicesInformationListaAtual(true);
                });
                // A foreground thread keeps the process alive until this first snapshot finishes,
                // even if the main thread ends.
                thread.IsBackground = false;
                thread.Start();
            }
            catch (Exception ex)
            {
                File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogConectaService.txt", "ServicesInformationOne Error: " + ex.Message + " - " + DateTime.Now.ToString() + Environment.NewLine);
            }
        }

        /// <summary>
        /// Returns the full snapshot when novaListaCompleta is true or no baseline exists;
        /// otherwise it returns only new or changed services. An empty query result is returned as
        /// is without touching the baseline.
        /// </summary>
        public List<ServicesUtil> ListaServicesInformationListaAtual(bool novaListaCompleta)
        {
            List<ServicesUtil> list;
            // One call at a time: the constructor's first snapshot and a caller's call would
            // otherwise overwrite each other's current list and baseline.
            lock (listaLock)
            {
                // Cleared first so that, if anything below throws before reassignment, the catch
                // returns an empty list rather than the previous snapshot.
                this.listaServicesUserPcAtual = new List<ServicesUtil>();
                try
                {
                    this.listaServicesUserPcAtual = this.ListaServicesInformationIndividual();
                    // A null or empty baseline forces a full snapshot, so the first diff call
                    // after an empty baseline returns everything instead of comparing against
                    // nothing.
                    if (novaListaCompleta || this.listaServicesUserPcAnterior == null || this.listaServicesUserPcAnterior != null && this.listaServicesUserPcAnterior.Count == 0)
                    {
                        // A copy is stored, so later reassignment of the current list cannot alter
                        // the baseline's contents.
                        this.listaServicesUserPcAnterior = new List<ServicesUtil>(this.listaServicesUserPcAtual);
                        list = this.listaServicesUserPcAnterior;
                    }
                    else if (this.listaServicesUserPcAtual == null || this.listaServicesUserPcAtual.Count <= 0 || this.listaServicesUserPcAnterior == null || this.listaServicesUserPcAnterior.Count <= 0)
                    {
                        // Reached only when the current snapshot is empty, since an empty baseline
                        // is handled above. The baseline is kept, so a failed or empty WMI query
                        // does not wipe it and trigger a flood of "new" services next time.
                        list = this.listaServicesUserPcAtual;
                    }
                    else
                    {
                        // Except keeps current services with no baseline entry equal on Name,
                        // StartMode and State, with duplicates collapsed. Example: baseline {A
                        // Running Auto} and current {A Stopped Auto, B Running Manual} returns
                        // both. Services that disappeared are not reported.
                        List<ServicesUtil> listaNovosOuAlterados = this.listaServicesUserPcAtual.Except(this.listaServicesUserPcAnterior, new ServicesUtilCompara.ServiceComparer()).ToList();
                        // The new snapshot becomes the baseline, so each change is reported only
                        // once.
                        this.listaServicesUserPcAnterior = new List<ServicesUtil>(this.listaServicesUserPcAtual);
                        Console.WriteLine("COMPARA DIFERENCA listaComparacao: " + listaNovosOuAlterados.Count);
                        list = listaNovosOuAlterados;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ConectaServices ServicesInformationOne - ListaServicesInformationCompara:" + ex.Message);
                    File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogConectaService.txt", "ConectaServices ServicesInformationOne ListaServicesInformationCompara Error: " + ex.Message + " - " + DateTime.Now.ToString() + Environment.NewLine);
                    // The error is logged and whatever current list exists is returned, so the
                    // caller still gets a list, possibly empty.
                    list = this.listaServicesUserPcAtual;
                }
            }
            return list;
        }

        public List<ServicesUtil> ListaServicesInformationIndividual()
        {
            List<ServicesUtil> servicesUtils = new List<ServicesUtil>();
            try
            {
                // Both the searcher and the result collection are disposed when enumeration ends.
                using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service"))
                {
                    using (ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
                    {
                        foreach (ManagementObject managementObject in managementObjectCollection)
                        {
                            // A per-service try means one unreadable entry is skipped and logged
                            // while the rest are still collected.
                            try
                            {
                                // Missing WMI values become empty strings, so Name is never null
                                // here, which the comparer's hash on Name depends on.
                                ServicesUtil servicesUtil = new ServicesUtil()
                                {
                                    Name = (managementObject["Name"] != null ? managementObject["Name"].ToString() : string.Empty),
                                    DisplayName = (managementObject["DisplayName"] != null ? managementObject["DisplayName"].ToString() : string.Empty),
                                    Description = (managementObject["Description"] != null ? managementObject["Description"].ToString() : string.Empty),
                                    State = (managementObject["State"] != null ? managementObject["State"].ToString() : string.Empty),
                                    StartMode = (managementObject["StartMode"] != null ? managementObject["StartMode"].ToString() : string.Empty),
                                    Status = (managementObject["Status"] != null ? managementObject["Status"].ToString() : string.Empty),
                                    AcceptStop = (managementObject["AcceptStop"] != null ? managementObject["AcceptStop"].ToString() : string.Empty),
                                    PathName = (managementObject["PathName"] != null ? managementObject["PathName"].ToString() : string.Empty)
                                };
                                servicesUtils.Add(servicesUtil);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("ConectaServices ServicesInformationOne ListaServicesInformationIndividual: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                // A failed query yields whatever was collected so far, often an empty list, and
                // does not throw to the caller.
                Console.WriteLine("ConectaServices ServicesInformationOne ListaServicesInformationIndividual Geral Erro: " + ex1.Message);
            }
            // Sorted by display name, so the full list and the diff come back in a predictable
            // order.
            return servicesUtils.OrderBy(x => x.DisplayName).ToList();
        }

        /// <summary>
        /// Reads the same eight Win32_Service properties through the Properties collection. Unlike
        /// ListaServicesInformationIndividual, it leaves a field unset when the value is null or
        /// empty instead of storing an empty string.
        /// </summary>
        public List<ServicesUtil> ListaServicesInformationIndividualBom()
        {
            List<ServicesUtil> servicesUtils = new List<ServicesUtil>();
            try
            {
                using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service");
                using ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                string name = null;
                string displayName = null;
                string description = null;
                string state = null;
                string startMode = null;
                string status = null;
                string pathName = null;
                string acceptStop = null;
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    // Entries without a property collection are skipped before any value is read.
                    if (managementObject == null || managementObject.Properties == null)
                    {
                        continue;
                    }
                    // The locals are reset on every iteration, so a null value cannot carry over
                    // the previous service's data.
                    name = null;
                    displayName = null;
                    description = null;
                    state = null;
                    startMode = null;
                    status = null;
                    pathName = null;
                    acceptStop = null;
                    try
                    {
                        // The Properties indexer throws for a property name the object lacks; the
                        // catch below then skips just that service.
                        if (managementObject.Properties["Name"].Value != null)
                        {
                            name = managementObject.Properties["Name"].Value.ToString();
                        }
                        if (managementObject.Properties["DisplayName"].Value != null)
                        {
                            displayName = managementObject.Properties["DisplayName"].Value.ToString();
                        }
                        if (managementObject.Properties["Description"].Value != null)
                        {
                            description = managementObject.Properties["Description"].Value.ToString();
                        }
                        if (managementObject.Properties["State"].Value != null)
                        {
                            state = managementObject.Properties["State"].Value.ToString();
                        }
                        if (managementObject.Properties["StartMode"].Value != null)
                        {
                            startMode = managementObject.Properties["StartMode"].Value.ToString();
                        }
                        if (managementObject.Properties["Status"].Value != null)
                        {
                            status = managementObject.Properties["Status"].Value.ToString();
                        }
                        if (managementObject.Properties["AcceptStop"].Value != null)
                        {
                            acceptStop = managementObject.Properties["AcceptStop"].Value.ToString();
                        }
                        if (managementObject.Properties["PathName"].Value != null)
                        {
                            pathName = managementObject.Properties["PathName"].Value.ToString();
                        }
                        ServicesUtil servicesUtil = new ServicesUtil();
                        // Only non-empty values are copied, so any field not set here keeps the
                        // default from the ServicesUtil constructor.
                        if (!string.IsNullOrEmpty(name))
                        {
                            servicesUtil.Name = name;
                        }
                        if (!string.IsNullOrEmpty(displayName))
                        {
                            servicesUtil.DisplayName = displayName;
                        }
                        if (!string.IsNullOrEmpty(description))
                        {
                            servicesUtil.Description = description;
                        }
                        if (!string.IsNullOrEmpty(state))
                        {
                            servicesUtil.State = state;
                        }
                        if (!string.IsNullOrEmpty(startMode))
                        {
                            servicesUtil.StartMode = startMode;
                        }
                        if (!string.IsNullOrEmpty(status))
                        {
                            servicesUtil.Status = status;
                        }
                        if (!string.IsNullOrEmpty(acceptStop))
                        {
                            servicesUtil.AcceptStop = acceptStop;
                        }
                        if (!string.IsNullOrEmpty(pathName))
                        {
                            servicesUtil.PathName = pathName;
                        }
                        if (servicesUtil != null)
                        {
                            servicesUtils.Add(servicesUtil);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("ConectaServices ServicesInformationOne - ListaServicesInformationIndividual Error cod0: " + ex.Message);
                    }
                }
            }
            catch (Exception ex1)
            {
                Console.WriteLine("ConectaServices ServicesInformationOne ListaServicesInformationIndividual:" + ex1.Message);
            }
            // Returned in the same display-name order as the other snapshot method.
            return servicesUtils.OrderBy(x => x.DisplayName).ToList();
        }
    }
}
