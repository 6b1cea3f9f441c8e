/*
 * WCF contracts for the main sessionful service and its monitor-view channel. Clients open a
 * duplex session and supply a callback object. Most request operations return void, and the
 * callback contract has matching one-way members, such as GetListaLembrete with
 * ReturnListaLembrete and GetNumeroEventosLogonFalha with ReceiveNumeroEventosLogonFalha. Program
 * hosts the Service type behind both IService and IServiceMonitorView, so each contract gets its
 * own endpoint and session. The State extensions let code that holds stored callback channels read
 * their WCF communication state before calling them.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace PrisaZa
{
    /// <summary>
    /// SessionMode.Required needs a binding that supports sessions; the NetTcpBinding from
    /// Program.CriaBinding supports them. The client's callback object must implement
    /// IReceiveService.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IReceiveService))]
    public interface IService
    {
        /// <summary>
        /// This two-way operation returns its bool in the reply, so the caller blocks until the
        /// service answers.
        /// </summary>
        [OperationContract]
        bool CheckRemoteInUse(int idcadcliente, int idcadusuario, string userManagerSsid);

        /// <summary>
        /// ssidManager goes with the manager session; SendPulsoManager and CheckRemoteInUse take
        /// the same kind of value.
        /// </summary>
        [OperationContract]
        void StartUserManager(int idcadusuario, string nome_usuario, string senha, int idcadcliente, string email_cliente, string senha_cliente, string ssidManager);

        [OperationContract]
        void StartUser(int idcadcliente, int idcadusuario, string assinatura, string senha, string email_cliente);

        [OperationContract]
        void ValidaLoginUserManager(string nome_usuario, string senha, string email_cliente, string senha_cliente);

        [OperationContract]
        void ValidaDadosCliente(string emailcliente, string senhacliente);

        /// <summary>
        /// The caller passes the target database by name along with the client id. The matching
        /// callback, InsertUsuarioReturn, receives a CadUsuarioServer.
        /// </summary>
        [OperationContract]
        void InsertUsuario(int idcadcliente, string database, CadUsuarioServer cadUsuarioLocal);

        [OperationContract]
        bool UpdateCadUusuarioBanco(int idcadcliente, string database, int idcadusuario, string assinatura, string NovaDescricao, bool habilitado);

        /// <summary>
        /// This takes two strings and two ints after the command. SendComando takes one int fewer.
        /// ReceiveComando mirrors SendComando's parameters without idcadcliente.
        /// </summary>
        [OperationContract]
        void SendComandoRemoto(int idcadcliente, string nomeUserAdm, int idCadUserManager, int idcadUserDestino, string comando, String valueStr, String valueStrAux, Int32 value2, Int32 value3);

        [OperationContract]
        void SendComando(int idcadcliente, string nomeUsuarioOrigem, int idcadUserOrigem, int idcadUserDestino, string comando, String value, String value2, Int32 value3);

        [OperationContract]
        void SendPulso(int idcadcliente, int idcadusuario);

        [OperationContract]
        void SendPulsoManager(int idcadcliente, int idcadusuarioManager, String ssidManager, string nome_usuario);

        [OperationContract]
        void GetListaDashboardti(int idcadUserDestinoAdm, int idcadcliente);

        [OperationContract]
        bool UpdateCadAnotacao(int idcadcliente, string database, int idcadUsuario, CadAnotacao cadAnotacao);

        /// <summary>
        /// Unlike the other inserts, this one returns an int in the reply. somenteConfirmaLeitura
        /// is passed along with the full CadLembrete.
        /// </summary>
        [OperationContract]
        int InsertUpdateCadLembrete(int idcadUsuario, int idcadcliente, string nomeCadusuarioManager, CadLembrete cadLembrete, bool somenteConfirmaLeitura);

        [OperationContract]
        void GetListaLembrete(int idcadUsuario, int idcadManager, int idcadcliente);

        [OperationContract]
        int InsertUpdateCadNotas(int idcadUsuario, int idcadcliente, string nomeCadusuarioManager, CadNotas cadNotas);

        [OperationContract]
        void GetListaNotas(int idcadUsuario, int idcadManager, int idcadcliente);

        /// <summary>
        /// The same CadUsuarioManagerSemCallback type comes back through
        /// ReturnInserUpdatetUsuarioManager.
        /// </summary>
        [OperationContract]
        void InserUpdatetUsuarioManager(int idcadusuario, int idcadcliente, CadUsuarioManagerSemCallback cadUsuarioManager);

        [OperationContract]
        void GetListaUsuarioManager(int idcadusuario, int idcadcliente);

        [OperationContract]
        void InsertCadGrupo(int idcadusuario, int idcadcliente, CadGrupo cadGrupo);

        [OperationContract]
        void UpdateCadGrupo(int idcadusuario, int idcadcliente, CadGrupo cadGrupo);

        /// <summary>
        /// This takes a whole list. ReturnUpdateComputadorGrupo returns a list of the same type.
        /// </summary>
        [OperationContract]
        void UpdateComputadorGrupo(int idcadusuario, int idcadcliente, List<CadUsuarioServer> listaCadUsuarioServer);

        [OperationContract]
        void GetListaCadGrupo(int idcadusuario, int idcadcliente);

        [OperationContract]
        void GetNumeroEventosLogonFalha(int idcadcliente, int idcadUserManager);
    }

    /// <summary>
    /// Canal do visualizador remoto do computador: o retorno é IReceiveIServiceMonitorView.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IReceiveIServiceMonitorView))]
    public interface IServiceMonitorView
    {
        /// <summary>
        /// The parameters match IService.StartUser. Because the contract is separate, the view gets
        /// its own session and its own IReceiveIServiceMonitorView channel.
        /// </summary>
        [OperationContract]
        void StartUserMonitorView(int idcadcliente, int idcadusuario, string assinatura, string senha, string email_cliente);
    }

    /// <summary>
    /// Retornos do Service para o manager e para o computador; todos one-way como em RetornosGlobalEMonitorView.cs.
    /// </summary>
    public interface IReceiveService
    {
        /// <summary>
        /// With IsOneWay the service does not wait for the client to handle the message, and errors
        /// in the client's handler are not reported back. WCF requires one-way operations to return
        /// void.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ValidaDadosClienteReturn(CadClienteContrato cadClienteContrato);

        [OperationContract(IsOneWay = true)]
        void StartValidaUserADMReturn(CadUsuarioManager cadUsuarioManager);

        [OperationContract(IsOneWay = true)]
        void InsertUsuarioReturn(CadUsuarioServer cadUsuarioServer);

        /// <summary>
        /// The parameter order matches IService.SendComando after its idcadcliente.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReceiveComando(string nomeUsuarioOrigem, int idcadUserOrigem, int idcadUserDestino, string comando, string value, string value2, int value3);

        [OperationContract(IsOneWay = true)]
        void ReceivePulso(int idcadusuario);

        [OperationContract(IsOneWay = true)]
        void ReceivePulsoManager(int idcadcliente, int idcadusuarioManager);

        [OperationContract(IsOneWay = true)]
        void ReceiveUtil(int idcadusuario, Util util);

        [OperationContract(IsOneWay = true)]
        void ReceiveCadUsuarioUpdate(CadUsuarioServer cadUsuarioServer);

        [OperationContract(IsOneWay = true)]
        void ReceiveListaTodosUsersReturn(List<CadUsuarioServer> listaCadUsuarioServer);

        [OperationContract(IsOneWay = true)]
        void ReturnListaDashboardti(int idcadUserDestinoAdm, List<DashboardTI> listaDashboardTI);

        [OperationContract(IsOneWay = true)]
        void ReturnListaLembrete(int idcadusuario, List<CadLembrete> listaLembretes);

        [OperationContract(IsOneWay = true)]
        void ReturnListaNotas(int idcadusuario, List<CadNotas> listaNotas);

        [OperationContract(IsOneWay = true)]
        void ReturnInserUpdatetUsuarioManager(CadUsuarioManagerSemCallback cadUsuarioManager);

        [OperationContract(IsOneWay = true)]
        void ReturnGetListaUsuarioManager(List<CadUsuarioManagerSemCallback> listaCadUsuarioManager);

        [OperationContract(IsOneWay = true)]
        void ReturnInsertGrupo(CadGrupo cadGrupo);

        [OperationContract(IsOneWay = true)]
        void ReturnUpdateGrupo(CadGrupo cadGrupo);

        [OperationContract(IsOneWay = true)]
        void ReturnUpdateComputadorGrupo(List<CadUsuarioServer> listaCadUsuarioServer);

        [OperationContract(IsOneWay = true)]
        void ReturnGetListaCadGrupo(List<CadGrupo> listaCadGrupo);

        [OperationContract(IsOneWay = true)]
        void ReceiveNumeroEventosLogonFalha(int idcadUserManager, List<CadFalhaEventoLogon> lista);

        /// <summary>
        /// This carries the same List&lt;ProcessUtil&gt; that
        /// IServiceGlobal.SendListaProcessoInformationIndividual accepts, keyed here by
        /// idcadusuario.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReturnListaProcessoInformationIndividual(int idcadusuario, List<ProcessUtil> listaProcessUserPc);

        [OperationContract(IsOneWay = true)]
        void ReturnListaServicesIndividual(int idcadusuario, List<ServicesUtil> listaServicesUserPc);

        /// <summary>
        /// The parameters match IServiceGlobal.SendListaEventosLogonFalha one for one.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReceiveListaEventosLogonFalha(int idcadcliente, int idcadUserEmitente, int idcadUserDestinoAdm, List<EventoLogonFalha> listaEventosLogonFalha);

        /// <summary>
        /// The parameters match IServiceGlobal.SendListaUsuarioSistemOperacional one for one.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReceiveListaUsuarioSistemOperacional(int idcadcliente, int idcadUserEmitente, int idCadUserDestino, List<UsuarioSistemOperacional> listaUsuarioSistemOperacional);
    }

    /// <summary>
    /// Os canais de retorno guardados nos cadastros são proxies do WCF; State vem do canal.
    /// </summary>
    public static class CanalCallbackExtensions
    {
        /// <summary>
        /// The cast throws InvalidCastException if the object is not an ICommunicationObject, for
        /// example a plain test stub. Calling a channel that is Faulted or Closed throws, so
        /// callers can check State for Opened first.
        /// </summary>
        extension(IReceiveService canal) { public CommunicationState State => ((ICommunicationObject)canal).State; }
        extension(IReceiveServiceGlobal canal) { public CommunicationState State => ((ICommunicationObject)canal).State; }
        extension(IReceiveIServiceMonitorView canal) { public CommunicationState State => ((ICommunicationObject)canal).State; }
    }
}
