/*
 * Keeps an in-memory registry of client contracts and routes traffic between monitored computers
 * and manager devices over duplex WCF callback channels. Each contract in the static
 * listClienteContrato holds two dictionaries: listaUsuariosDic for computers and
 * listaUsuarioManagerDic for managers. preencheListaClienteServer rebuilds the registry from the
 * main database and must run before the three per-contract loaders, which walk it and fill each
 * contract from its own database. Computers bind their callback with StartUser and keep it alive
 * with SendPulso. Each call to CheckUserStatusUsuario counts missed beats and marks stale entries
 * offline, broadcasting changes to managers through EnviaCadUsuarioUpdateParaManager. Static
 * string lists collect log lines that managers read and trim through the log methods.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;

namespace PrisaZa
{
    #region Implementação Interface

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public partial class ServiceGlobal : IServiceGlobal
    {
        /// <summary>
        /// Reference version that client versions are compared with by string equality. It is
        /// static, so every per-session instance sees the same value. It stays "0" until
        /// SetNumeroVersao replaces it. StartUser, CheckUpdateSistema and
        /// CheckUpdateSistemaManualNoLogon treat any difference as a reason to push the update
        /// files. CheckVersao sends it to a computer as a command value.
        /// </summary>
        private static string versaoOne = "0"; // Controle Atualização Service
        private int versaoManager = 1110; // Controle Atualização Manager


        /// <summary>
        /// Registry of contracts keyed by contract id, shared by all sessions because the class is
        /// created per session. The outer map is concurrent, but the user and manager dictionaries
        /// inside each contract are plain Dictionary instances. preencheListaClienteServer replaces
        /// this whole object rather than clearing it.
        /// </summary>
        public static ConcurrentDictionary<int, CadClienteContrato> listClienteContrato = new ConcurrentDictionary<int, CadClienteContrato>();

        /// <summary>
        /// Error logs, one per service area. GetListaLogErros and ClearListaLogErros select them by
        /// name: "service" selects listaErrosService, "serviceMonitorView" the monitor-view list,
        /// "serviceGlobal" listaErrosServiceGlobal, "serviceRemoto" the remote list,
        /// "serviceTransfer" the transfer list and "conexaoBanco" the database list. Nearly every
        /// catch in this class writes to listaErrosServiceGlobal.
        /// </summary>
        public static List<string> listaErroServiceRemoto = new List<string>();
        public static List<string> listaErroServiceMonitorView = new List<string>();
        public static List<string> listaErrosService = new List<string>();
        public static List<string> listaErrosServiceGlobal = new List<string>();
        public static List<string> listaErrosServiceTransfer = new List<string>();
        public static List<string> listaErrosConexaoBanco = new List<string>();

        /// <summary>
        /// Activity logs read by GetListaLogGlobalTabInternoLog under the names "login", "update",
        /// "setoff" and "pulso". StartUser fills the login log, the update-push methods fill the
        /// update log, CheckUserStatusUsuario fills the set-off log, and SendPulso fills the pulse
        /// log. The automatic trim in ClearListaLogErros caps each of them with its own threshold.
        /// </summary>
        public static List<string> listaGlobalLoginLog = new List<string>();
        public static List<string> listaGlobalUpdateLog = new List<string>();
        public static List<string> listaGlobalSetOffLog = new List<string>();
        public static List<string> listaGlobalPulsoLog = new List<string>();

        #region Inicialização Cliente
        /// <summary>
        /// Registers a monitored computer for this session. The call goes through only when the
        /// contract exists, the user id is in listaUsuariosDic, the stored id matches and the
        /// stored assinatura equals the one sent. On success it stores the caller's callback
        /// channel, resets the pulse counters, records the version and time online, and saves that
        /// time to the contract database. It then broadcasts the user to the managers and, if a
        /// reference version has been set and differs, pushes the update files.
        /// </summary>
        void IServiceGlobal.StartUser(int idcadcliente, int idcadusuario, string assinatura, string versao, bool registroGlobalRegedit ,string origem)
        {
            try
            {
                // ContainsKey followed by the indexer is two separate lookups. If
                // preencheListaClienteServer replaces the registry between them, the indexer can
                // throw, and the catch below logs that as a login error.
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    // An unknown contract or unknown user id falls through without any log line.
                    // Only a user that is found but fails the id or signature check reaches the
                    // log in the else branch.
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadusuario))
                    {
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadusuario];
                        // Só o computador com a sua assinatura toma o canal de comandos e atualizações.
                        if (cadusuario != null && cadusuario.id == idcadusuario && cadusuario.assinatura.Equals(assinatura))
                        {
                            // The channel taken here belongs to the current session. Storing it on
                            // the shared user object is what lets calls arriving on other
                            // sessions, such as SendComando, SendComandoGlobal, ResetPC or the
                            // update push, reach this computer later.
                            cadusuario.callbackGlobal = OperationContext.Current.GetCallbackChannel<IReceiveServiceGlobal>();
                            cadusuario.statusServiceGlobal = true;
                            // Marks the computer online and zeroes the missed-beat counter.
                            // CheckUserStatusUsuario then needs four consecutive ticks without a
                            // beat before it marks the computer offline again.
                            cadusuario.countPulsoServicoGlobal = 0;

                            // Restarts the count of beats received, which SendPulso increments and
                            // wraps back to zero after it exceeds 1000.
                            cadusuario.countPulsoServicoGlobalVivo = 0;
                            // Every start clears the tipo_adm flag on the server copy, whatever
                            // the database held. EnviaListaCadusuario and
                            // EnviaCadUsuarioUpdateParaManager pass that cleared value on to the
                            // managers.
                            cadusuario.tipo_adm = false;


                            // Only stored on the server copy; nothing shown here reads it apart
                            // from this assignment.
                            cadusuario.registroGlobalRegedit = registroGlobalRegedit;

                            // The text format is month first with a 24-hour clock. The same string
                            // goes to the log, the database update and the manager broadcast, so
                            // all three carry an identical timestamp.
                            cadusuario.ultimaDataOnline = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                            cadusuario.versao = versao;

                            // The state of the fresh channel is included so a login can be matched
                            // later with pulse-log entries that report a rebuilt or faulted
                            // channel.
                            if (cadusuario.callbackGlobal != null)
                                listaGlobalLoginLog.Add("ServiceGlobal Start Id: " + cadusuario.id + " descricao: " + cadusuario.descricao + " state: " + cadusuario.callbackGlobal.State + " versao: " + versao + " origem: " + origem + "data: " + cadusuario.ultimaDataOnline);
                            else
                                listaGlobalLoginLog.Add("ServiceGlobal Start Id: " + cadusuario.id + " descricao: " + cadusuario.descricao + " state: " + "cadusuario.callbackGlobal null " + " versao: " + versao + " origem: " + origem + "data: " + cadusuario.ultimaDataOnline);


                            // Update na Tabela CadUsuario Data online
                            if (!string.IsNullOrEmpty(cadusuario.database))
                                updateCadUsuarioDataOnline(cadusuario.database, cadusuario.id, cadusuario.ultimaDataOnline);

                            // Sincroniza o aparecimento com o Manager Connected pois em algumas Thread o  CadUsuario Online não aparece no Manager
                            EnviaCadUsuarioUpdateParaManager(cadusuario, cadusuario.idcliente);

                            // Check Update Service
                            if (setouVersoes && !versaoOne.Equals(versao))
                            {
                                // Any version text different from the reference, older or newer,
                                // triggers the push, because the check is plain string equality.
                                // For example, reference "2.1" and client "2.0" push the files,
                                // and so would client "2.2". Before SetNumeroVersao has run,
                                // setouVersoes is false and no push happens at login.
                                CheckUpdateSistemaManualNoLogon(cadusuario,versao);
                            }
                        }
                        else
                        {
                            // A user whose id differs from the key it is stored under, or whose
                            // signature does not match, is logged here with the ids received, so a
                            // rejected login can be traced without changing the stored callback.
                            if (cadusuario != null)
                                listaGlobalLoginLog.Add("ServiceGlobal cadusuario.id != idcadusuarioStart  Id: " + idcadusuario + " cadusuario.id: " + cadusuario.id + " descricao: " + cadusuario.descricao + " versao: " + versao + " origem: " + origem + "data: " + cadusuario.ultimaDataOnline);
                            else
                                listaGlobalLoginLog.Add("ServiceGlobal Start cadusuario null idcadcliente: " + idcadcliente + " idcadusuario: " + idcadusuario + " assinatura: " + assinatura + " + versao: " + versao + "origem: " + origem);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only written to the console and the login log. The caller gets no
                // error back, because the method returns nothing and the exception is swallowed.
                Console.WriteLine("ServiceGlobal StartUser Error: " + e.Message);
                listaGlobalLoginLog.Add("ServiceGlobal StartUser Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // New: AdmAdminGlobal.
        void IServiceGlobal.StartUserManager(int idcadcliente, int idcadusuario, string versao)
        {
            // Binds the global callback of a manager device to the current session. Unlike
            // StartUser, it checks only that the contract and manager id exist and match; no
            // signature is compared and no counters are touched.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cliente_aux = listClienteContrato[idcadcliente];
                    if (cliente_aux != null && cliente_aux.listaUsuarioManagerDic.ContainsKey(idcadusuario))
                    {
                        CadUsuarioManager cadusuario = cliente_aux.listaUsuarioManagerDic[idcadusuario];
                        if (cadusuario != null && cadusuario.id == idcadusuario)
                        {
                            // Only callbackGlobal is assigned. The separate callback field, which
                            // the forwarding methods and the manager broadcasts use, is left as it
                            // was.
                            cadusuario.callbackGlobal = OperationContext.Current.GetCallbackChannel<IReceiveServiceGlobal>();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IServiceGlobal StartUserManager Error: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal StartUserManager Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // New: AdmAdminWiew.
        void IServiceGlobal.StartUserManagerWiew(int idcadcliente, int idcadusuario)
        {
            // Binds a remote-view channel, but it looks the id up among computers in
            // listaUsuariosDic rather than among managers. The channel goes into
            // CallbackGlobalRemotoAtivo, which keeps it apart from the computer's own
            // callbackGlobal.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cliente_aux = listClienteContrato[idcadcliente];
                    if (cliente_aux != null && cliente_aux.listaUsuariosDic.ContainsKey(idcadusuario))
                    {
                        CadUsuarioLista cadusuario = cliente_aux.listaUsuariosDic[idcadusuario];
                        if (cadusuario != null && cadusuario.id == idcadusuario)
                        {
                            cadusuario.CallbackGlobalRemotoAtivo = OperationContext.Current.GetCallbackChannel<IReceiveServiceGlobal>();
                            // Turns on the remote flag that CheckUserStatusUsuario ages. With the
                            // counter at zero, two ticks without another call here switch
                            // statusRemoto back off and broadcast the change.
                            cadusuario.statusRemoto = true;
                            cadusuario.countPulsoRemoto = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IServiceGlobal StartUserManagerWiew Error: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal StartUserManagerWiew Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        #endregion

        //OLD: Acompanhamento.
        void IServiceGlobal.UpdateUtil(int idcadcliente, int idcadusuario, string assinaturaLocal, int idcadUserDestinoAdm, Util utilMonitor)
        {
            // Receives a hardware and network snapshot from a computer. The user must match by id
            // and signature, and the report also counts as a heartbeat. The snapshot is stored as
            // the current monitor data, saved to the contract database, and reduced to a
            // UtilDesktop summary that the manager broadcasts carry.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadusuario))
                    {
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadusuario];
                        if (cadusuario != null && cadusuario.id == idcadusuario && cadusuario.assinatura.Equals(assinaturaLocal))
                        {
                            cadusuario.statusServiceGlobal = true;
                            cadusuario.countPulsoServicoGlobal = 0;
                            // Reading utilMonitor.ippublico here means a null snapshot throws
                            // before anything is stored, and the catch below logs it. The same
                            // value is copied again a few lines down, but only when it is not
                            // empty.
                            cadusuario.ippublico = utilMonitor.ippublico;

                            //Atualiza Ids do Util
                            utilMonitor.idcadcliente = cadusuario.idcliente;
                            utilMonitor.idcadusuario = cadusuario.id;
                            // The row id returned by the previous save is passed back in, and the
                            // value returned by this save replaces it below. On the first report,
                            // or after a failed save, this id is 0.
                            utilMonitor.id = cadusuario.idcadinformacaoutil;                        

                            cadusuario.utilMonitor = utilMonitor;

                            // The history copy is filled only when it is still empty. Once
                            // preencheListaUsuarioServerUtil or the first report has set it, later
                            // reports replace utilMonitor but not utilHistoricoDb.
                            if (cadusuario.utilHistoricoDb == null)
                            {
                                cadusuario.utilHistoricoDb = utilMonitor;
                            }

                            if (cadusuario.utilMonitor != null && !string.IsNullOrEmpty(cadusuario.utilMonitor.ippublico))
                                cadusuario.ippublico = cadusuario.utilMonitor.ippublico;

                            // InsertUpdateCadInformacaoUtilBanco returns 0 when it cannot connect
                            // or fails. The stored row id is then reset to 0 and is sent back with
                            // the next report.
                            if (!string.IsNullOrEmpty(cadusuario.database))
                                cadusuario.idcadinformacaoutil = InsertUpdateCadInformacaoUtilBanco(cadusuario.database, utilMonitor);

                            // A new summary object is built on every report instead of updating
                            // the old one. A manager payload built earlier therefore keeps the
                            // values it was given.
                            cadusuario.utilDesktop = new UtilDesktop();
                            cadusuario.utilDesktop.idcadcliente = utilMonitor.idcadcliente;
                            cadusuario.utilDesktop.idcadusuario = utilMonitor.idcadusuario;
                            cadusuario.utilDesktop.id = utilMonitor.id;

                            cadusuario.utilDesktop.osbuildNumber = utilMonitor.osbuildNumber;
                            cadusuario.utilDesktop.osdescription = utilMonitor.osdescription;                           
                            cadusuario.utilDesktop.osbits = utilMonitor.osbits;
                            cadusuario.utilDesktop.version = utilMonitor.version;

                            cadusuario.utilDesktop.pontosombra = utilMonitor.pontosombra;

                            cadusuario.utilDesktop.nomecomputador = utilMonitor.nomecomputador;
                            cadusuario.utilDesktop.memoriainstalada = utilMonitor.memoriainstalada;
                            cadusuario.utilDesktop.memoriafree = utilMonitor.memoriafree;
                            cadusuario.utilDesktop.cpuname = utilMonitor.cpuname;
                            cadusuario.utilDesktop.cputype = utilMonitor.cputype;
                            cadusuario.utilDesktop.cpulogico = utilMonitor.cpulogico;
                            cadusuario.utilDesktop.cpucores = utilMonitor.cpucores;
                            cadusuario.utilDesktop.cpupercentage = utilMonitor.cpupercentage;
                            cadusuario.utilDesktop.ippublico = utilMonitor.ippublico;
                            cadusuario.utilDesktop.redegruporede = utilMonitor.redegruporede;
                            cadusuario.utilDesktop.redeiplocal = utilMonitor.redeiplocal;
                            cadusuario.utilDesktop.redemascara = utilMonitor.redemascara;
                            cadusuario.utilDesktop.redegateway = utilMonitor.redegateway;
                            cadusuario.utilDesktop.redeserverdns = utilMonitor.redeserverdns;
                            cadusuario.utilDesktop.redemacaddress = utilMonitor.redemacaddress;
                            cadusuario.utilDesktop.rdpPorta = utilMonitor.rdpPorta;

                            cadusuario.utilDesktop.tipoDispositivo = utilMonitor.tipoDispositivo;
                            cadusuario.utilDesktop.marcaDispositivo = utilMonitor.marcaDispositivo;
                            cadusuario.utilDesktop.modeloDispositivo = utilMonitor.modeloDispositivo;
                           
                            // The disk list is assigned, not rebuilt, so the summary and the
                            // monitor snapshot refer to the same list object.
                            cadusuario.utilDesktop.listaDiscos = utilMonitor.listaDiscos;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IServiceGlobal Error - UpdateUtil: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal UpdateUtil Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Recebe e Responde Pulso.
        void IServiceGlobal.SendPulso(int idcadcliente, int idcadusuario,  bool monitoramentotela, string BraveZadateVersion, int numeroEventosLogonFalha)
        {
            // Heartbeat from a computer. Unlike StartUser and UpdateUtil, it checks no signature,
            // only that the contract and user id exist and match. It marks the user online, stores
            // the reported flags and failed-logon count, answers on the calling channel, and
            // rebinds the stored callback when that is missing or faulted.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadusuario))
                    {
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadusuario];
                        if (cadusuario != null && cadusuario.id == idcadusuario)
                        {
                            cadusuario.statusServiceGlobal = true;
                            cadusuario.countPulsoServicoGlobal = 0;
                            // This counter only counts beats received. It does not decide whether
                            // the computer is online; that is done by countPulsoServicoGlobal,
                            // which is zeroed just above.
                            cadusuario.countPulsoServicoGlobalVivo++;
                            cadusuario.braveZadateVersion = BraveZadateVersion;
                            cadusuario.monitoramentotela = monitoramentotela;
                            cadusuario.numeroEventosLogonFalha = numeroEventosLogonFalha;

                            // The reply uses the channel of this call rather than the stored
                            // callbackGlobal, so the computer gets its answer even when the stored
                            // channel is stale. If the reply throws, the outer catch skips the
                            // counter wrap and the rebinding below.
                            OperationContext.Current.GetCallbackChannel<IReceiveServiceGlobal>().ReceivePulso(idcadusuario);

                            // Keeps the counter bounded: when it reaches 1001 it drops back to 0.
                            if (cadusuario.countPulsoServicoGlobalVivo > 1000) cadusuario.countPulsoServicoGlobalVivo = 0;
                          
                            // Refaz a conexão 
                            try
                            {
                                // Rebinding happens only for a null or Faulted channel. A stored
                                // channel that is Closed or Closing stays in place until a later
                                // StartUser. The pulse log records each rebind, so frequent
                                // entries point to unstable connections.
                                if (cadusuario.callbackGlobal == null || (cadusuario.callbackGlobal != null && cadusuario.callbackGlobal.State == CommunicationState.Faulted))
                                {
                                    cadusuario.callbackGlobal = OperationContext.Current.GetCallbackChannel<IReceiveServiceGlobal>();
                                    listaGlobalPulsoLog.Add("LogServiceGlobal.log SendPulso ReceivePulso cadUsuario.callbackGlobal refeito null state Faulted: " + cadusuario.descricao);
                                }
                            }
                            catch (Exception)
                            {
                                // A failure while checking or rebinding is logged and does not
                                // undo the updates to the counters and flags already made above.
                                listaGlobalPulsoLog.Add("LogServiceGlobal.log SendPulso ReceivePulso Exception: " + cadusuario.descricao);
                            }                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal SendPulso Error: " + e.Message);
                listaGlobalPulsoLog.Add("ServiceGlobal SendPulso Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Recebe e Responde Pulso Dispositivo Manager.
        void IServiceGlobal.SendPulsoManager(int idcadcliente, int idcadusuarioManager)
        {
            // Heartbeat from a manager device. The stored global channel is replaced by the
            // calling one whenever it is null or in any state other than Created or Opened, which
            // covers Closing, Closed and Faulted. The pulse is then echoed back through the stored
            // channel.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuarioManagerDic.ContainsKey(idcadusuarioManager))
                    {
                        CadUsuarioManager cadusuarioManager = cadClienteContrato.listaUsuarioManagerDic[idcadusuarioManager];
                        if (cadusuarioManager != null && cadusuarioManager.id == idcadusuarioManager)
                        {
                            if (cadusuarioManager.callbackGlobal == null || (cadusuarioManager.callbackGlobal != null && cadusuarioManager.callbackGlobal.State != CommunicationState.Created && cadusuarioManager.callbackGlobal.State != CommunicationState.Opened))
                            {
                                //Trata Sessão não encontrada
                                try
                                {
                                    // The old state is logged before the channel is overwritten,
                                    // so the reason for the rebind stays visible. Errors while
                                    // building the log line are ignored so they cannot block the
                                    // rebind.
                                    if (cadusuarioManager.callbackGlobal != null)
                                        listaErrosService.Add("LogServiceGlobal.log SendPulsoManager cadusuarioManager.callbackGlobal refeito != null: " + cadusuarioManager.id + " Nome: " + cadusuarioManager.nome + " state: " + cadusuarioManager.callbackGlobal.State);
                                    else
                                        listaErrosService.Add("LogServiceGlobal.log SendPulsoManager cadusuarioManager.callbackGlobal refeito == null: " + cadusuarioManager.id + " Nome: " + cadusuarioManager.nome);
                                }
                                catch (Exception) { }

                                // After this assignment the stored channel is the one of the
                                // current call, so the reply below goes back on the session that
                                // sent the pulse.
                                cadusuarioManager.callbackGlobal = OperationContext.Current.GetCallbackChannel<IReceiveServiceGlobal>();
                            }

                            // Trata Sessão não Encontrada
                            if (cadusuarioManager.callbackGlobal != null && cadusuarioManager.callbackGlobal.State != CommunicationState.Faulted)
                            {
                                try
                                {
                                    cadusuarioManager.callbackGlobal.ReceivePulso(idcadusuarioManager);
                                }

                                catch (Exception)
                                { listaErrosService.Add("LogServiceGlobal.log SendPulsoManager erro retornar Dispositio: " + cadusuarioManager.id + " Nome: " + cadusuarioManager.nome); }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal SendPulsoManager erro: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal SendPulsoManager Error: " + e.Message + " trace: " + e.StackTrace);
            }
        } 

        // Recebe e Retorna Envio Comandos.
        public void SendComandoGlobal(int idcadcliente, string nomeUserManager, int idcadUserManager, int idcadUserDestino, string comando, string valueStr, string valueStrAux, int value2, int value3)
        {
            // Forwards a command from a manager to one computer through the computer's stored
            // global channel. It is delivered only when the computer is marked online
            // (statusServiceGlobal) and its channel is not Faulted. Otherwise the command is
            // dropped without a log line, and the sender gets no result either way.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadUserDestino))
                    {
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadUserDestino];
                        if (cadusuario != null && cadusuario.statusServiceGlobal)
                        {
                            if (cadusuario.id == idcadUserDestino)
                            {
                                if (cadusuario.callbackGlobal != null && cadusuario.callbackGlobal.State != CommunicationState.Faulted)
                                {
                                    // This is a one-way hand-off of all the arguments. Any
                                    // exception thrown by the callback call is caught below and
                                    // logged; the sender is not told.
                                    cadusuario.callbackGlobal.ReceiveComandoGlobal(nomeUserManager, idcadUserManager, comando, valueStr, valueStrAux, value2, value3);
                                }
                            }
                        }                     
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IServiceGlobal Error - SendComando: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal SendComandoGlobal Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Recebe e Retorna Update Version.
        void IServiceGlobal.SendComando(int idcadcliente, string nomeUserAdm, int idcadUserOrigem, int idcadUserDestino, string comando, string value, int value2, int value3)
        {
            // Same routing as SendComandoGlobal, but it calls ReceiveComando with a single value
            // string. It does not require statusServiceGlobal, so a computer marked offline still
            // receives the command if its stored channel is not Faulted.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadUserDestino))
                    {
                         CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadUserDestino];
                        if (cadusuario != null)
                        {
                            if (cadusuario.id == idcadUserDestino)
                            {
                                if (cadusuario.callbackGlobal != null && cadusuario.callbackGlobal.State != CommunicationState.Faulted)
                                {
                                    cadusuario.callbackGlobal.ReceiveComando(nomeUserAdm, idcadUserOrigem, comando, value, value2, value3);
                                }
                            }
                        }                      
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IServiceGlobal Error - SendComando: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal SendComando Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Recebe e Retorna Update Version.
        void IServiceGlobal.CheckUpdateSistema(int idcadcliente,  int idcadusuario, string versao)
        {
            // Pushes every file in the Update/MiviTro folder under the application base directory
            // to a computer whose version differs from the reference. Each file is read whole,
            // wrapped in a CadFileUpdate and sent in its own callback call, with a flag marking
            // the final file. Unlike the login variant, this path does not check setouVersoes, so
            // before SetNumeroVersao any client version other than "0" triggers the push.
            try
            {
                if (!versaoOne.Equals(versao))
                {
                    //Get a list of the files we will be transferring
                    string diretorio = AppDomain.CurrentDomain.BaseDirectory + "Update/MiviTro";
                    System.IO.DirectoryInfo rootFolderFiles = new System.IO.DirectoryInfo(diretorio);
                    // GetFiles throws when the folder does not exist. The outer catch then logs
                    // the error to the update log and nothing is sent.
                    System.IO.FileInfo[] listaArquivos = rootFolderFiles.GetFiles();

                    System.IO.FileInfo fileInfoOrdenedUltimo = null;

                    if (listaArquivos != null && listaArquivos.Count() > 0)
                    {
                        // The last file of the array is marked as final. The same array is
                        // iterated below, so the marked file is the one sent last. If that file is
                        // missing or reads as empty it is skipped, and then no file carries the
                        // final flag.
                        fileInfoOrdenedUltimo = listaArquivos.Last();
                      }

                    if (listClienteContrato.ContainsKey(idcadcliente))
                    {
                        CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                        if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadusuario];
                            // A computer without a stored global channel gets nothing. The folder
                            // has already been listed at this point, but no file has been read
                            // yet.
                            if (cadusuario != null && cadusuario.id == idcadusuario && cadusuario.callbackGlobal != null)
                            {
                                foreach (System.IO.FileInfo file in listaArquivos)
                                {
                                    if (file.Exists)
                                    {
                                        bool ultimoArquivo = false;
                                        // FileInfo does not override Equals, so this is a
                                        // reference comparison. It works because the marked
                                        // instance comes from the same array that is being
                                        // iterated.
                                        if (fileInfoOrdenedUltimo != null && file.Equals(fileInfoOrdenedUltimo))
                                        {
                                            ultimoArquivo = true;
                                        }
                                        try
                                        {
                                            // A null or empty result skips the file without a log
                                            // line. An exception while reading or sending is
                                            // caught per file, so the loop goes on with the next
                                            // file.
                                            byte[] bytedLocalFile = UtilDiversos.ConvertFileToByte(file.Name, file.FullName);
                                            if (bytedLocalFile != null && bytedLocalFile.Length > 0)
                                            {
                                                CadFileUpdate cadArq = new CadFileUpdate()
                                                {
                                                    filename = file.Name,
                                                    filelen = file.Length,
                                                    filebyte = bytedLocalFile
                                                };

                                                if (cadusuario.callbackGlobal != null && cadusuario.callbackGlobal.State != CommunicationState.Faulted)
                                                {
                                                    // Files go one per call, in array order, each with
                                                    // its full contents in memory. The computer learns
                                                    // the transfer is complete only from the flag on the
                                                    // final file.
                                                    cadusuario.callbackGlobal.ReceiveCheckUpdateSistema(idcadusuario, cadArq, ultimoArquivo);
                                                }
                                                else
                                                {
                                                    // The channel can fault partway through the loop.
                                                    // Each remaining file then adds a line to the update
                                                    // log instead of being sent.
                                                    listaGlobalUpdateLog.Add("ServiceGlobal CheckUpdateSistema ReceiveCheckUpdateSistema state falha" + cadusuario.descricao);
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            listaGlobalUpdateLog.Add("ServiceGlobal CheckUpdateSistema listaArquivos read file Error: User" + cadusuario.descricao + " - " + e.StackTrace);
                                        }
                                    }
                                }                              
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IServiceGlobal Error - CheckUpdateSistema: " + e.Message);
                listaGlobalUpdateLog.Add("ServiceGlobal CheckUpdateSistema Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Metodo Especial apenas para quando no login (StartUser)  a versão do cliente for diferente
        private void CheckUpdateSistemaManualNoLogon(CadUsuarioLista cadUsuario, string versao)
        {
            // Update push used at login by StartUser. It repeats the setouVersoes and version
            // check, reads the same folder and marks the final file in the same way. It takes the
            // user object directly instead of looking it up, and it logs to
            // listaErrosServiceGlobal rather than the update log.
            try
            {
                if (setouVersoes && !versaoOne.Equals(versao))
                {
                    //Get a list of the files we will be transferring
                    string diretorio = AppDomain.CurrentDomain.BaseDirectory + "Update/MiviTro";
                    System.IO.DirectoryInfo rootFolderFiles = new System.IO.DirectoryInfo(diretorio);
                    System.IO.FileInfo[] listaArquivos = rootFolderFiles.GetFiles();

                    System.IO.FileInfo fileInfoOrdenedUltimo = null;

                    if (listaArquivos != null && listaArquivos.Count() > 0)
                    {
                        fileInfoOrdenedUltimo = listaArquivos.Last();
                    }

                    // A null user or a user without a global channel gets nothing, even though the
                    // folder has already been listed above.
                    if (cadUsuario != null && cadUsuario.callbackGlobal != null)
                    {
                        foreach (System.IO.FileInfo file in listaArquivos)
                        {
                            if (file.Exists)
                            {
                                bool ultimoArquivo = false;
                                if (fileInfoOrdenedUltimo != null && file.Equals(fileInfoOrdenedUltimo))
                                {
                                    ultimoArquivo = true;
                                }
                                try
                                {
                                    byte[] bytedLocalFile = UtilDiversos.ConvertFileToByte(file.Name, file.FullName);
                                    if (bytedLocalFile != null && bytedLocalFile.Length > 0)
                                    {
                                        CadFileUpdate cadArq = new CadFileUpdate()
                                        {
                                            filename = file.Name,
                                            filelen = file.Length,
                                            filebyte = bytedLocalFile
                                        };

                                        if (cadUsuario.callbackGlobal != null && cadUsuario.callbackGlobal.State != CommunicationState.Faulted)
                                        {
                                            // The user id comes from the passed object, since
                                            // there is no id argument to this method.
                                            cadUsuario.callbackGlobal.ReceiveCheckUpdateSistema(cadUsuario.id, cadArq, ultimoArquivo);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    listaErrosServiceGlobal.Add("ServiceGlobal CheckUpdateSistemaManualNoLogon Error: UserId" + cadUsuario.id + " - " + e.StackTrace);
                                }
                            }
                            listaErrosServiceGlobal.Add("ServiceGlobal CheckUpdateSistemaManualNoLogon Id: " + cadUsuario.id + " trace: " + cadUsuario.descricao);
                        }                       
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal CheckUpdateSistemaManualNoLogon Error: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal CheckUpdateSistemaManualNoLogon Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Recebe Processo de Computador e Envia para Manager.
        void IServiceGlobal.SendListaProcessoInformationIndividual(int idcadUserEmitente, int idcadcliente, int idcadUsuarioAdm, List<ProcessUtil> listaProcessUserPc)
        {
            // Relays the process list of one computer to the manager that asked for it. The
            // emitter must exist, match its key and belong to the contract by idcliente; the
            // manager must exist under the target id. Delivery uses the manager's callback field,
            // not callbackGlobal, and is skipped when that channel is null or Faulted.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadUserEmitente))
                    {
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadUserEmitente];
                        if (cadusuario != null && cadusuario.id == idcadUserEmitente && cadusuario.idcliente == idcadcliente)
                        {
                            if (cadClienteContrato.listaUsuarioManagerDic.ContainsKey(idcadUsuarioAdm))
                            {
                                CadUsuarioManager cadusuarioManager = cadClienteContrato.listaUsuarioManagerDic[idcadUsuarioAdm];
                                if (cadusuarioManager != null && cadusuarioManager.id == idcadUsuarioAdm)
                                {
                                    if (cadusuarioManager.callback != null && cadusuarioManager.callback.State != CommunicationState.Faulted)
                                    {
                                        // Passing the server-side id rather than the emitter id
                                        // argument means the manager receives the id of the record
                                        // that passed the checks above.
                                        cadusuarioManager.callback.ReturnListaProcessoInformationIndividual(cadusuario.id, listaProcessUserPc);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal ListaProcessoInformationIndividual Erro: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal SendListaProcessoInformationIndividual Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Recebe Serviços Computador e Envia para Manager.
        void IServiceGlobal.SendListaServicesIndividual(int idcadUserEmitente, int idcadcliente, int idcadUsuarioAdm, List<ServicesUtil> listaServicesUserPc)
        {
            // Same relay as the process list, carrying the computer's services to the requesting
            // manager through its callback channel.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadUserEmitente))
                    {
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadUserEmitente];
                        if (cadusuario != null && cadusuario.id == idcadUserEmitente && cadusuario.idcliente == idcadcliente)
                        {
                            if (cadClienteContrato.listaUsuarioManagerDic.ContainsKey(idcadUsuarioAdm))
                            {
                                CadUsuarioManager cadusuarioManager = cadClienteContrato.listaUsuarioManagerDic[idcadUsuarioAdm];
                                if (cadusuarioManager != null && cadusuarioManager.id == idcadUsuarioAdm)
                                {
                                    if (cadusuarioManager.callback != null && cadusuarioManager.callback.State != CommunicationState.Faulted)
                                    {
                                        cadusuarioManager.callback.ReturnListaServicesIndividual(cadusuario.id, listaServicesUserPc);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The console text repeats the process-list wording, while the stored line names
                // this method, so the stored log is the one to search.
                Console.WriteLine("ServiceGlobal ListaProcessoInformationIndividual Erro: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal SendListaServicesIndividual Error: " + e.Message + " trace: " + e.StackTrace);
            }  
        }

        // Recebe Log do Sistema Operacional e Envia para Manager.
        void IServiceGlobal.SendListaEventosLogonFalha(int idcadcliente, int idcadUserEmitente, int idcadUserDestinoAdm, List<EventoLogonFalha> listaEventosLogonFalha)
        {
            // Relays failed-logon events from a computer to one manager. It applies the same
            // emitter and manager checks as the other relays and sends the contract, computer and
            // manager ids taken from the matched records.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadUserEmitente))
                    {
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadUserEmitente];
                        if (cadusuario != null && cadusuario.id == idcadUserEmitente && cadusuario.idcliente == idcadcliente)
                        {
                            if (cadClienteContrato.listaUsuarioManagerDic.ContainsKey(idcadUserDestinoAdm))
                            {
                                CadUsuarioManager cadusuarioManager = cadClienteContrato.listaUsuarioManagerDic[idcadUserDestinoAdm];
                                if (cadusuarioManager != null)
                                {
                                    if (cadusuarioManager.id == idcadUserDestinoAdm)
                                    {
                                        if (cadusuarioManager.callback != null && cadusuarioManager.callback.State != CommunicationState.Faulted)
                                        {
                                            cadusuarioManager.callback.ReceiveListaEventosLogonFalha(cadusuario.idcliente, cadusuario.id, cadusuarioManager.id, listaEventosLogonFalha);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal SendListaEventosLogonFalha Erro: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal SendListaEventosLogonFalha Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }    
      
        // Recebe Usuários de Sistema Operacional e Envia para Manager.
        void IServiceGlobal.SendListaUsuarioSistemOperacional(int idcadcliente, int idcadUserEmitente, int idCadUserDestino, List<UsuarioSistemOperacional> ListarUsuariosSistemaOperacional)
        {
            // Relays the operating-system user accounts of a computer to a manager. The manager is
            // read with the indexer without a ContainsKey check, so an unknown destination id
            // throws KeyNotFoundException, which the catch below logs.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(idcadUserEmitente))
                    {
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[idcadUserEmitente];
                        if (cadusuario != null && cadusuario.id == idcadUserEmitente && cadusuario.idcliente == idcadcliente)
                        {
                            CadUsuarioManager cadusuarioManager = cadClienteContrato.listaUsuarioManagerDic[idCadUserDestino];
                            {
                                if (cadusuarioManager != null && cadusuarioManager.id == idCadUserDestino)
                                {
                                    if (cadusuarioManager.callback != null && cadusuarioManager.callback.State != CommunicationState.Faulted)
                                    {
                                        cadusuarioManager.callback.ReceiveListaUsuarioSistemOperacional(cadusuario.idcliente, cadusuario.id, idCadUserDestino, ListarUsuariosSistemaOperacional);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal SendListaUsuarioSistemOperacional Erro: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal SendListaUsuarioSistemOperacional Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        #region Inicialização Global
        /// <summary>
        /// Rebuilds the contract registry from the main database. The registry and four of the
        /// error lists are replaced before connecting, so a failed connection leaves an empty
        /// registry. It returns the list read from the database, or null when there is no
        /// connection or an exception occurs.
        /// </summary>
        public List<CadClienteContrato> preencheListaClienteServer()
        {
            List<CadClienteContrato> listaClienteContrato = null;

            try
            {
                // Replacing the dictionary drops every loaded user, manager and bound callback.
                // The three loaders that follow must run afterwards, or every lookup in the
                // service methods finds nothing.
                listClienteContrato = new ConcurrentDictionary<int, CadClienteContrato>();

                // Only these four error lists are reset. The transfer and monitor-view error lists
                // and the login, pulse, update and set-off logs keep their contents.
                listaErrosService = new List<string>();
                listaErrosServiceGlobal = new List<string>();
                listaErroServiceRemoto = new List<string>();
                listaErrosConexaoBanco = new List<string>();
                
                ConexaoBanco banco = new ConexaoBanco();

                bool conectado = banco.conecta("miviTro");

                if (conectado)
                {                  
                    listaClienteContrato = banco.GetListaClientesServer();

                    if (listaClienteContrato != null && listaClienteContrato.Count > 0)
                    {
                        foreach (CadClienteContrato clienteContrato in listaClienteContrato)
                        {
                            //Inicializa aqui todos listas e Dictionary para evitar NullException nos métodos
                            clienteContrato.listaUsuarioManagerDic = new Dictionary<int, CadUsuarioManager>();
                            clienteContrato.listaUsuariosDic = new Dictionary<int, CadUsuarioLista>();
                            
                            // With a duplicate contract id, TryAdd keeps the first contract and
                            // skips the later one silently. That contract still appears in the
                            // returned list.
                            listClienteContrato.TryAdd(clienteContrato.id, clienteContrato);
                        }
                    }
                    if (banco != null)
                        banco.fechar_conexao();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal - preencheListaClienteServer: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal SendListaServicesIndividual Error: " + e.Message + " trace: " + e.StackTrace);
            }
            return listaClienteContrato;
        }

        /// <summary>
        /// Loads manager devices for every contract that has its own database name. Each such
        /// contract gets a new manager dictionary, so running this again drops bound manager
        /// channels. Managers whose idcliente differs from the contract are ignored. A duplicate
        /// manager id makes Add throw, and because the catch is outside the loop, the remaining
        /// contracts are not loaded.
        /// </summary>
        public void preencheListaUsuarioManager()
        {
            try
            {
                foreach (KeyValuePair<int, CadClienteContrato> item in listClienteContrato)
                {
                    CadClienteContrato cadClienteContrato = item.Value;

                    if (cadClienteContrato != null && !string.IsNullOrEmpty(cadClienteContrato.database))
                    {
                        cadClienteContrato.listaUsuarioManagerDic = new Dictionary<int, CadUsuarioManager>();

                        ConexaoBanco banco = new ConexaoBanco();
                        bool conectado = banco.conecta(cadClienteContrato.database);
                        if (conectado)
                        {
                            List<CadUsuarioManager> lista = banco.GetListaUsuarioManager();
                          
                            foreach (CadUsuarioManager cadManager in lista)
                            {                               
                                if(cadClienteContrato.id == cadManager.idcliente)
                                {
                                    // The database name is copied onto each manager so it can be
                                    // used without going back to the contract.
                                    cadManager.database = cadClienteContrato.database;
                                    cadClienteContrato.listaUsuarioManagerDic.Add(cadManager.id, cadManager);                                   
                                }                              
                            }
                            if (banco != null)
                                banco.fechar_conexao();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal - PreencheListaUsuarioServer: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal - PreencheListaUsuarioServer: " + e.Message);
            }
        }

        /// <summary>
        /// Loads the computers of every contract with a database into the user dictionary created
        /// by preencheListaClienteServer. The dictionary is not cleared first. A second run over
        /// the same contract meets the same ids, so Add throws and the catch outside the loop ends
        /// the whole load.
        /// </summary>
        public void preencheListaUsuarioServer()
        {
            try
            {
                foreach (KeyValuePair<int, CadClienteContrato> item in listClienteContrato)
                {
                    CadClienteContrato cadClienteContrato = item.Value;
                    if (cadClienteContrato != null && !string.IsNullOrEmpty(cadClienteContrato.database))
                    {                      
                        ConexaoBanco banco = new ConexaoBanco();
                        bool conectado = banco.conecta(cadClienteContrato.database);
                        if (conectado)
                        {
                            List<CadUsuarioLista> lista = banco.GetListaUsuariosServer();

                            foreach (CadUsuarioLista cadUsuarioLista in lista)
                            {
                                if (cadClienteContrato.id == cadUsuarioLista.idcliente)
                                {
                                    // The database name stored here is the one that StartUser,
                                    // UpdateUtil and CheckUserStatusUsuario later write to, and
                                    // preencheListaUsuarioServerUtil compares against it.
                                    cadUsuarioLista.database = cadClienteContrato.database;
                                    cadClienteContrato.listaUsuariosDic.Add(cadUsuarioLista.id, cadUsuarioLista);
                                }                               
                            }
                            if (banco != null)
                                banco.fechar_conexao();

                        }                        
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal - PreencheListaUsuarioServer: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal - PreencheListaUsuarioServer: " + e.Message);
            }
        }

        /// <summary>
        /// Loads the last saved snapshot for each computer, so managers see hardware data before
        /// the computer reports again. It depends on preencheListaUsuarioServer having set each
        /// user's database name: a user whose database is null would throw at the comparison, and
        /// the catch then stops the whole loop.
        /// </summary>
        public void preencheListaUsuarioServerUtil()
        {
            try
            {
                foreach (KeyValuePair<int, CadClienteContrato> item in listClienteContrato)
                {
                    CadClienteContrato cadClienteContrato = item.Value;
                    if (cadClienteContrato != null && !string.IsNullOrEmpty(cadClienteContrato.database))
                    {
                        ConexaoBanco banco = new ConexaoBanco();
                        bool conectado = banco.conecta(cadClienteContrato.database);

                        if (conectado)
                        {
                            foreach (KeyValuePair<int, CadUsuarioLista> itemKey in cadClienteContrato.listaUsuariosDic)
                            {
                                if (cadClienteContrato.id == itemKey.Value.idcliente && itemKey.Value.database.Equals(cadClienteContrato.database))
                                {
                                    // The loaded snapshot becomes both the history copy and the
                                    // current monitor data, so the two fields point to one object
                                    // until the next UpdateUtil replaces utilMonitor.
                                    itemKey.Value.utilHistoricoDb = banco.GetCadInformacaoUtil(itemKey.Value.id);
                                    itemKey.Value.utilMonitor = itemKey.Value.utilHistoricoDb;
                                }
                            }
                            if (banco != null)
                                banco.fechar_conexao();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal - preencheListaUsuarioServerUtil: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal preencheListaUsuarioServerUtil Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }
        #endregion
    }
    #endregion

    // via Manager - pegar lista erros.
    public partial class ServiceGlobal
    {
        /// <summary>
        /// Returns the log selected by name. A list longer than 200 entries is answered with a new
        /// list of its last 100 entries. For example, 250 entries skip 150 and return entries 151
        /// to 250. A list of 200 or fewer is returned as the list object itself, not a copy, and an
        /// unknown name gives an empty list.
        /// </summary>
        public List<string> GetListaLogErros(string serviceName)
        {
            List<string> listaErrosServiceAux = new List<string>();
            try
            {
                // A null serviceName throws on Equals, and the catch returns the empty list after
                // logging.
                if (serviceName.Equals("service"))
                {
                    if (listaErrosService != null && listaErrosService.Count > 200)
                    {
                        foreach (string item in listaErrosService.Skip(listaErrosService.Count - 100))
                        {
                            listaErrosServiceAux.Add(item);
                        }
                    }
                    else
                    {
                        // Handing out the live list means later additions and the Clear call in
                        // ClearListaLogErros act on the same object the caller holds.
                        listaErrosServiceAux = listaErrosService;
                    }                  
                }
                else if (serviceName.Equals("serviceMonitorView"))
                {
                    if (listaErroServiceMonitorView != null && listaErroServiceMonitorView.Count > 200)
                    {
                        foreach (string item in listaErroServiceMonitorView.Skip(listaErroServiceMonitorView.Count - 100))
                        {
                            listaErrosServiceAux.Add(item);
                        }
                    }
                    else
                    {
                        listaErrosServiceAux = listaErroServiceMonitorView;
                    } 
                }
                else if (serviceName.Equals("serviceGlobal"))
                {
                    if (listaErrosServiceGlobal != null && listaErrosServiceGlobal.Count > 200)
                    {
                        foreach (string item in listaErrosServiceGlobal.Skip(listaErrosServiceGlobal.Count - 100))
                        {
                            listaErrosServiceAux.Add(item);
                        }
                    }
                    else
                    {
                        listaErrosServiceAux = listaErrosServiceGlobal;
                    }
                }
                else if (serviceName.Equals("serviceRemoto"))
                {
                    if (listaErroServiceRemoto != null && listaErroServiceRemoto.Count > 200)
                    {
                        foreach (string item in listaErroServiceRemoto.Skip(listaErroServiceRemoto.Count - 100))
                        {
                            listaErrosServiceAux.Add(item);
                        }
                    }
                    else
                    {
                        listaErrosServiceAux = listaErroServiceRemoto;
                    }
                }
                else if (serviceName.Equals("serviceTransfer"))
                {
                    if (listaErrosServiceTransfer != null && listaErrosServiceTransfer.Count > 200)
                    {
                        foreach (string item in listaErrosServiceTransfer.Skip(listaErrosServiceTransfer.Count - 100))
                        {
                            listaErrosServiceAux.Add(item);
                        }
                    }
                    else
                    {
                        listaErrosServiceAux = listaErrosServiceTransfer;
                    }
                }
                else if (serviceName.Equals("conexaoBanco"))
                {
                    if (listaErrosConexaoBanco != null && listaErrosConexaoBanco.Count > 200)
                    {
                        foreach (string item in listaErrosConexaoBanco.Skip(listaErrosConexaoBanco.Count - 100))
                        {
                            listaErrosServiceAux.Add(item);
                        }
                    }
                    else
                    {
                        listaErrosServiceAux = listaErrosConexaoBanco;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal - GetListaLogErros: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal GetListaLogErros Error: " + e.Message + " trace: " + e.StackTrace);
            }
            return listaErrosServiceAux;
        }


        /// <summary>
        /// In automatic mode, each log over its threshold is replaced by a new list holding one
        /// line with the old count and the time; serviceName is then ignored. The thresholds are
        /// 100 for the six error lists and the update log, 300 for the login and pulse logs, and
        /// 200 for the set-off log. In manual mode, only the named error list is emptied, with no
        /// marker line.
        /// </summary>
        public void ClearListaLogErros(string serviceName, bool limpezaAutomatica)
        {
            try
            {
                int aux = 0;
                if (limpezaAutomatica)
                {               
                    if (listaErrosService.Count > 100)
                    {
                        // For example, 150 entries in listaErrosService become a fresh list whose
                        // single line reports 150 deleted items.
                        aux = listaErrosService.Count;
                        // Assigning a new list, rather than clearing the old one, leaves any
                        // earlier reference from GetListaLogErros holding the old entries.
                        listaErrosService = new List<string>();
                        listaErrosService.Add("Service Itens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    if (listaErrosServiceGlobal.Count > 100)
                    {
                        aux = listaErrosServiceGlobal.Count;
                        listaErrosServiceGlobal = new List<string>();
                        listaErrosServiceGlobal.Add("ServiceGlobal Itens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    if (listaErroServiceRemoto.Count > 100)
                    {
                        aux = listaErroServiceRemoto.Count;
                        listaErroServiceRemoto = new List<string>();
                        listaErroServiceRemoto.Add("ServiceRemoto Itens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    if (listaErroServiceMonitorView.Count > 100)
                    {
                        aux = listaErroServiceMonitorView.Count;
                        listaErroServiceMonitorView = new List<string>();
                        listaErroServiceMonitorView.Add("ServiceMonitorView Itens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    if (listaErrosServiceTransfer.Count > 100)
                    {
                        aux = listaErrosServiceTransfer.Count;
                        listaErrosServiceTransfer = new List<string>();
                        listaErrosServiceTransfer.Add("ServiceTransfer Itens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    if (listaErrosConexaoBanco.Count > 100)
                    {
                        aux = listaErrosConexaoBanco.Count;
                        listaErrosConexaoBanco = new List<string>();
                        listaErrosConexaoBanco.Add("ServiceBanco Itens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    if (listaGlobalLoginLog.Count > 300)
                    {
                        aux = listaGlobalLoginLog.Count;
                        listaGlobalLoginLog = new List<string>();
                        listaGlobalLoginLog.Add("GlobalLoginErro Itens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    if (listaGlobalPulsoLog.Count > 300)
                    {
                        aux = listaGlobalPulsoLog.Count;
                        listaGlobalPulsoLog = new List<string>();
                        listaGlobalPulsoLog.Add("GlobalPultoItens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    if (listaGlobalUpdateLog.Count > 100)
                    {
                        aux = listaGlobalUpdateLog.Count;
                        listaGlobalUpdateLog = new List<string>();
                        listaGlobalUpdateLog.Add("GlobalUpdateErro Itens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                    if (listaGlobalSetOffLog.Count > 200)
                    {
                        aux = listaGlobalSetOffLog.Count;
                        listaGlobalSetOffLog = new List<string>();
                        listaGlobalSetOffLog.Add("GlobalSefOffItens deletados: " + aux + " - " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                }
                else if(!limpezaAutomatica)
                {
                    if (serviceName.Equals("service"))
                    {
                        // Clear runs before the new list is assigned, so a reference handed out
                        // earlier is emptied as well. The new list then takes the old one's place
                        // for further logging.
                        listaErrosService.Clear();
                        listaErrosService = new List<string>();
                    }
                    else if (serviceName.Equals("serviceMonitorView"))
                    {
                        listaErroServiceMonitorView.Clear();
                        listaErroServiceMonitorView = new List<string>();
                    }
                    else if (serviceName.Equals("serviceGlobal"))
                    {
                        listaErrosServiceGlobal.Clear();
                        listaErrosServiceGlobal = new List<string>();
                    }
                    else if (serviceName.Equals("serviceRemoto"))
                    {
                        listaErroServiceRemoto.Clear();
                        listaErroServiceRemoto = new List<string>();
                    }
                    else if (serviceName.Equals("serviceTransfer"))
                    {
                        listaErrosServiceTransfer.Clear();
                        listaErrosServiceTransfer = new List<string>();
                    }
                    else if (serviceName.Equals("conexaoBanco"))
                    {
                        listaErrosConexaoBanco.Clear();
                        listaErrosConexaoBanco = new List<string>();
                    }
                    
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal - ClearListaLogErros: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal ClearListaLogErros Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        #region Diversos
        /// <summary>
        /// Same rule as GetListaLogErros, applied to the activity logs: above 200 entries the last
        /// 100 are copied, otherwise the live list is returned. "falha" selects
        /// listaErrosServiceGlobal, and an unknown name gives an empty list.
        /// </summary>
        public List<string> GetListaLogGlobalTabInternoLog(string listaName)
        {
            List<string> result = new List<string>();
            try
            {

                if (listaName == "login")
                {
                    if (listaGlobalLoginLog != null && listaGlobalLoginLog.Count > 200)
                    {
                        foreach (string item in listaGlobalLoginLog.Skip(listaGlobalLoginLog.Count - 100))
                        {
                            result.Add(item);
                        }
                    }
                    else
                    {
                        result = listaGlobalLoginLog;
                    }
                
                }
                else if (listaName == "pulso")
                {
                    if (listaGlobalPulsoLog != null && listaGlobalPulsoLog.Count > 200)
                    {
                        foreach (string item in listaGlobalPulsoLog.Skip(listaGlobalPulsoLog.Count - 100))
                        {
                            result.Add(item);
                        }
                    }
                    else
                    {
                        result = listaGlobalPulsoLog;
                    }
                 
                }
                else if (listaName == "update")
                { 
                    if (listaGlobalUpdateLog != null && listaGlobalUpdateLog.Count > 200)
                    {
                        foreach (string item in listaGlobalUpdateLog.Skip(listaGlobalUpdateLog.Count - 100))
                        {
                            result.Add(item);
                        }
                    }
                    else
                    {
                        result = listaGlobalUpdateLog;
                    }
                   
                }
                else if (listaName == "falha")
                { 
                    if (listaErrosServiceGlobal != null && listaErrosServiceGlobal.Count > 200)
                    {
                        foreach (string item in listaErrosServiceGlobal.Skip(listaErrosServiceGlobal.Count - 100))
                        {
                            result.Add(item);
                        }
                    }
                    else
                    {
                        result = listaErrosServiceGlobal;
                    }
                 
                }
                else if (listaName == "setoff")
                { 
                    if (listaGlobalSetOffLog != null && listaGlobalSetOffLog.Count > 200)
                    {
                        foreach (string item in listaGlobalSetOffLog.Skip(listaGlobalSetOffLog.Count- 100))
                        {
                            result.Add(item);
                        }
                    }
                    else
                    {
                        result = listaGlobalSetOffLog;
                    }
                   
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal - GetListaLogGlobalTabInternaErro: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal GetListaLogGlobalTabInternaErro Error: " + e.Message + " trace: " + e.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Asks one computer to check its version by sending the "checkUpdate$" command with the
        /// current reference version as the value. The command goes through ReceiveComando with no
        /// sender name and id 0. It needs a positive id, a matching contract and id, and a global
        /// channel that is not Faulted.
        /// </summary>
        public void CheckVersao(int idcadcliente, int id_cadusuario, string versaoatual)
        {
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(id_cadusuario))
                    {            
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[id_cadusuario];
                        if (cadusuario != null && id_cadusuario > 0)
                        {
                            if (cadusuario.idcliente == idcadcliente)
                            {
                                if (cadusuario.id == id_cadusuario)
                                {
                                    if (cadusuario.callbackGlobal != null && cadusuario.callbackGlobal.State != CommunicationState.Faulted)
                                    {
                                        cadusuario.callbackGlobal.ReceiveComando(null, 0, "checkUpdate$", versaoOne, 0, 0);
                                    }
                                }
                            }
                        }
                    }                
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal Error - getListClientesServer: " + e.Message + " trace: " + e.StackTrace);
                listaErrosServiceGlobal.Add("ServiceGlobal CheckVersao Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }



        /// <summary>
        /// Sends the "$resetPc" command to one computer under the sender name "adm_server". Unlike
        /// CheckVersao, it also requires the computer to be marked online.
        /// </summary>
        public void ResetPC(int idcadcliente, int id_cadusuario)
        {
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null && cadClienteContrato.listaUsuariosDic.ContainsKey(id_cadusuario))
                    {             
                        CadUsuarioLista cadusuario = cadClienteContrato.listaUsuariosDic[id_cadusuario];
                        if (cadusuario != null && id_cadusuario > 0)
                        {
                            if (cadusuario.idcliente == idcadcliente)
                            {
                                if (cadusuario.id == id_cadusuario)
                                {
                                    if (cadusuario.callbackGlobal != null && cadusuario.callbackGlobal.State != CommunicationState.Faulted && cadusuario.statusServiceGlobal)
                                    {
                                        cadusuario.callbackGlobal.ReceiveComandoGlobal("adm_server", 0, "$resetPc", null, null, 0, 0);
                                    }
                                }
                            }
                        }
                    }                 
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal Error - ResetPC: " + e.Message + " trace: " + e.StackTrace);
                listaErrosServiceGlobal.Add("ServiceGlobal ResetPC Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Opens its own connection for a single update of time online, public address and version.
        /// It returns false when the connection fails, when the id is not positive, or when an
        /// exception is thrown; otherwise it returns what the database layer reports.
        /// </summary>
        private bool updateCadUsuarioDataIpVersao(string database, int idcadusuario, string dataOnline, string ipPublico, string versao)
        {
            bool result = false;
            try
            {
                ConexaoBanco banco = new ConexaoBanco();
                bool conectado = banco.conecta(database);

                if (conectado)
                {
                    if (idcadusuario > 0)
                        result = banco.updateCadUsuarioDataIpVersao(idcadusuario, dataOnline, ipPublico, versao);

                    if (banco != null)
                        banco.fechar_conexao();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - updateCadUsuarioDataIpVersao: " + e.Message + " trace: " + e.StackTrace);
                listaErrosServiceGlobal.Add("ServiceGlobal updateCadUsuarioDataIpVersao Error: " + e.Message + " trace: " + e.StackTrace);
                return false;
            }
            return result;
        }

        // Starta o Manager faz uma nova publicação e envia dados.
        public List<CadUsuarioManager> getListUsuarioManager(int idcadcliente)
        {
            // Returns the contract's manager records, keeping only those whose idcliente matches
            // the key. These are the live objects, not copies, and an unknown contract gives an
            // empty list.
            List<CadUsuarioManager> listaNormal = new List<CadUsuarioManager>();

            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cliente_aux = listClienteContrato[idcadcliente];
                    if (cliente_aux != null)
                    {
                        foreach (var item in cliente_aux.listaUsuarioManagerDic)
                        {
                            CadUsuarioManager cadUsuarioManager = item.Value;
                            if (cadUsuarioManager.idcliente == idcadcliente)
                                listaNormal.Add(cadUsuarioManager);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal Error - getListUsuarioManager: " + e.Message + " trace: " + e.StackTrace);
                listaErrosServiceGlobal.Add("ServiceGlobal getListUsuarioManager Error: " + e.Message + " trace: " + e.StackTrace);
            }
            return listaNormal;
        }

        // Starta o Manager faz uma nova publicação e envia dados.
        public List<CadUsuarioLista> getListClientesServerAndCheck(int idcadcliente)
        {
            // Returns the contract's computer records whose idcliente matches the key, as the live
            // objects. Unlike the snapshots sent to managers, nothing is copied or left out.
            List<CadUsuarioLista> listaClienteUser = new List<CadUsuarioLista>();

            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cliente_aux_ = listClienteContrato[idcadcliente];
                    if (cliente_aux_ != null)
                    {
                        // Envia lista o Cliente que esta pedindo
                        foreach (var item in cliente_aux_.listaUsuariosDic)
                        {
                            CadUsuarioLista cadusuario_aux_ = item.Value;
                            if (cadusuario_aux_.idcliente == idcadcliente)
                                listaClienteUser.Add(cadusuario_aux_);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal Error - getListClientesServer: " + e.Message + " trace: " + e.StackTrace);
                listaErrosServiceGlobal.Add("ServiceGlobal getListClientesServerAndCheck Error: " + e.Message + " trace: " + e.StackTrace);
            }

            return listaClienteUser;
        }
        #endregion

        // Controle online user service Global.
        public void CheckUserStatusUsuario(int idcadcliente)
        {
            // One aging tick for a contract. Each online computer's missed-beat counter rises by
            // one, and SendPulso, UpdateUtil and StartUser reset it to zero. For example, four
            // ticks in a row without a beat take it from 0 to 4: the computer is then marked
            // offline, its time is saved, and managers are told. The remote, remote-running and
            // transfer-host flags expire after two ticks, and manager devices after four.
            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContrato = listClienteContrato[idcadcliente];
                    if (cadClienteContrato != null)
                    {                         
                        foreach (var item in cadClienteContrato.listaUsuariosDic)
                        {
                            CadUsuarioLista cadusuarioAux = item.Value;
                            if (cadusuarioAux.statusServiceGlobal)
                            {                      
                                cadusuarioAux.countPulsoServicoGlobal++;

                                // Reaching 4 flips the computer offline and zeroes the counter.
                                // The offline state then stays until the next beat or StartUser
                                // sets it back.
                                if (cadusuarioAux.countPulsoServicoGlobal >= 4)
                                {
                                    cadusuarioAux.statusServiceGlobal = false;
                                    cadusuarioAux.countPulsoServicoGlobal = 0;

                                    try
                                    {
                                        // Usuario veio Off grava data do ultimo pulso recebido - userCanalView pega essa data no publioca diario.
                                        cadusuarioAux.ultimaDataOnline = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                        listaGlobalSetOffLog.Add("ServiceGlobal CheckUserStatusUsuario SetOff descricao: " + cadusuarioAux.descricao + " countPulsoServicoGlobal: " + cadusuarioAux.countPulsoServicoGlobal + " countPulsoServicoGlobalVivo: " + cadusuarioAux.countPulsoServicoGlobalVivo + " ultimaDataOnline: " + cadusuarioAux.ultimaDataOnline);

                                        // The address from the last snapshot is preferred. The
                                        // user's own stored address is used when there is no
                                        // snapshot or its address is empty.
                                        if (cadusuarioAux.utilMonitor != null && !String.IsNullOrEmpty(cadusuarioAux.utilMonitor.ippublico))
                                        {
                                            updateCadUsuarioDataIpVersao(cadusuarioAux.database, cadusuarioAux.id, cadusuarioAux.ultimaDataOnline, cadusuarioAux.utilMonitor.ippublico, cadusuarioAux.versao);
                                        }
                                        else
                                        {
                                            updateCadUsuarioDataIpVersao(cadusuarioAux.database, cadusuarioAux.id, cadusuarioAux.ultimaDataOnline, cadusuarioAux.ippublico, cadusuarioAux.versao);
                                        }

                                        // The update flag is set before the broadcast, so the
                                        // payload managers receive reflects the offline state and
                                        // the new time.
                                        cadusuarioAux.update = true;
                                        EnviaCadUsuarioUpdateParaManager(cadusuarioAux, cadusuarioAux.idcliente);
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine("ServiceGlobal Error001 - CheckUserStatusUsuario: " + e.Message);
                                        listaErrosServiceGlobal.Add("ServiceGlobal CheckUserStatusUsuario Error cod001: " + e.Message + " trace: " + e.StackTrace);
                                    }                                   
                                }
                            }

                            // Controle counts do Remoto
                            if (cadusuarioAux.statusRemoto)
                            {
                                cadusuarioAux.countPulsoRemoto++;

                                // The remote flag gets a shorter window than the global service:
                                // two ticks without a new StartUserManagerWiew switch it off and
                                // broadcast the change.
                                if (cadusuarioAux.countPulsoRemoto >= 2)
                                {
                                    cadusuarioAux.countPulsoRemoto = 0;
                                    cadusuarioAux.statusRemoto = false;
                                    cadusuarioAux.update = true;
                                    EnviaCadUsuarioUpdateParaManager(cadusuarioAux, cadusuarioAux.idcliente);
                                }
                            }

                            if (cadusuarioAux.statusRemotoRuning)
                            {
                                cadusuarioAux.countPulsoRemotoRuning++;

                                if (cadusuarioAux.countPulsoRemotoRuning >= 2)
                                {
                                    cadusuarioAux.countPulsoRemotoRuning = 0;
                                    cadusuarioAux.statusRemotoRuning = false;
                                    cadusuarioAux.update = true;
                                    // The consultant name is cleared with the flag, so managers do
                                    // not keep showing a session as running.
                                    cadusuarioAux.consultorRemotoRuning = null;
                                    EnviaCadUsuarioUpdateParaManager(cadusuarioAux, cadusuarioAux.idcliente);
                                }
                            }

                            if (cadusuarioAux.statusTransferHost)
                            {
                                cadusuarioAux.countPulsoHostTransfer++;
                                // The transfer-host flag is cleared quietly: no update flag is set
                                // and no broadcast is sent.
                                if (cadusuarioAux.countPulsoHostTransfer >= 2)
                                {
                                    cadusuarioAux.countPulsoHostTransfer = 0;
                                    cadusuarioAux.statusTransferHost = false;
                                }
                            }
                        }
                    }
                    //Verifica os Usuários Online dos Dispositivos Managers

                    if (cadClienteContrato != null)
                    {
                        foreach (var item in cadClienteContrato.listaUsuarioManagerDic)
                        {
                            CadUsuarioManager cadUsuarioManagerAux = item.Value;
                            // Only manager devices already marked online are aged here. After four
                            // ticks they are marked offline without any broadcast.
                            if (cadUsuarioManagerAux.managerOnline)
                            {
                                cadUsuarioManagerAux.countPulsoManager++;

                                if (cadUsuarioManagerAux.countPulsoManager >= 4)
                                {
                                    cadUsuarioManagerAux.managerOnline = false;
                                    cadUsuarioManagerAux.countPulsoManager = 0;
                                }
                            }
                        }
                    }
                }
                // Forces a full garbage collection on every call, including calls for unknown
                // contracts.
                GC.Collect();
              }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal Error - getListClientesServer: " + e.Message + " trace: " + e.StackTrace);
                listaErrosServiceGlobal.Add("ServiceGlobal CheckUserStatusUsuario Error cod002: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Envia Reenvia lista Online do Server para Dispositivo Manager.
        public static void EnviaListaCadusuario(int idcadcliente, int idcadusuario)
        {
            // Sends the requesting manager a snapshot of every computer in the contract. Each
            // snapshot is a new CadUsuarioServer filled field by field, so the list sent carries
            // status, counters and the desktop summary but not the server-only references such as
            // callbacks. Nothing is sent when the manager id is not in the contract.
            CadUsuarioServer cadusuarioSend = null;
            List<CadUsuarioServer> listacadusuarioSend = new List<CadUsuarioServer>();


            try
            {
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cliente_aux = listClienteContrato[idcadcliente];
                    if (cliente_aux != null)
                    {
                        // Envia lista o Cliente que esta pedindo
                        foreach (var item in cliente_aux.listaUsuariosDic)
                        {
                            CadUsuarioLista cadusuario_aux = item.Value;
                            if (cadusuario_aux.idcliente == idcadcliente)
                            {
                                cadusuarioSend = new CadUsuarioServer();
                                cadusuarioSend.id = cadusuario_aux.id;
                                cadusuarioSend.assinatura = cadusuario_aux.assinatura;
                                cadusuarioSend.descricao = cadusuario_aux.descricao;
                                cadusuarioSend.nome = cadusuario_aux.nome;
                                cadusuarioSend.senha = cadusuario_aux.senha;
                                cadusuarioSend.grupo = cadusuario_aux.grupo;
                                cadusuarioSend.id_cadgrupo = cadusuario_aux.id_cadgrupo;
                                cadusuarioSend.tipo_adm = cadusuario_aux.tipo_adm;
                                cadusuarioSend.datainstalacao = cadusuario_aux.datainstalacao;
                                cadusuarioSend.idcliente = cadusuario_aux.idcliente;
                                cadusuarioSend.emailcliente = cadusuario_aux.emailcliente;
                                cadusuarioSend.senhacliente = cadusuario_aux.senhacliente;
                                // Reference-type members such as the reminder list, monitor list
                                // and desktop summary are assigned, not rebuilt, so a snapshot
                                // shares those objects with the live record.
                                cadusuarioSend.listaCadLembrete = cadusuario_aux.listaCadLembrete;
                                cadusuarioSend.habilitado = cadusuario_aux.habilitado;
                                cadusuarioSend.versao = cadusuario_aux.versao;                        
                                cadusuarioSend.ultimaDataOnline = cadusuario_aux.ultimaDataOnline;
                                cadusuarioSend.ippublico = cadusuario_aux.ippublico;
                                cadusuarioSend.speedInternet = cadusuario_aux.speedInternet;
                                cadusuarioSend.monitoramentotela = cadusuario_aux.monitoramentotela;
                                cadusuarioSend.listaMonitores = cadusuario_aux.listaMonitores;
                                cadusuarioSend.monitornumber = cadusuario_aux.monitornumber;
                                cadusuarioSend.boundScreenWidth = cadusuario_aux.boundScreenWidth;
                                cadusuarioSend.boundScreenHeight = cadusuario_aux.boundScreenHeight;
                                cadusuarioSend.statusServiceGlobal = cadusuario_aux.statusServiceGlobal;
                                cadusuarioSend.countPulsoServicoGlobal = cadusuario_aux.countPulsoServicoGlobal;
                                cadusuarioSend.statusRemoto = cadusuario_aux.statusRemoto;
                                cadusuarioSend.countPulsoRemoto = cadusuario_aux.countPulsoRemoto;
                                cadusuarioSend.statusRemotoRuning = cadusuario_aux.statusRemotoRuning;
                                cadusuarioSend.consultorRemotoRuning = cadusuario_aux.consultorRemotoRuning;
                                cadusuarioSend.utilDesktop = cadusuario_aux.utilDesktop;

                                // Como não vai chegar em nenhum Dispositivo Manager (Handheld e outros Dispositivos), essa Info remover.
                                cadusuarioSend.utilHistoricoDb = null;

                                listacadusuarioSend.Add(cadusuarioSend);
                            }
                        }

                        // The whole list is built before the manager is checked, so an unknown
                        // manager id still costs a full pass over the computers.
                        if (cliente_aux != null && cliente_aux.listaUsuarioManagerDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioManager cadUsuarioManager = cliente_aux.listaUsuarioManagerDic[idcadusuario];                           
                            if (cadUsuarioManager != null && cadUsuarioManager.id == idcadusuario)
                            {
                                if (cadUsuarioManager.callback != null && cadUsuarioManager.callback.State != CommunicationState.Faulted)
                                {
                                    // The list goes only through the manager's callback field. A
                                    // null or Faulted channel means the manager receives nothing
                                    // and no log line is written.
                                    cadUsuarioManager.callback.ReceiveListaTodosUsersReturn(listacadusuarioSend);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal Error - EnviaListaTodosUsuarios: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal EnviaListaTodosUsuarios Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Envia broadcast user que logou ou vez informação atualizada para todos os Dispositivos Manager.
        public static void EnviaCadUsuarioUpdateParaManager(CadUsuarioLista cadusuarioUpdate, int idcadcliente)
        {
            // Broadcasts one computer's current state to every manager device of the contract. The
            // snapshot carries the same fields as in EnviaListaCadusuario but keeps
            // utilHistoricoDb. It is built before the contract lookup, so a null record throws at
            // the first field and the catch below logs it.
            CadUsuarioServer cadusuarioSend = null;
            try
            {
                // Preenche se usuario logou
                cadusuarioSend = new CadUsuarioServer();
                cadusuarioSend.id = cadusuarioUpdate.id;
                cadusuarioSend.assinatura = cadusuarioUpdate.assinatura;
                cadusuarioSend.descricao = cadusuarioUpdate.descricao;
                cadusuarioSend.nome = cadusuarioUpdate.nome;
                cadusuarioSend.senha = cadusuarioUpdate.senha;
                cadusuarioSend.grupo = cadusuarioUpdate.grupo;
                cadusuarioSend.id_cadgrupo = cadusuarioUpdate.id_cadgrupo;
                cadusuarioSend.tipo_adm = cadusuarioUpdate.tipo_adm;
                cadusuarioSend.datainstalacao = cadusuarioUpdate.datainstalacao;
                cadusuarioSend.idcliente = cadusuarioUpdate.idcliente;
                cadusuarioSend.emailcliente = cadusuarioUpdate.emailcliente;
                cadusuarioSend.senhacliente = cadusuarioUpdate.senhacliente;
                cadusuarioSend.habilitado = cadusuarioUpdate.habilitado;
                cadusuarioSend.listaCadLembrete = cadusuarioUpdate.listaCadLembrete;
                cadusuarioSend.versao = cadusuarioUpdate.versao;                   
                cadusuarioSend.ultimaDataOnline = cadusuarioUpdate.ultimaDataOnline;
                cadusuarioSend.ippublico = cadusuarioUpdate.ippublico;
                cadusuarioSend.speedInternet = cadusuarioUpdate.speedInternet;
                cadusuarioSend.monitoramentotela = cadusuarioUpdate.monitoramentotela;
                cadusuarioSend.listaMonitores = cadusuarioUpdate.listaMonitores;
                cadusuarioSend.monitornumber = cadusuarioUpdate.monitornumber;
                cadusuarioSend.boundScreenWidth = cadusuarioUpdate.boundScreenWidth;
                cadusuarioSend.boundScreenHeight = cadusuarioUpdate.boundScreenHeight;
                cadusuarioSend.statusServiceGlobal = cadusuarioUpdate.statusServiceGlobal;
                cadusuarioSend.countPulsoServicoGlobal = cadusuarioUpdate.countPulsoServicoGlobal;
                cadusuarioSend.statusRemoto = cadusuarioUpdate.statusRemoto;
                cadusuarioSend.countPulsoRemoto = cadusuarioUpdate.countPulsoRemoto;
                cadusuarioSend.statusRemotoRuning = cadusuarioUpdate.statusRemotoRuning;
                cadusuarioSend.consultorRemotoRuning = cadusuarioUpdate.consultorRemotoRuning;
                cadusuarioSend.utilDesktop = cadusuarioUpdate.utilDesktop;
                cadusuarioSend.utilHistoricoDb = cadusuarioUpdate.utilHistoricoDb;


                //Envia User Login Inicial para Todos Dispositivos Manager.
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cliente_aux = listClienteContrato[idcadcliente];
                    if (cliente_aux != null)
                    {
                        foreach (var item in cliente_aux.listaUsuarioManagerDic)
                        {
                            CadUsuarioManager cadUsuario_aux = item.Value;
                            if (cadUsuario_aux.idcliente == idcadcliente && cadUsuario_aux.id != cadusuarioSend.id) //não enviar para o mesmo Que esta usando o Transfer Manager.
                            {
                                // Managers with a null or Faulted callback are skipped. An
                                // exception from one manager's callback jumps to the catch, and
                                // the managers after it in the dictionary receive nothing for this
                                // update.
                                if (cadUsuario_aux.callback != null && cadUsuario_aux.callback.State != CommunicationState.Faulted)
                                {
                                    cadUsuario_aux.callback.ReceiveCadUsuarioUpdate(cadusuarioSend);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal EnviaCadUsuarioUpdateParaManager Error: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal EnviaCadUsuarioUpdateParaManager Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }
             
        // Adiciona um novo usuário na Lista do Manager - preenche lista para correção de monitoramentos na Tela.        
        public static void AddNovoUsuario(int idcadcliente, CadUsuarioServer cadusuario)
        {
            // Builds a server-side record for a computer newly created through a manager and adds
            // it to the contract if its id is not there yet. Display and monitor fields get fixed
            // starting values: enabled, monitor 1, a 780 by 600 screen, no speed or screen
            // monitoring, and the time of creation as time online.
            try
            {
                CadUsuarioLista newUser_aux = new CadUsuarioLista();
                newUser_aux.id = cadusuario.id;
                newUser_aux.assinatura = cadusuario.assinatura;
                newUser_aux.descricao = cadusuario.descricao;
                newUser_aux.nome = cadusuario.nome;
                newUser_aux.senha = cadusuario.senha;
                newUser_aux.grupo = cadusuario.grupo;
                newUser_aux.id_cadgrupo = cadusuario.id_cadgrupo;
                newUser_aux.tipo_adm = cadusuario.tipo_adm;
                newUser_aux.datainstalacao = cadusuario.datainstalacao;
                newUser_aux.idcliente = cadusuario.idcliente;
                newUser_aux.emailcliente = cadusuario.emailcliente;
                newUser_aux.senhacliente = cadusuario.senhacliente;
                newUser_aux.cadAnotacao = cadusuario.cadAnotacao;
                newUser_aux.listaCadLembrete = new List<CadLembrete>();                    
                newUser_aux.habilitado = true;
                newUser_aux.versao = cadusuario.versao;               
                newUser_aux.ultimaDataOnline = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                newUser_aux.ippublico = cadusuario.ippublico;
                newUser_aux.speedInternet = 0;
                newUser_aux.monitoramentotela = false;
                newUser_aux.monitornumber = 1;
                // These bounds are only a starting size for the record; the actual screen data can
                // replace them later.
                newUser_aux.boundScreenWidth = 780;
                newUser_aux.boundScreenHeight = 600;
                newUser_aux.statusServiceGlobal = cadusuario.statusServiceGlobal;
                newUser_aux.countPulsoServicoGlobal = cadusuario.countPulsoServicoGlobal;
                newUser_aux.statusRemoto = cadusuario.statusRemoto;
                newUser_aux.countPulsoRemoto = cadusuario.countPulsoRemoto;
                newUser_aux.statusRemotoRuning = cadusuario.statusRemotoRuning;

                // Evita Null's crash Menus automaticos.
                newUser_aux.utilMonitor = new Util();
                newUser_aux.utilMonitor.listaDiscoshadow = new List<SistemRestoreShadow>();
                newUser_aux.utilMonitor.listaccountuser = new List<string>();
                newUser_aux.utilMonitor.listaDiscos = new List<Discos>();
                // An empty public address keeps the address check in CheckUserStatusUsuario from
                // choosing this placeholder snapshot. It falls back to the user's own ippublico
                // instead.
                newUser_aux.utilMonitor.ippublico = "";

                // Evita Null's crash Menus automaticos.
                newUser_aux.utilHistoricoDb = new Util();
                newUser_aux.utilHistoricoDb.listaDiscoshadow = new List<SistemRestoreShadow>();
                newUser_aux.utilHistoricoDb.listaccountuser = new List<string>();
                newUser_aux.utilHistoricoDb.listaDiscos = new List<Discos>();

                newUser_aux.utilDesktop = new UtilDesktop();
               
                if (listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cliente_aux = listClienteContrato[idcadcliente];
                    if (cliente_aux != null)
                    {             
                        // An id already present leaves the existing record untouched; none of the
                        // values built above replace it.
                        if (!cliente_aux.listaUsuariosDic.ContainsKey(newUser_aux.id))
                        {
                            // The contract's database name is copied so that later time-online and
                            // snapshot writes for this computer go to the right database.
                            newUser_aux.database = cliente_aux.database;
                            // Cópia com o novo item: quem percorre a lista atual (verificação de status, broadcasts) não a vê mudar.
                            lock (cliente_aux) cliente_aux.listaUsuariosDic = new Dictionary<int, CadUsuarioLista>(cliente_aux.listaUsuariosDic) { { newUser_aux.id, newUser_aux } };
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal - AddUserInList: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal AddUserInList Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Adiciona ou atualiza a Tabela do Utill no Banco.
        private int InsertUpdateCadInformacaoUtilBanco(string database, Util util)
        {
            // Opens its own connection to save a snapshot and returns the id reported by the
            // database layer. It returns 0 when the connection fails, when the snapshot is null or
            // when an exception is thrown, and UpdateUtil stores that 0 as the row id.
            int id_inserted = 0;
            try
            {
                ConexaoBanco banco = new ConexaoBanco();
                bool result_cli = banco.conecta(database);
                if (result_cli)
                {
                    if (util != null)
                        id_inserted = banco.InsertUpdateUtilInformacao(util);

                    if (banco != null)
                        banco.fechar_conexao();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal - InsertUpdateCadInformacaoUtilBanco: " + e.Message);
                listaErrosServiceGlobal.Add("ServiceGlobal InsertUpdateCadInformacaoUtilBanco Error: " + e.Message + " trace: " + e.StackTrace);
            }
            return id_inserted;
        }

        // Atualiza usuario online informação de pulso na tabela.
        private bool updateCadUsuarioDataOnline(string database, int idcadusuario, string dateonline)
        {
            // Saves the time online for one computer over a fresh connection. It returns false
            // when the connection fails, when the id is not positive or when an exception is
            // thrown. StartUser ignores the result.
            bool result = false;
            try
            {
                ConexaoBanco banco = new ConexaoBanco();
                bool conectado = banco.conecta(database);

                if (conectado)
                {
                    if (idcadusuario > 0)
                        result = banco.UpdateCadUusuarioDataOnline(idcadusuario, dateonline);

                    if (banco != null)
                        banco.fechar_conexao();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - updateCadUsuarioDataOnline: " + e.Message + " trace: " + e.StackTrace);
                listaErrosServiceGlobal.Add("ServiceGlobal updateCadUsuarioDataOnline Error: " + e.Message + " trace: " + e.StackTrace);
                return false;
            }
            return result;
        }
    }

    public partial class ServiceGlobal
    {
        /// <summary>
        /// Stays false until SetNumeroVersao runs, which keeps StartUser from pushing update files
        /// against the placeholder version "0". The flag is never set back to false in the code
        /// shown.
        /// </summary>
        private static bool setouVersoes = false;

        // Seta versão das aplicações para controle de Versões.
        public void SetNumeroVersao(string versaoOneAux)
        {
            // Sets the flag and the reference version with no check on the text. A null version
            // would make the version comparisons throw; each caller's catch then logs the error
            // and sends no files.
            setouVersoes = true;
            versaoOne = versaoOneAux;
        }
    }
  }
