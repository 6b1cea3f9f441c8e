/*
 * Data contracts for the machine snapshot an agent sends. UtilDesktop holds the fields shown to a
 * manager, and Util adds restore points and account names. Util is the declared type in both
 * IServiceGlobal.UpdateUtil and IReceiveService.ReceiveUtil, so the full derived object travels
 * both ways. Most values, even numeric ones, are strings that readers must parse themselves.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrisaZa
{
    // Informações da máquina que o manager vê na tela.
    [DataContract]
    public class UtilDesktop
    {
        /// <summary>
        /// id identifies the snapshot record, while idcadcliente and idcadusuario link it to the
        /// client and the computer.
        /// </summary>
        [DataMember] public int id { get; set; }
        [DataMember] public int idcadcliente { get; set; }
        [DataMember] public int idcadusuario { get; set; }
        [DataMember] public string osbuildNumber { get; set; }
        [DataMember] public string osdescription { get; set; }
        [DataMember] public string osbits { get; set; }
        [DataMember] public string version { get; set; }
        [DataMember] public string pontosombra { get; set; }
        [DataMember] public string nomecomputador { get; set; }
        /// <summary>
        /// Memory, CPU and port values are kept as text, so a reader must parse them before any
        /// arithmetic.
        /// </summary>
        [DataMember] public string memoriainstalada { get; set; }
        [DataMember] public string memoriafree { get; set; }
        [DataMember] public string cpuname { get; set; }
        [DataMember] public string cputype { get; set; }
        [DataMember] public string cpulogico { get; set; }
        [DataMember] public string cpucores { get; set; }
        [DataMember] public string cpupercentage { get; set; }
        [DataMember] public string ippublico { get; set; }
        [DataMember] public string redegruporede { get; set; }
        [DataMember] public string redeiplocal { get; set; }
        [DataMember] public string redemascara { get; set; }
        [DataMember] public string redegateway { get; set; }
        [DataMember] public string redeserverdns { get; set; }
        [DataMember] public string redemacaddress { get; set; }
        [DataMember] public string rdpPorta { get; set; }
        [DataMember] public string tipoDispositivo { get; set; }
        [DataMember] public string marcaDispositivo { get; set; }
        [DataMember] public string modeloDispositivo { get; set; }
        /// <summary>
        /// The field is null unless the sender fills it, so readers should check before iterating.
        /// </summary>
        [DataMember] public List<Discos> listaDiscos { get; set; }
    }

    // Informações completas enviadas pelo agente (UpdateUtil) e gravadas no banco.
    [DataContract]
    public class Util : UtilDesktop
    {
        /// <summary>
        /// Only present on Util, so anything typed as UtilDesktop does not carry the shadow list or
        /// the account list.
        /// </summary>
        [DataMember] public List<SistemRestoreShadow> listaDiscoshadow { get; set; }
        [DataMember] public List<string> listaccountuser { get; set; }
    }
}
