/*
 * Contract for the global service, hosted by Program on its own endpoint. Agents and managers
 * start sessions with their version, send pulses, and push Util snapshots and lists aimed at a
 * manager id. It also exposes error-log reading and clearing. Its callbacks go through
 * IReceiveServiceGlobal.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace PrisaZa
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IReceiveServiceGlobal))]
    public interface IServiceGlobal
    {
        /// <summary>
        /// Agents identify themselves here with signature, version, a registry flag and an origin
        /// string. The manager overload on the next line takes only a version.
        /// </summary>
        [OperationContract]
        void StartUser(int idcadcliente, int idcadusuario, string assinatura, string versao, bool registroGlobalRegedit, string origem);

        [OperationContract]
        void StartUserManager(int idcadcliente, int idcadusuario, string versao);

        [OperationContract]
        void StartUserManagerWiew(int idcadcliente, int idcadusuario);

        [OperationContract]
        void UpdateUtil(int idcadcliente, int idcadusuario, string assinaturaLocal, int idcadUserDestinoAdm, Util utilMonitor);

        /// <summary>
        /// Besides the ids, the pulse carries screen-monitoring status, a version string and a
        /// failed-logon count.
        /// </summary>
        [OperationContract]
        void SendPulso(int idcadcliente, int idcadusuario, bool monitoramentotela, string BraveZadateVersion, int numeroEventosLogonFalha);

        [OperationContract]
        void SendPulsoManager(int idcadcliente, int idcadusuarioManager);

        /// <summary>
        /// This has the same parameter shape as IService.SendComandoRemoto.
        /// </summary>
        [OperationContract]
        void SendComandoGlobal(int idcadcliente, string nomeUserManager, int idcadUserManager, int idcadUserDestino, string comando, string valueStr, string valueStrAux, int value2, int value3);

        [OperationContract]
        void SendComando(int idcadcliente, string nomeUserAdm, int idcadUserOrigem, int idcadUserDestino, string comando, string value, int value2, int value3);

        [OperationContract]
        void CheckUpdateSistema(int idcadcliente, int idcadusuario, string versao);

        [OperationContract]
        void SendListaProcessoInformationIndividual(int idcadUserEmitente, int idcadcliente, int idcadUsuarioAdm, List<ProcessUtil> listaProcessUserPc);

        [OperationContract]
        void SendListaServicesIndividual(int idcadUserEmitente, int idcadcliente, int idcadUsuarioAdm, List<ServicesUtil> listaServicesUserPc);

        [OperationContract]
        void SendListaEventosLogonFalha(int idcadcliente, int idcadUserEmitente, int idcadUserDestinoAdm, List<EventoLogonFalha> listaEventosLogonFalha);

        [OperationContract]
        void SendListaUsuarioSistemOperacional(int idcadcliente, int idcadUserEmitente, int idCadUserDestino, List<UsuarioSistemOperacional> ListarUsuariosSistemaOperacional);

        /// <summary>
        /// Two-way: the list comes back in the reply, not through a callback.
        /// </summary>
        [OperationContract]
        List<string> GetListaLogErros(string serviceName);

        /// <summary>
        /// Program.VerificaStatus calls this directly on its local ServiceGlobal with (null, true)
        /// on every timer tick, not through a channel.
        /// </summary>
        [OperationContract]
        void ClearListaLogErros(string serviceName, bool limpezaAutomatica);

        [OperationContract]
        List<string> GetListaLogGlobalTabInternoLog(string listaName);

        [OperationContract]
        void CheckVersao(int idcadcliente, int id_cadusuario, string versaoatual);

        [OperationContract]
        void ResetPC(int idcadcliente, int id_cadusuario);
    }
}
