/*
 * Data contract for one process sent over WCF. Several values come twice, as display text (pid,
 * cpu, memoria) and as numbers (pidInt, cpuInt, memoriaLong), so callers can sort, as Program does
 * by pidInt.
 */
using System.Runtime.Serialization;

namespace PrisaZa
{
    [DataContract]
    public class ProcessUtil
    {
        [DataMember] public string name { get; set; }
        [DataMember] public string pid { get; set; }
        [DataMember] public int pidInt { get; set; }
        [DataMember] public string cpu { get; set; }
        [DataMember] public int cpuInt { get; set; }
        [DataMember] public string memoria { get; set; }
        [DataMember] public long memoriaLong { get; set; }
        [DataMember] public string memoriainstalada { get; set; }
        [DataMember] public string idSession { get; set; }
        [DataMember] public string nameUser { get; set; }
        [DataMember] public string commandLine { get; set; }
        [DataMember] public bool processoRunning { get; set; }
    }
}
