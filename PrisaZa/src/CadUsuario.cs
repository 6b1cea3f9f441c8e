/*
 * Defines computer and manager records in two layers each. A base with [DataMember] fields travels
 * over WCF, and a subclass adds the callback channels, pulse counters and status flags the server
 * keeps in memory. ConexaoBanco fills either layer through its generic row readers, LeUsuario<T>
 * and LeManager<T>, so one column mapping serves both. None of the members added in the subclasses
 * carry [DataMember].
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PrisaZa
{
    // Computador (agente) como vai para o manager.
    [DataContract]
    public class CadUsuarioServer
    {
        /// <summary>
        /// Row id in the cadusuario table; with assinatura, senha, idcliente and emailcliente it
        /// must match an enabled row in ValidaUsuario.
        /// </summary>
        [DataMember] public int id { get; set; }
        [DataMember] public string assinatura { get; set; }
        [DataMember] public string descricao { get; set; }
        [DataMember] public string nome { get; set; }
        [DataMember] public string senha { get; set; }
        [DataMember] public string grupo { get; set; }
        [DataMember] public int id_cadgrupo { get; set; }
        [DataMember] public bool tipo_adm { get; set; }
        [DataMember] public string datainstalacao { get; set; }
        [DataMember] public int idcliente { get; set; }
        [DataMember] public string emailcliente { get; set; }
        [DataMember] public string senhacliente { get; set; }
        /// <summary>
        /// Built from three note columns of the same cadusuario row when it is read from the
        /// database.
        /// </summary>
        [DataMember] public CadAnotacao cadAnotacao { get; set; }
        [DataMember] public List<CadLembrete> listaCadLembrete { get; set; }
        [DataMember] public bool habilitado { get; set; }
        [DataMember] public string versao { get; set; }
        [DataMember] public string ultimaDataOnline { get; set; }
        [DataMember] public string ippublico { get; set; }
        /// <summary>
        /// speedInternet and the screen fields are not among the columns LeUsuario reads, so they
        /// stay at their defaults after a database read.
        /// </summary>
        [DataMember] public int speedInternet { get; set; }
        [DataMember] public bool monitoramentotela { get; set; }
        [DataMember] public List<Monitores> listaMonitores { get; set; }
        [DataMember] public int monitornumber { get; set; }
        [DataMember] public int boundScreenWidth { get; set; }
        [DataMember] public int boundScreenHeight { get; set; }
        [DataMember] public bool statusServiceGlobal { get; set; }
        [DataMember] public int countPulsoServicoGlobal { get; set; }
        [DataMember] public bool statusRemoto { get; set; }
        [DataMember] public int countPulsoRemoto { get; set; }
        [DataMember] public bool statusRemotoRuning { get; set; }
        [DataMember] public string consultorRemotoRuning { get; set; }
        [DataMember] public UtilDesktop utilDesktop { get; set; }
        [DataMember] public Util utilHistoricoDb { get; set; }
    }

    // Computador como o servidor o mantém: canais de retorno e contadores ficam só no servidor.
    public class CadUsuarioLista : CadUsuarioServer
    {
        /// <summary>
        /// Channels and counters below live only in server memory; none of them is filled from the
        /// database rows.
        /// </summary>
        public IReceiveService callback { get; set; }
        public IReceiveServiceGlobal callbackGlobal { get; set; }
        public IReceiveServiceGlobal CallbackGlobalRemotoAtivo { get; set; }
        public IReceiveIServiceMonitorView CallbackRemoto { get; set; }
        public string database { get; set; }
        public int idcadinformacaoutil { get; set; }
        public Util utilMonitor { get; set; }
        public int countPulsoServicoGlobalVivo { get; set; }
        public int countPulsoRemotoRuning { get; set; }
        public int countPulsoHostTransfer { get; set; }
        public bool statusTransferHost { get; set; }
        public string braveZadateVersion { get; set; }
        public int numeroEventosLogonFalha { get; set; }
        public bool registroGlobalRegedit { get; set; }
        public bool update { get; set; }
        public string userManagerSsid { get; set; }
    }

    /// <summary>
    /// Manager record without callback channels. Every field except database is read from
    /// cadusuariomanager by LeManager.
    /// </summary>
    [DataContract]
    public class CadUsuarioManagerSemCallback
    {
        [DataMember] public int id { get; set; }
        [DataMember] public string nome { get; set; }
        [DataMember] public string senha { get; set; }
        [DataMember] public int idcliente { get; set; }
        /// <summary>
        /// ValidaUsuarioManager matches these two against the contract's credentials, together with
        /// nome and senha.
        /// </summary>
        [DataMember] public string email_cliente { get; set; }
        [DataMember] public string senha_cliente { get; set; }
        [DataMember] public bool tipo_adm { get; set; }
        [DataMember] public bool habilitado { get; set; }
        [DataMember] public string data_cadastro { get; set; }
        /// <summary>
        /// Boolean switches from oneview_monitor to logonfalhaevento, each stored in a column of
        /// the same name and always written together by InsertUpdateCadUsuarioManager.
        /// </summary>
        [DataMember] public bool oneview_monitor { get; set; }
        [DataMember] public bool anotacao { get; set; }
        [DataMember] public bool dashboard { get; set; }
        [DataMember] public bool processos { get; set; }
        [DataMember] public bool servicos { get; set; }
        [DataMember] public bool reiniciapc { get; set; }
        [DataMember] public bool desligapc { get; set; }
        [DataMember] public bool ti { get; set; }
        [DataMember] public bool explorerremoto { get; set; }
        [DataMember] public bool logonfalhaevento { get; set; }
        [DataMember] public string database { get; set; }
    }

    /// <summary>
    /// Marked [DataContract], but the members added here have no [DataMember], so only the base
    /// fields are serialized. The callbacks and online state stay on the server.
    /// </summary>
    [DataContract]
    public class CadUsuarioManager : CadUsuarioManagerSemCallback
    {
        public IReceiveService callback { get; set; }
        public IReceiveServiceGlobal callbackGlobal { get; set; }
        public int countPulsoManager { get; set; }
        public bool managerOnline { get; set; }
        public string managerrunning { get; set; }
        public string userManagerSsid { get; set; }
    }
}
