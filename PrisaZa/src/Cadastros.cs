/*
 * Holds the small data contracts for notes, reminders, groups, logon-failure counts, dashboard
 * rows and update files. ConexaoBanco maps CadAnotacao, CadLembrete, CadNotas and CadGrupo column
 * by column. The last four types declare no members and implement IExtensibleDataObject, so
 * DataContractSerializer keeps every incoming field in ExtensionData and writes it out again on
 * resend.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrisaZa
{
    [DataContract]
    public class CadAnotacao
    {
        [DataMember] public string anotacao { get; set; }
        [DataMember] public string anotacao_manutencao { get; set; }
        [DataMember] public string anotacao_pendencias { get; set; }
    }

    [DataContract]
    public class CadLembrete
    {
        [DataMember] public int id { get; set; }
        [DataMember] public int idcadusuario { get; set; }
        [DataMember] public string lembrete { get; set; }
        [DataMember] public string data_lembrete { get; set; }
        /// <summary>
        /// On insert or update this is overwritten with the acting manager's name, not taken from
        /// the object.
        /// </summary>
        [DataMember] public string usuario_manager { get; set; }
        /// <summary>
        /// lido and usuario_leitura are set together only by the confirm-reading path of
        /// InsertUpdateCadLembrete.
        /// </summary>
        [DataMember] public bool lido { get; set; }
        [DataMember] public string usuario_leitura { get; set; }
    }

    [DataContract]
    public class CadNotas
    {
        [DataMember] public int id { get; set; }
        [DataMember] public int idcadusuario { get; set; }
        [DataMember] public string nota { get; set; }
        [DataMember] public string usuario_manager { get; set; }
        /// <summary>
        /// The server stamps this with its local time in MM/dd/yyyy HH:mm:ss on insert only;
        /// updates leave it unchanged.
        /// </summary>
        [DataMember] public string data_cadastro { get; set; }
    }

    [DataContract]
    public class CadGrupo
    {
        [DataMember] public int id { get; set; }
        [DataMember] public string nome { get; set; }
        [DataMember] public string usuario_manager { get; set; }
    }

    [DataContract]
    public class CadFalhaEventoLogon
    {
        [DataMember] public int idCadUsuario { get; set; }
        /// <summary>
        /// Count of failed logon events for the computer named by idCadUsuario.
        /// </summary>
        [DataMember] public int numeroEventosLogonFalha { get; set; }
    }

    [DataContract]
    public class DashboardTI
    {
        [DataMember] public int idcadusuario { get; set; }
        [DataMember] public string assinatura { get; set; }
        [DataMember] public int id_cadgrupo { get; set; }
        [DataMember] public string descricaocadusuario { get; set; }
        [DataMember] public bool statusService { get; set; }
        /// <summary>
        /// Memory and CPU figures travel as text, not numbers.
        /// </summary>
        [DataMember] public string meminstalada { get; set; }
        [DataMember] public string memfree { get; set; }
        [DataMember] public string cpu { get; set; }
        [DataMember] public List<SistemRestoreShadow> sistemrestoreshadow { get; set; }
    }

    [DataContract]
    public class CadFileUpdate
    {
        [DataMember] public string filename { get; set; }
        [DataMember] public long filelen { get; set; }
        /// <summary>
        /// The whole file content travels in one byte array inside the message.
        /// </summary>
        [DataMember] public byte[] filebyte { get; set; }
    }

    // Itens que o agente envia e o servidor só repassa ao manager: os campos que o servidor não
    // conhece seguem intactos pelo ExtensionData.
    [DataContract]
    public class EventoLogonFalha : IExtensibleDataObject
    {
        /// <summary>
        /// The serializer fills this with every field of the incoming item. With no [DataMember]
        /// declared, nothing is kept outside it.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class UsuarioSistemOperacional : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class Discos : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract]
    public class SistemRestoreShadow : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
