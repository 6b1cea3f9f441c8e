/*
 * Serves a duplex WCF endpoint through which manager applications and monitored computers share
 * in-memory state in ServiceGlobal.listClienteContrato, keyed by contract id, each contract
 * holding computers (listaUsuariosDic) and managers (listaUsuarioManagerDic). Computers register
 * callback channels through StartUser or StartUserMonitorView after a database check. Managers
 * check credentials with ValidaLoginUserManager, then bind to the session with StartUserManager,
 * which both command-sending methods require. Most answers go back through a callback rather than
 * a return value, and database work opens a ConexaoBanco on the contract's database. Each public
 * method catches its exceptions, prints them and appends them to a ServiceGlobal error list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization.Json;

namespace PrisaZa
{
    /// <summary>
    /// PerSession gives every client session its own Service instance, so managerSessao belongs to
    /// one connection. Multiple concurrency lets calls in one session overlap, while the
    /// dictionaries in ServiceGlobal are shared by all sessions at once.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Service : IService, IServiceMonitorView
    {
        // Manager que entrou por esta sessão (StartUserManager com as senhas conferidas): só ele envia comandos aos computadores.
        private CadUsuarioManager managerSessao;

        /// <summary>
        /// Gate for SendComando and SendComandoRemoto. It is true only when this session has bound
        /// a manager and the contract id and manager id the caller claims both equal that
        /// manager's. Example: a session bound to manager 7 of contract 3 passes for (3, 7) but not
        /// for (3, 8) or (4, 7). A failed check drops the command without any reply.
        /// </summary>
        private bool ManagerDaSessao(int idcadcliente, int idcadUserManager)
        {
            return managerSessao != null && managerSessao.idcliente == idcadcliente && managerSessao.id == idcadUserManager;
        }

        #region Valida Usuário e conta do ManagerOne
        /// <summary>
        /// Tells a manager whether a computer's remote session is running for someone else. It
        /// reports the computer's statusRemotoRuning only when the caller's ssid differs from the
        /// ssid stored on the computer, so the session that owns it reads false. An unknown
        /// contract or computer, or any exception, also gives false.
        /// </summary>
        public bool CheckRemoteInUse(int idcadcliente, int idcadusuario, string userManagerSsid)
        {
            bool statusRemotoInUse = false;

            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadusuario];
                            // C# string != compares values and treats two nulls as equal, so a
                            // caller passing null when none is stored gets false.
                            if (userManagerSsid != cadUsuarioServer.userManagerSsid)
                            {
                                statusRemotoInUse = cadUsuarioServer.statusRemotoRuning;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service CheckRemoteInUse Erro: " + e.Message);
                ServiceGlobal.listaErrosService.Add("Service CheckRemoteInUse Error: " + e.StackTrace);
            }

            return statusRemotoInUse;
        }

        // StartUserManager: Informando de qual manager está conectado
        public void StartUserManager(int idcadusuario, string nome_usuario, string senha, int idcadcliente, string email_cliente, string senha_cliente, string ssidManager)
        {
            // Binds a manager to this session after a chain of checks. The contract must be
            // loaded, its e-mail and password must equal the ones sent, and the manager must exist
            // in the contract with a matching id and password. Any failed check ends the call with
            // no reply and no change. On success, an older session under the same name is told to
            // disconnect. Then the stored ssid, running name and callback are replaced and
            // managerSessao is set, which unlocks SendComando and SendComandoRemoto.
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        // Equals is called on the stored values, so a null stored password or
                        // e-mail throws and lands in the outer catch instead of counting as a
                        // mismatch.
                        if (cadClienteContratoServer.senha.Equals(senha_cliente) && cadClienteContratoServer.email.Equals(email_cliente))
                        {
                            if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadusuario))
                            {
                                CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadusuario];
                                if (cadUsuarioManagerServer != null)
                                {
                                    if (cadUsuarioManagerServer.id == idcadusuario && cadUsuarioManagerServer.senha.Equals(senha))
                                    {
                                        // The old session is warned only when an ssid was already
                                        // stored, it differs from the new one, and the running
                                        // name equals the name now logging in. Example: stored
                                        // ssid A for name X; a login with ssid B and name X sends
                                        // the disconnect notice to A's stored channel, while a new
                                        // login with ssid A sends nothing.
                                        if (!String.IsNullOrEmpty(cadUsuarioManagerServer.userManagerSsid))
                                        {
                                            if (ssidManager != cadUsuarioManagerServer.userManagerSsid)
                                            {
                                                if (cadUsuarioManagerServer.managerrunning == nome_usuario)
                                                {
                                                    try
                                                    {
                                                        if (cadUsuarioManagerServer.callback != null && cadUsuarioManagerServer.callback.State != CommunicationState.Faulted)
                                                        {
                                                            // The origin and destination ids are both the
                                                            // manager's own id, and the command is a fixed
                                                            // string for this case. Errors from the old channel
                                                            // are swallowed so a dead channel cannot stop the
                                                            // new login.
                                                            cadUsuarioManagerServer.callback.ReceiveComando(nome_usuario, idcadusuario, idcadusuario, "$useremuso@desconect", null, null, 0);
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                        // These writes come after the notice, so the notice still
                                        // reaches the old channel. The callback replaced next is
                                        // the channel of the current call, which later pulses,
                                        // replies and commands for this manager use.
                                        cadUsuarioManagerServer.userManagerSsid = ssidManager;
                                        cadUsuarioManagerServer.managerrunning = nome_usuario;

                                        // renova lista de callback
                                        cadUsuarioManagerServer.callback = OperationContext.Current.GetCallbackChannel<IReceiveService>();
                                        // The in-memory manager object itself is kept, not a copy,
                                        // so ManagerDaSessao reads its id and client id as they
                                        // stand at each later call.
                                        managerSessao = cadUsuarioManagerServer;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service StartUserManager Error: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service StartUserManager Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // StartUser: o computador registra o seu canal de retorno (SendComando, SendPulso) após validar os dados no banco.
        public void StartUser(int idcadcliente, int idcadusuario, string assinatura, string senha, string email_cliente)
        {
            // The computer's ordinary channel is stored on the in-memory record only when
            // ValidaUsuarioLista returns one; on failure nothing is stored and the caller gets no
            // reply. The default branch of SendComando and SendPulso call through this channel.
            CadUsuarioLista cadUsuarioServer = ValidaUsuarioLista(idcadcliente, idcadusuario, assinatura, senha, email_cliente);
            if (cadUsuarioServer != null) cadUsuarioServer.callback = OperationContext.Current.GetCallbackChannel<IReceiveService>();
        }

        // StartUserMonitorView: o visualizador do computador registra o canal que recebe SendComandoRemoto.
        public void StartUserMonitorView(int idcadcliente, int idcadusuario, string assinatura, string senha, string email_cliente)
        {
            CadUsuarioLista cadUsuarioServer = ValidaUsuarioLista(idcadcliente, idcadusuario, assinatura, senha, email_cliente);
            // Same validation as StartUser, but the channel goes into CallbackRemoto, which
            // SendComandoRemoto uses. The two registrations are independent and neither clears the
            // other.
            if (cadUsuarioServer != null) cadUsuarioServer.CallbackRemoto = OperationContext.Current.GetCallbackChannel<IReceiveIServiceMonitorView>();
        }

        /// <summary>
        /// Requires both an in-memory record and a database check. The computer must be listed in
        /// the loaded contract, and ValidaDadosUsuarioBanco must find it in the contract's database
        /// with the given signature, password and client data. Because of the &amp;&amp; order, the
        /// database is queried only for ids already in memory. The returned object is the in-memory
        /// record, not the database result, so callers change shared state.
        /// </summary>
        private CadUsuarioLista ValidaUsuarioLista(int idcadcliente, int idcadusuario, string assinatura, string senha, string email_cliente)
        {
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null && cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadusuario)
                        && ValidaDadosUsuarioBanco(cadClienteContratoServer.database, idcadusuario, assinatura, senha, idcadcliente, email_cliente, false) != null)
                    {
                        return cadClienteContratoServer.listaUsuariosDic[idcadusuario];
                    }
                }
                // Reached alike for an unknown contract, an unknown computer or a failed database
                // check, so one log line covers all three.
                ServiceGlobal.listaErrosService.Add("Service ValidaUsuarioLista computador não validado: " + idcadusuario);
            }
            catch (Exception e)
            {
                Console.WriteLine("Service ValidaUsuarioLista Error: " + e.Message);
                ServiceGlobal.listaErrosService.Add("Service ValidaUsuarioLista Error: " + e.Message + " trace: " + e.StackTrace);
            }
            return null;
        }

        // Valida os dados do usuário no banco de dados:
        public void ValidaLoginUserManager(string nome_usuario, string senha, string email_cliente, string senha_cliente)
        {
            // Checks a manager login and answers through StartValidaUserADMReturn on the caller's
            // channel: the database record on success, null otherwise. Success needs the database
            // to accept the credentials and the in-memory copy of the same manager to agree on id,
            // password and client and to be enabled. The session is not bound here;
            // StartUserManager has to follow before commands are accepted.
            try
            {
                CadUsuarioManager cadUsuarioManager = ValidaDadosUsuarioBancoAdm(nome_usuario, senha, email_cliente, senha_cliente);
                // Válido no banco mas sem o contrato ou o manager carregados em memória também recebe a resposta nula (else).
                if (cadUsuarioManager != null && cadUsuarioManager.idcliente > 0 && ServiceGlobal.listClienteContrato.TryGetValue(cadUsuarioManager.idcliente, out CadClienteContrato contratoCarregado)
                    && contratoCarregado != null && contratoCarregado.listaUsuarioManagerDic.ContainsKey(cadUsuarioManager.id))
                {
                    CadUsuarioManager cadUsuarioManagerServer = contratoCarregado.listaUsuarioManagerDic[cadUsuarioManager.id];
                    // Comparing against the loaded copy means a manager changed or disabled in
                    // memory is refused even if the database still accepts the credentials.
                    if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == cadUsuarioManager.id 
                        && cadUsuarioManagerServer.senha.Equals(cadUsuarioManager.senha)
                        && cadUsuarioManagerServer.idcliente == cadUsuarioManager.idcliente
                        && cadUsuarioManagerServer.habilitado)
                    {
                        // The object sent back is the one read from the database, with its
                        // database name set by ValidaDadosUsuarioBancoAdm, not the in-memory
                        // manager.
                        OperationContext.Current.GetCallbackChannel<IReceiveService>().StartValidaUserADMReturn(cadUsuarioManager);
                    }
                    else
                    {
                        cadUsuarioManager = null;
                        OperationContext.Current.GetCallbackChannel<IReceiveService>().StartValidaUserADMReturn(cadUsuarioManager);
                    }
                }
                else
                {
                    cadUsuarioManager = null;
                    OperationContext.Current.GetCallbackChannel<IReceiveService>().StartValidaUserADMReturn(cadUsuarioManager);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service ValidaLoginUserManager Error: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service ValidaLoginUserManager Error: " + e.StackTrace);
            }
        }

        // Valida os dados do cliente no banco de dados e retorna todos os dados do Cliente:
        public void ValidaDadosCliente(string emailcliente, string senhacliente)
        {
            // Looks a client up by e-mail and password in a fixed central database and answers
            // through ValidaDadosClienteReturn unless an exception occurs. Failure is signalled
            // in-band as a placeholder contract with id 0 and a message in nome, with one text for
            // not found and another for no connection, so callers test id for 0. The finally block
            // closes the connection on every path, including exceptions.
            CadClienteContrato cadClienteContratoRetorno = null;
            ConexaoBanco conexao = new ConexaoBanco();
            try
            {
                bool blConexao = conexao.conecta("miviTro");

                // The channel is taken before the connection result is checked, so both the
                // success and the failure branches can reply.
                IReceiveService callback = OperationContext.Current.GetCallbackChannel<IReceiveService>();

                if (blConexao)
                {
                    cadClienteContratoRetorno = conexao.ValidaClienteBanco(emailcliente, senhacliente);
                    if (cadClienteContratoRetorno != null)
                    {
                        callback.ValidaDadosClienteReturn(cadClienteContratoRetorno);
                    }
                    else
                    {
                        cadClienteContratoRetorno = new CadClienteContrato();
                        cadClienteContratoRetorno.id = 0;
                        cadClienteContratoRetorno.nome = "Cliente não encontrado do Banco de Dados!";
                        callback.ValidaDadosClienteReturn(cadClienteContratoRetorno);
                        ServiceGlobal.listaErrosService.Add("Service ValidaDadosCliente Cliente não encontrado do Banco de Dados - " + emailcliente);
                    }
                }
                else
                {
                    cadClienteContratoRetorno = new CadClienteContrato();
                    cadClienteContratoRetorno.id = 0;
                    cadClienteContratoRetorno.nome = "ValidaDadosCliente: Erro na consulta do Banco de Dados, sem conexao";
                    callback.ValidaDadosClienteReturn(cadClienteContratoRetorno);
                    ServiceGlobal.listaErrosService.Add("Service ValidaDadosCliente ValidaDadosCliente: Erro na consulta do Banco de Dados, sem conexao - " + emailcliente);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - ValidaDadosCliente: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service ValidaDadosCliente Error: " + emailcliente + " - " + e.StackTrace);
            }
            finally
            {
                conexao.fechar_conexao();
            }
        }

        // InsertUsuario:
        public void InsertUsuario(int idcadcliente, string database, CadUsuarioServer cadUsuarioLocal)
        {
            // Creates a computer record in the contract's database and adds it to memory,
            // answering through InsertUsuarioReturn. The database argument is not used. When the
            // contract is not loaded, no answer is sent. Other failures come back in-band as a
            // CadUsuarioServer with id 0 and a message in nome: the id is already in memory, the
            // returned record differs from the one sent, or there is no connection.
            CadUsuarioServer cadUsuarioServerRetorno = null;
            ConexaoBanco conexao = new ConexaoBanco();
            try
            {
                // Grava sempre no banco do contrato, não no que o chamador informa.
                bool blConexao = conexao.conecta(ServiceGlobal.listClienteContrato.TryGetValue(idcadcliente, out CadClienteContrato contrato) ? contrato.database : null);

                IReceiveService callback = OperationContext.Current.GetCallbackChannel<IReceiveService>();
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        // The duplicate test uses the id the caller put in cadUsuarioLocal and
                        // checks memory only. Example: with id 15 already loaded, the caller gets
                        // the id 0 "already exists" answer without touching the database.
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(cadUsuarioLocal.id))
                        {
                            cadUsuarioServerRetorno = new CadUsuarioServer();
                            cadUsuarioServerRetorno.id = 0;
                            cadUsuarioServerRetorno.nome = "Erro: Usuario já existe no banco!";
                            callback.InsertUsuarioReturn(cadUsuarioServerRetorno);
                            ServiceGlobal.listaErrosService.Add("Service InsertUsuario Erro: Usuario já existe no banco! " + cadUsuarioLocal.id + " nome: " + cadUsuarioLocal.nome);
                        }
                        else if (blConexao)
                        {
                            cadUsuarioServerRetorno = conexao.insertCadUsuario(cadUsuarioLocal);
                            // The insert counts as good only if the database returns a record
                            // whose signature, password and client id equal the ones sent.
                            // Otherwise the id 0 "different data" answer follows and nothing is
                            // added to memory.
                            if (cadUsuarioServerRetorno != null && cadUsuarioServerRetorno.assinatura.Equals(cadUsuarioLocal.assinatura) && cadUsuarioServerRetorno.senha.Equals(cadUsuarioLocal.senha) && cadUsuarioServerRetorno.idcliente == cadUsuarioLocal.idcliente)
                            {
                                callback.InsertUsuarioReturn(cadUsuarioServerRetorno);
                                // The reply goes out before the record is added to memory. If
                                // AddNovoUsuario throws, the caller already holds the new record
                                // and the catch only logs.
                                ServiceGlobal.AddNovoUsuario(idcadcliente, cadUsuarioServerRetorno);
                            }
                            else
                            {
                                cadUsuarioServerRetorno = new CadUsuarioServer();
                                cadUsuarioServerRetorno.id = 0;
                                cadUsuarioServerRetorno.nome = "Erro: Usuario não Inseriodo do Banco de Dados, dados diferentes!";
                                callback.InsertUsuarioReturn(cadUsuarioServerRetorno);
                                ServiceGlobal.listaErrosService.Add("Service InsertUsuario Erro: Usuario não Inseriodo do Banco de Dados, dados diferentes! " + cadUsuarioLocal.id + " nome: " + cadUsuarioLocal.nome);
                            }
                        }
                        else
                        {
                            cadUsuarioServerRetorno = new CadUsuarioServer();
                            cadUsuarioServerRetorno.id = 0;
                            cadUsuarioServerRetorno.nome = "Erro: Usuario não Inseriodo do Banco de Dados, sem conexão!";
                            callback.InsertUsuarioReturn(cadUsuarioServerRetorno);
                            ServiceGlobal.listaErrosService.Add("Service InsertUsuario Erro: Usuario não Inseriodo do Banco de Dados, sem conexão! " + cadUsuarioLocal.id + " nome: " + cadUsuarioLocal.nome);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - ValidaDadosCliente: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service InsertUsuario Error: " + e.StackTrace);
            }
            finally
            {
                // Também quando o contrato não existe, o computador já existe ou o retorno ao chamador falha.
                conexao.fechar_conexao();
            }
        }

        // RenameDescricaoCadUsuario:
        public bool UpdateCadUusuarioBanco(int idcadcliente, string database, int idcadusuario, string assinatura, string NovaDescricao, bool habilitado)
        {
            // Changes a computer's description and enabled flag, first in the contract's database
            // and then in memory, and returns whether it succeeded. The database argument is
            // ignored in favour of the contract's own. The computer must be loaded and the
            // signature sent must equal the stored one; otherwise, or on any exception, the method
            // returns false and nothing changes.
            bool statusrenamenedToClient = false;
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadusuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadusuario && cadUsuarioServer.assinatura.Equals(assinatura))
                            {
                                // Memory changes only after the database update reports success,
                                // so a failed update leaves memory matching the database. Managers
                                // are then told through
                                // ServiceGlobal.EnviaCadUsuarioUpdateParaManager.
                                statusrenamenedToClient = UpdateCadUsuarioBanco(cadClienteContratoServer.database, idcadusuario, NovaDescricao, habilitado);
                                if (statusrenamenedToClient)
                                {
                                    cadUsuarioServer.descricao = NovaDescricao;
                                    cadUsuarioServer.habilitado = habilitado;
                                    ServiceGlobal.EnviaCadUsuarioUpdateParaManager(cadUsuarioServer, cadUsuarioServer.idcliente);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ServiceGlobal RenameDescricaoCadUsuario Erro: " + e.Message);
                ServiceGlobal.listaErrosService.Add("ServiceGlobal RenameDescricaoCadUsuario Error: " + e.Message + " trace: " + e.StackTrace);
            }
            return statusrenamenedToClient;
        }

        // Envia Comando Remoto
        public void SendComandoRemoto(int idcadcliente, string nomeUserAdm, int idCadUserManager, int idcadUserDestino, string comando, String valueStr, String valueStrAux, Int32 value2, Int32 value3)
        {
            // Forwards a remote-view command from the session's manager to a computer's
            // CallbackRemoto, the channel registered by StartUserMonitorView. Nothing goes back to
            // the sender. An unknown computer, a missing channel or a faulted one drops the
            // command silently. Only the Faulted state is filtered, so a closed channel throws and
            // ends in the catch.
            try
            {
                // Without a manager bound by StartUserManager in this same session, with the same
                // contract and manager ids, the command is discarded here.
                if (!ManagerDaSessao(idcadcliente, idCadUserManager)) return;
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUserDestino))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUserDestino];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUserDestino)
                            {
                                if (cadUsuarioServer.CallbackRemoto != null && cadUsuarioServer.CallbackRemoto.State != CommunicationState.Faulted)
                                {
                                    // nomeUserAdm is passed on as the caller sent it; the gate
                                    // checked only the ids.
                                    cadUsuarioServer.CallbackRemoto.ReceiveComandoRemoto(idCadUserManager, nomeUserAdm, idcadUserDestino, comando, valueStr, valueStrAux, value2, value3);
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Service Erro - SendComandoRemoto: " + e.Message);
                ServiceGlobal.listaErrosService.Add("Service SendComandoRemoto Error: " + e.StackTrace);
            }
        }

        // Envia Comando:
        public void SendComando(int idcadcliente, string nomeUsuarioOrigem, int idcadUserOrigem, int idcadUserDestino, string comando, String value, String value2, Int32 value3)
        {
            // Routes a manager's command by its exact string, after the same session gate as
            // SendComandoRemoto. "*get$list" asks ServiceGlobal for the computer list. The
            // utilisation, service, process and OS-user groups go to the target's callbackGlobal
            // channel. "logoffmanger$" clears a manager's stored session. Any other string goes to
            // the target's ordinary callback. Matching is exact and case-sensitive, so an
            // unrecognised spelling falls through to the last branch.
            try
            {
                if (!ManagerDaSessao(idcadcliente, idcadUserOrigem)) return;
                if (comando.Equals("*get$list"))
                {
                    if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                    {
                        CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                        if (cadClienteContratoServer != null)
                        {
                            if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadUserOrigem))
                            {
                                CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadUserOrigem];
                                if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadUserOrigem)
                                {
                                    // Only the sender's id is passed on; ServiceGlobal builds and
                                    // delivers the list for that manager.
                                    ServiceGlobal.EnviaListaCadusuario(idcadcliente, idcadUserOrigem);
                                }
                            }
                        }
                    }
                }
                else if (comando.Equals("onevieutil$")  || comando.Equals("onevieutilfull$"))
                {
                    if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                    {
                        CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                        if (cadClienteContratoServer != null)
                        {
                            if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUserDestino))
                            {
                                CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUserDestino];
                                if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUserDestino)
                                {
                                    if (cadUsuarioServer.callbackGlobal != null && cadUsuarioServer.callbackGlobal.State != CommunicationState.Faulted)
                                    {
                                        // callbackGlobal is a third channel on the computer
                                        // record, separate from callback and CallbackRemoto. The
                                        // trailing 0 fills the last parameter of
                                        // ReceiveComandoGlobal.
                                        cadUsuarioServer.callbackGlobal.ReceiveComandoGlobal(nomeUsuarioOrigem, idcadUserOrigem, comando, value, value2, value3, 0);
                                    }
                                }
                                // This lookup and the reply run even when the forward above was
                                // skipped, so the sender still gets an answer for a computer with
                                // no global channel.
                                CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadUserOrigem];
                                if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadUserOrigem)
                                {
                                    // The reply leaves right after the forward and carries
                                    // whatever utilMonitor holds at that moment, which can be
                                    // null. It is not a result of the command just sent.
                                    OperationContext.Current.GetCallbackChannel<IReceiveService>().ReceiveUtil(cadUsuarioServer.id, cadUsuarioServer.utilMonitor);
                                }
                            }

                        }
                    }
                }
                else if (
                    comando.Equals("$getServicesInfo&") ||
                    comando.Equals("$changeStartMode*Service") ||
                    comando.Equals("$start*Service") ||
                    comando.Equals("$stop*Service") ||
                    comando.Equals("$changeStartMode*Service")
                    )
                {
                    // Service queries and service control. This group, the process group and the
                    // OS-user group forward the same way and differ only in the strings they
                    // accept.
                    if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                    {
                        CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                        if (cadClienteContratoServer != null)
                        {
                            if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUserDestino))
                            {
                                CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUserDestino];
                                if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUserDestino)
                                {
                                    if (cadUsuarioServer.callbackGlobal != null && cadUsuarioServer.callbackGlobal.State != CommunicationState.Faulted)
                                    {
                                        cadUsuarioServer.callbackGlobal.ReceiveComandoGlobal(nomeUsuarioOrigem, idcadUserOrigem, comando, value, value2, value3, 0);
                                    }
                                }
                            }

                        }
                    }
                }
                else if (comando.Equals("$getProcessInfo&") || comando.Equals("$getProcessInfo&Finalize") || comando.Equals("$getProcessInfoFull"))
                {
                    // Process-information commands, forwarded unchanged to the target's global
                    // channel.
                    if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                    {
                        CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                        if (cadClienteContratoServer != null)
                        {
                            if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUserDestino))
                            {
                                CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUserDestino];
                                if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUserDestino)
                                {
                                    if (cadUsuarioServer.callbackGlobal != null && cadUsuarioServer.callbackGlobal.State != CommunicationState.Faulted)
                                    {
                                        cadUsuarioServer.callbackGlobal.ReceiveComandoGlobal(nomeUsuarioOrigem, idcadUserOrigem, comando, value, value2, value3, 0);
                                    }
                                }
                            }

                        }
                    }
                }
                else if (comando.Equals("createUserOs@One$") || comando.Equals("enabledUserOs@One$") || comando.Equals("disabledUserOs@One$") || comando.Equals("$getListaUserOs@"))
                {
                    // Commands about operating-system users on the target, forwarded the same way.
                    if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                    {
                        CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                        if (cadClienteContratoServer != null)
                        {
                            if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUserDestino))
                            {
                                CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUserDestino];
                                if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUserDestino)
                                {
                                    if (cadUsuarioServer.callbackGlobal != null && cadUsuarioServer.callbackGlobal.State != CommunicationState.Faulted)
                                    {
                                        cadUsuarioServer.callbackGlobal.ReceiveComandoGlobal(nomeUsuarioOrigem, idcadUserOrigem, comando, value, value2, value3, 0);
                                    }
                                }
                            }

                        }
                    }
                }
                else if (comando.Equals("logoffmanger$"))
                {
                    // Clears the session data of the manager named by idcadUserDestino, who need
                    // not be the sender. With the callback gone, that manager gets nothing through
                    // the stored channel until StartUserManager or SendPulsoManager registers one
                    // again. With the ssid empty, the next login sends no disconnect notice.
                    // managerSessao in the other session is not touched.
                    if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                    {
                        CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                        if (cadClienteContratoServer != null)
                        {
                            if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadUserDestino))
                            {
                                CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadUserDestino];
                                if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadUserDestino)
                                {
                                    cadUsuarioManagerServer.userManagerSsid = null;
                                    cadUsuarioManagerServer.managerrunning = null;
                                    cadUsuarioManagerServer.callback = null;
                                }
                            }

                        }
                    }
                }
                else
                {
                    // Any other command goes to the computer's ordinary callback from StartUser.
                    // Records flagged tipo_adm are skipped, so these commands reach only non-admin
                    // computers.
                    if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                    {
                        CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                        if (cadClienteContratoServer != null)
                        {
                            if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUserDestino))
                            {
                                CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUserDestino];
                                if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUserDestino && !cadUsuarioServer.tipo_adm)
                                {
                                    if (cadUsuarioServer != null && cadUsuarioServer.callback != null && cadUsuarioServer.callback.State != CommunicationState.Faulted)
                                    {
                                        cadUsuarioServer.callback.ReceiveComando(nomeUsuarioOrigem, idcadUserOrigem, idcadUserDestino, comando, value, value2, value3);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service SendComando Erro: " + e.Message);
                ServiceGlobal.listaErrosService.Add("Service SendComando Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Envia Pulso do Usuário: 
        public void SendPulso(int idcadcliente, int idcadusuario)
        {
            // Heartbeat of a computer: the service calls ReceivePulso with the computer's id on
            // the channel it registered through StartUser. No session gate applies. An unknown
            // contract or computer, or a missing or faulted channel, gives no answer.
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadusuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadusuario)
                            {
                                if (cadUsuarioServer != null && cadUsuarioServer.callback != null && cadUsuarioServer.callback.State != CommunicationState.Faulted)
                                {
                                    cadUsuarioServer.callback.ReceivePulso(cadUsuarioServer.id);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service SendPulso Erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service SendPulso Error: " + e.StackTrace);
            }
        }

        // Recebe Pulso do manager
        public void SendPulsoManager(int idcadcliente, int idcadusuarioManager, String ssidManager, string nome_usuario)
        {
            // Heartbeat of a manager. It marks the manager online and resets countPulsoManager,
            // sends the same duplicate-session notice as StartUserManager, re-registers the
            // current channel when the stored one is missing or unusable, and then echoes
            // ReceivePulsoManager. It checks no password and leaves the stored ssid unchanged, so
            // a pulse from a second session keeps triggering the notice while the names match.
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadusuarioManager))
                        {
                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadusuarioManager];
                            if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadusuarioManager)
                            {
                                // Both writes happen before any channel work, so a manager whose
                                // echo later fails is still marked online for this pulse.
                                cadUsuarioManagerServer.managerOnline = true;
                                cadUsuarioManagerServer.countPulsoManager = 0;

                                // Same rule as in StartUserManager: a stored ssid is present, it
                                // differs from the one sent, and the running name is the same.
                                // Example: with stored ssid A, each pulse from B under the same
                                // name sends the disconnect notice to the stored channel.
                                if (!String.IsNullOrEmpty(cadUsuarioManagerServer.userManagerSsid))
                                {
                                    if (ssidManager != cadUsuarioManagerServer.userManagerSsid)
                                    {
                                        if (cadUsuarioManagerServer.managerrunning == nome_usuario)
                                        {
                                            try
                                            {
                                                if (cadUsuarioManagerServer.callback != null && cadUsuarioManagerServer.callback.State != CommunicationState.Faulted)
                                                {
                                                    cadUsuarioManagerServer.callback.ReceiveComando(nome_usuario, idcadusuarioManager, idcadusuarioManager, "$useremuso@desconect", null, null, 0);
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }

                                // Verifica se callback gerado:
                                if (cadUsuarioManagerServer.callback == null || cadUsuarioManagerServer.callback != null && cadUsuarioManagerServer.callback.State != CommunicationState.Created && cadUsuarioManagerServer.callback.State != CommunicationState.Opened)
                                {
                                    // The condition above means null, or non-null and neither
                                    // Created nor Opened, because && binds tighter than ||.
                                    // Closing, Closed and Faulted channels all lead here. This try
                                    // guards only the logging of the old state.
                                    try
                                    {
                                        if (cadUsuarioManagerServer.callback != null)
                                        {
                                            ServiceGlobal.listaErrosService.Add("LogService.log SendPulsoManager cadusuarioManager.callback refeito != null: " + cadUsuarioManagerServer.id + " Nome: " + cadUsuarioManagerServer.nome + " state: " + cadUsuarioManagerServer.callback.State);
                                        }
                                        else
                                        {
                                            ServiceGlobal.listaErrosService.Add("LogService.log SendPulsoManager cadusuarioManager.callback refeito == null: " + cadUsuarioManagerServer.id + " Nome: " + cadUsuarioManagerServer.nome);
                                        }
                                    }
                                    catch { }

                                    // The stored channel becomes the one of the session sending
                                    // this pulse, so later replies and commands for this manager
                                    // go there.
                                    cadUsuarioManagerServer.callback = OperationContext.Current.GetCallbackChannel<IReceiveService>();
                                }
 

                                // Verifica se callback está ok:
                                if (cadUsuarioManagerServer.callback != null && cadUsuarioManagerServer.callback.State != CommunicationState.Faulted)
                                {
                                    try
                                    {
                                        // A failing echo is logged with the manager's id and name.
                                        // The channel stays in place, and the next pulse decides
                                        // again whether to replace it.
                                        cadUsuarioManagerServer.callback.ReceivePulsoManager(idcadcliente, idcadusuarioManager);
                                    }
                                    catch(Exception)
                                    {
                                        ServiceGlobal.listaErrosService.Add("LogService.log SendPulsoManager erro retornar Dispositio: " + cadUsuarioManagerServer.id + " Nome: " + cadUsuarioManagerServer.nome);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service SendPulsoManager Erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service SendPulsoManager Error: " + e.StackTrace);
            }
        }

        // GetListaDashboardti:
        public void GetListaDashboardti(int idcadUserDestinoAdm, int idcadcliente)
        {
            // Builds a dashboard row for each non-admin computer of the contract and sends the
            // list to the stored channel of manager idcadUserDestinoAdm, not to the caller's
            // channel. The list is built before the manager is checked, so an unknown manager or a
            // faulted channel drops the work without an answer. The contract is looked up once for
            // the rows and again for the delivery.
            List<DashboardTI> listaretDashboardTI = new List<DashboardTI>();
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        foreach (KeyValuePair<int, CadUsuarioLista> item in cadClienteContratoServer.listaUsuariosDic)
                        {
                            CadUsuarioLista cadUsuario = item.Value;
                            // Records flagged tipo_adm, and records whose idcliente differs from
                            // the contract key, are left out of the dashboard.
                            if (cadUsuario != null && cadUsuario.idcliente == idcadcliente && !cadUsuario.tipo_adm)
                            {
                                DashboardTI d = new DashboardTI();
                                d.idcadusuario = cadUsuario.id;
                                d.assinatura = cadUsuario.assinatura;
                                d.id_cadgrupo = cadUsuario.id_cadgrupo;
                                d.descricaocadusuario = cadUsuario.descricao;
                                d.statusService = cadUsuario.statusServiceGlobal;

                                // With no utilisation reading yet, the row gets empty strings and
                                // an empty list instead of nulls.
                                if (cadUsuario.utilMonitor != null)
                                {
                                    d.meminstalada = cadUsuario.utilMonitor.memoriainstalada;
                                    d.memfree = cadUsuario.utilMonitor.memoriafree;
                                    d.cpu = cadUsuario.utilMonitor.cpupercentage;
                                    d.sistemrestoreshadow = cadUsuario.utilMonitor.listaDiscoshadow;
                                }
                                else
                                {
                                    d.meminstalada = "";
                                    d.memfree = "";
                                    d.cpu = "";
                                    d.sistemrestoreshadow = new List<SistemRestoreShadow>();
                                }
                                listaretDashboardTI.Add(d);
                            }
                        }
                    }
                }

                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadUserDestinoAdm))
                        {
                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadUserDestinoAdm];
                            if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadUserDestinoAdm)
                            {
                                if (cadUsuarioManagerServer.callback != null && cadUsuarioManagerServer.callback.State != CommunicationState.Faulted)
                                {
                                    // Only the Faulted state is filtered; a closed channel throws
                                    // into the catch and the list is lost.
                                    cadUsuarioManagerServer.callback.ReturnListaDashboardti(idcadUserDestinoAdm, listaretDashboardTI);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IService Erro - GetListaDashboardti: " + e.Message);
                ServiceGlobal.listaErrosService.Add("Service GetListaDashboardti Error: " + e.StackTrace);
            }
        }

        // UpdateCadAnotacao:
        public bool UpdateCadAnotacao(int idcadcliente, string database, int idcadUsuario, CadAnotacao cadAnotacao)
        {
            // Saves a computer's notes to the contract's database, ignoring the database argument,
            // then merges them into the in-memory record. It returns true only when the database
            // update succeeded. The merge is per field: a null field in cadAnotacao leaves the
            // memory value as it was. Example: anotacao "a" with the other two fields null
            // replaces only anotacao in memory.
            bool _updated = false;
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUsuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUsuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUsuario)
                            {
                                // The database write comes first. On failure or an exception,
                                // memory keeps its old notes and the method returns false.
                                if (updateCadUsuarioAnotacao(cadClienteContratoServer.database, idcadUsuario, cadAnotacao))
                                {
                                    _updated = true;
                                    if(cadAnotacao.anotacao != null)
                                        cadUsuarioServer.cadAnotacao.anotacao = cadAnotacao.anotacao;
                                    if(cadAnotacao.anotacao_manutencao != null)
                                        cadUsuarioServer.cadAnotacao.anotacao_manutencao = cadAnotacao.anotacao_manutencao;
                                    if(cadAnotacao.anotacao_pendencias != null)
                                        cadUsuarioServer.cadAnotacao.anotacao_pendencias = cadAnotacao.anotacao_pendencias;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service Erro - UpdateCadAnotacao: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service UpdateCadAnotacao Error: " + e.StackTrace);
            }
            return _updated;
        }

        // InsertUpdateCadLembrete
        public int InsertUpdateCadLembrete(int idcadUsuario, int idcadcliente, string nomeCadusuarioManager, CadLembrete cadLembrete, bool somenteConfirmaLeitura)
        {
            // Checks that the computer is loaded, then delegates to UpdateInsertCadLembrete, which
            // repeats the checks and does the database write. Returns the reminder id from the
            // database, or 0 when a check fails, the write gives no positive id, or an exception
            // occurs.
            int idRetLembrete = 0;
            try
            {

                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUsuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUsuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUsuario)
                            {
                                 // somenteConfirmaLeitura and the manager name go to the database
                                 // layer unchanged.
                                 idRetLembrete = UpdateInsertCadLembrete(idcadUsuario, idcadcliente, nomeCadusuarioManager, cadLembrete, somenteConfirmaLeitura);

                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service InsertUpdateCadLembrete Erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service InsertUpdateCadLembrete Error: " + e.StackTrace);
            }

            return idRetLembrete;
        }

        // GetListaLembrete:
        public void GetListaLembrete(int idcadUsuario, int idcadManager, int idcadcliente)
        {
            // Reads a computer's reminders from the contract's database and delivers them, with
            // the computer id, to the stored channel of manager idcadManager. The manager is
            // fetched with the indexer before any check, so an idcadManager missing from the
            // dictionary throws; the catch logs it and no list is sent.
            try
            {

                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUsuario))
                        {

                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadManager];

                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUsuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUsuario)
                            {
                                // The database read happens before the manager check. The helper
                                // returns an empty list when its own checks or the connection
                                // fail, and that empty list is what gets sent.
                                List<CadLembrete> listaLembretes = GetListaCadLembreteBanco(idcadUsuario, idcadcliente);
                                if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadManager)
                                {
                                    if (cadUsuarioManagerServer.callback != null && cadUsuarioManagerServer.callback.State != CommunicationState.Faulted)
                                    {
                                        cadUsuarioManagerServer.callback.ReturnListaLembrete(cadUsuarioServer.id, listaLembretes);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service GetListaLembrete Erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service GetListaLembrete Error: " + e.StackTrace);
            }
        }

        // InsertUpdateCadNotas
        public int InsertUpdateCadNotas(int idcadUsuario, int idcadcliente, string nomeCadusuarioManager, CadNotas cadNotas)
        {
            // Same pattern as InsertUpdateCadLembrete, for notes: checks that the computer is
            // loaded and returns the note id from UpdateInsertCadNotas, or 0 on any failure.
            int idRetNotas = 0;
            try
            {

                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUsuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUsuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUsuario)
                            {
                                idRetNotas = UpdateInsertCadNotas(idcadUsuario, idcadcliente, nomeCadusuarioManager, cadNotas);

                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service InsertUpdateCadNotas Erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service InsertUpdateCadNotas Error: " + e.StackTrace);
            }

            return idRetNotas;
        }

        // GetListaNotas:
        public void GetListaNotas(int idcadUsuario, int idcadManager, int idcadcliente)
        {
            // Same delivery as GetListaLembrete, for notes. The list is read from the contract's
            // database and sent to manager idcadManager's stored channel. The same throw-and-log
            // path applies when the manager id is not in the dictionary.
            try
            {

                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadUsuario))
                        {

                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadManager];

                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadUsuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadUsuario)
                            {
                                // Read before the manager is checked, so a missing or faulted
                                // manager channel discards the list already fetched.
                                List<CadNotas> listaNotas = GetListaCadNotasBanco(idcadUsuario, idcadcliente);
                                if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadManager)
                                {
                                    if (cadUsuarioManagerServer.callback != null && cadUsuarioManagerServer.callback.State != CommunicationState.Faulted)
                                    {
                                        cadUsuarioManagerServer.callback.ReturnListaNotas(cadUsuarioServer.id, listaNotas);
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service GetListaNotas Erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service GetListaNotas Error: " + e.StackTrace);
            }
        }

        // InserUpdatetUsuarioManager
        public void InserUpdatetUsuarioManager(int idcadusuario, int idcadcliente, CadUsuarioManagerSemCallback cadUsuarioManager)
        {
            // Creates or edits a manager through InserUpdatetUsuarioManagerDB. The caller's
            // channel gets an answer only when a record with a positive id comes back; any failure
            // leaves the caller without one.
            try
            {
                CadUsuarioManagerSemCallback cadUsuarioManagerretorno = null;

                // Retorno da Criação do Usuário:
                cadUsuarioManagerretorno = InserUpdatetUsuarioManagerDB(idcadusuario, idcadcliente, cadUsuarioManager);
                if (cadUsuarioManagerretorno != null && cadUsuarioManagerretorno.id > 0)
                {
                    // The caller's current channel is used, not a stored one, so the answer
                    // reaches this session even if it never called StartUserManager.
                    OperationContext.Current.GetCallbackChannel<IReceiveService>().ReturnInserUpdatetUsuarioManager(cadUsuarioManagerretorno);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service InserUpdatetUsuarioManager erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service InserUpdatetUsuarioManager Error: " + e.StackTrace);
            }
        }

        // GetListaUsuarioManager
        public void GetListaUsuarioManager(int idcadusuario, int idcadcliente)
        {
            // Lists the contract's managers for a caller who is itself a loaded manager of that
            // contract. Each entry is copied into a CadUsuarioManagerSemCallback, so no callback
            // channel is serialised. Both passwords are null in the copies. An unknown contract or
            // caller sends nothing.
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadusuario];
                            if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadusuario)
                            {
                                List<CadUsuarioManagerSemCallback> listaCadUsuarioManagerSemCallback = new List<CadUsuarioManagerSemCallback>();
                                CadUsuarioManagerSemCallback cadUsuarioManagerSemCallback = new CadUsuarioManagerSemCallback();

                                foreach (KeyValuePair<int, CadUsuarioManager> item in cadClienteContratoServer.listaUsuarioManagerDic)
                                {
                                    // Entries whose idcliente differs from the contract key are
                                    // left out.
                                    if (item.Value != null && item.Value.idcliente == idcadcliente)
                                    {
                                        cadUsuarioManagerSemCallback = new CadUsuarioManagerSemCallback();
                                        cadUsuarioManagerSemCallback.id = item.Value.id;
                                        cadUsuarioManagerSemCallback.nome = item.Value.nome;
                                        // As senhas não vão na lista; a edição sem senha mantém a gravada.
                                        cadUsuarioManagerSemCallback.senha = null;
                                        cadUsuarioManagerSemCallback.idcliente = item.Value.idcliente;
                                        cadUsuarioManagerSemCallback.email_cliente = item.Value.email_cliente;
                                        cadUsuarioManagerSemCallback.senha_cliente = null;
                                        cadUsuarioManagerSemCallback.tipo_adm = item.Value.tipo_adm;
                                        cadUsuarioManagerSemCallback.habilitado = item.Value.habilitado;
                                        cadUsuarioManagerSemCallback.data_cadastro = item.Value.data_cadastro;
                                        cadUsuarioManagerSemCallback.oneview_monitor = item.Value.oneview_monitor;
                                        cadUsuarioManagerSemCallback.anotacao = item.Value.anotacao;
                                        cadUsuarioManagerSemCallback.dashboard = item.Value.dashboard;
                                        cadUsuarioManagerSemCallback.processos = item.Value.processos;
                                        cadUsuarioManagerSemCallback.servicos = item.Value.servicos;
                                        cadUsuarioManagerSemCallback.reiniciapc = item.Value.reiniciapc;
                                        cadUsuarioManagerSemCallback.desligapc = item.Value.desligapc;
                                        cadUsuarioManagerSemCallback.ti = item.Value.ti;
                                        cadUsuarioManagerSemCallback.explorerremoto = item.Value.explorerremoto;
                                        cadUsuarioManagerSemCallback.logonfalhaevento = item.Value.logonfalhaevento;
                                        cadUsuarioManagerSemCallback.database = item.Value.database;
                                        listaCadUsuarioManagerSemCallback.Add(cadUsuarioManagerSemCallback);
                                    }
                                }
                                // The answer goes to the current caller's channel rather than the
                                // stored manager channel.
                                OperationContext.Current.GetCallbackChannel<IReceiveService>().ReturnGetListaUsuarioManager(listaCadUsuarioManagerSemCallback);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service GetListaUsuarioManager erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service GetListaUsuarioManager Error: " + e.StackTrace);
            }
        }

        // InsertCadGrupo
        public void InsertCadGrupo(int idcadusuario, int idcadcliente, CadGrupo cadGrupo)
        {
            // Creates a group: tipoInsert true makes the shared helper insert. The caller gets an
            // answer only for a positive id; otherwise nothing is sent.
            try
            {
                CadGrupo cadGrupoRetorno = null;

                // Retorno da Criação do grupo 
                cadGrupoRetorno = InserUpdatetCadGrupoDb(idcadusuario, idcadcliente, cadGrupo, true);
                if (cadGrupoRetorno != null && cadGrupoRetorno.id > 0)
                {
                    OperationContext.Current.GetCallbackChannel<IReceiveService>().ReturnInsertGrupo(cadGrupoRetorno);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service InserUpdatetUsuarioManager erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service InserUpdatetUsuarioManager Error: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Same as InsertCadGrupo with tipoInsert false, so the helper updates the group, and the
        /// answer goes through ReturnUpdateGrupo.
        /// </summary>
        public void UpdateCadGrupo(int idcadusuario, int idcadcliente, CadGrupo cadGrupo)
        {
            try
            {
                CadGrupo cadGrupoRetorno = null;

                cadGrupoRetorno = InserUpdatetCadGrupoDb(idcadusuario, idcadcliente, cadGrupo, false);
                if (cadGrupoRetorno != null && cadGrupoRetorno.id > 0)
                {
                    OperationContext.Current.GetCallbackChannel<IReceiveService>().ReturnUpdateGrupo(cadGrupoRetorno);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service InserUpdatetUsuarioManager erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service InserUpdatetUsuarioManager Error: " + e.StackTrace);
            }
        }

        // UpdateComputadorGrupo
        public void UpdateComputadorGrupo(int idcadusuario, int idcadcliente, List<CadUsuarioServer> listaCadUsuarioServer)
        {
            // Moves computers between groups through UpdateComputadorGrupoDB, which also updates
            // memory. Any non-null result, including an empty list, is sent back; null means a
            // failed check or an error, and nothing is sent.
            try
            {
                List<CadUsuarioServer> listaCadUsuarioServerRetorno  = null;

                listaCadUsuarioServerRetorno = UpdateComputadorGrupoDB(idcadusuario, idcadcliente, listaCadUsuarioServer);
                if (listaCadUsuarioServerRetorno != null)
                {
                    OperationContext.Current.GetCallbackChannel<IReceiveService>().ReturnUpdateComputadorGrupo(listaCadUsuarioServerRetorno);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service UpdateComputadorGrupo erro: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service UpdateComputadorGrupo Error: " + e.StackTrace);
            }
        }

        // GetListaCadGrupo
        public void GetListaCadGrupo(int idcadusuario, int idcadcliente)
        {
            // Sends the contract's groups to the caller after checking that the caller is a loaded
            // manager of the contract. The helper returns an empty list rather than null when its
            // own checks or the connection fail, so the caller then gets an empty list.
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadusuario];
                            if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadusuario)
                            {
                                List<CadGrupo> listaGrupos = GetListaCadGrupoBanco(idcadusuario, idcadcliente);

                                OperationContext.Current.GetCallbackChannel<IReceiveService>().ReturnGetListaCadGrupo(listaGrupos);

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service GetListaCadGrupo erro: " + e.Message + " trace: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service GetListaCadGrupo Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // GetNumeroEventosLogonFalha
        public void GetNumeroEventosLogonFalha(int idcadcliente, int idcadUserManager)
        {
            // Reports, for a loaded manager, every computer of the contract with at least one
            // failed-logon event. It also checks that the contract's own id equals the key it is
            // stored under. Before replying, it replaces the manager's stored channel with the
            // caller's, so this call also re-registers the manager's callback.
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null && cadClienteContratoServer.id == idcadcliente)
                    {
                        if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadUserManager))
                        {
                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadUserManager];
                            if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadUserManager)
                            {
                                List<CadFalhaEventoLogon> lista = new List<CadFalhaEventoLogon>();

                                foreach (KeyValuePair<int, CadUsuarioLista> item in cadClienteContratoServer.listaUsuariosDic)
                                {
                                    CadUsuarioLista cadUsuarioServer = item.Value;
                                    if (cadUsuarioServer != null && cadUsuarioServer.idcliente == idcadcliente)
                                    {
                                        // Computers with a count of 0 are left out, so an empty
                                        // list means no failures are recorded in memory.
                                        if (cadUsuarioServer.numeroEventosLogonFalha > 0)
                                        {
                                            lista.Add(new CadFalhaEventoLogon { idCadUsuario = cadUsuarioServer.id, numeroEventosLogonFalha = cadUsuarioServer.numeroEventosLogonFalha });
                                        }
                                    }
                                }

                                // Renova o canal de comunicação
                                cadUsuarioManagerServer.callback = OperationContext.Current.GetCallbackChannel<IReceiveService>();

                                // The reply goes through the channel just stored, with no state
                                // check; a failure ends in the catch.
                                cadUsuarioManagerServer.callback.ReceiveNumeroEventosLogonFalha(cadUsuarioManagerServer.id, lista);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service GetNumeroEventosLogonFalha erro: " + e.Message + " trace: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service GetNumeroEventosLogonFalha Error: " + e.Message + " trace: " + e.StackTrace);
            }
        }

        // updateCadUsuarioAnotacao:
        private bool updateCadUsuarioAnotacao(string database, int idcadusuario, CadAnotacao cadAnotacao)
        {
            // Writes one computer's notes to the given database. Returns false without writing for
            // an id of 0 or less, and also for a failed connection or any exception; otherwise it
            // returns the database layer's result. The connection is closed only on the path where
            // it opened.
            bool _updated = false;
            try
            {
                ConexaoBanco conexao = new ConexaoBanco();
                bool blConexao = conexao.conecta(database);
                if (blConexao)
                {
                    if (idcadusuario > 0)
                    {
                        _updated = conexao.UpdateCadUusuarioAnotacao(idcadusuario, cadAnotacao);
                    }
                    if (conexao != null) conexao.fechar_conexao();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - UpdateCadUsuarioAnotacao: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service updateCadUsuarioAnotacao Error: " + e.StackTrace);
                return false;
            }
            return _updated;
        }

        // Valida os dados do usuário no banco de dados:
        private  CadUsuarioManager ValidaDadosUsuarioBancoAdm(string nome_usuario, string senha, string email_cliente, string senha_cliente)
        {
            // Validates a manager against two databases. A fixed central database checks the
            // client e-mail and password and yields the contract with its database name. That
            // client database then checks the manager's name and password. The result carries the
            // contract's database name and is rejected when its client id differs from the
            // contract's. Example: contract id 3 with a manager whose idcliente is 5 gives null.
            CadClienteContrato cadClienteContratoServer = null;
            CadUsuarioManager cadUsuarioManager = null;
            try
            {
                ConexaoBanco conexao = new ConexaoBanco();
                bool blConexao = conexao.conecta("miviTro");
                if (blConexao)
                {
                    cadClienteContratoServer = conexao.ValidaClienteManager(email_cliente, senha_cliente);
                    if (conexao != null) conexao.fechar_conexao();
                }

                // With no contract, or an empty database name, the client database is not opened
                // and the method returns null.
                if (cadClienteContratoServer != null && !String.IsNullOrEmpty(cadClienteContratoServer.database))
                {
                    ConexaoBanco conexaocliente = new ConexaoBanco();
                    bool blConexaocliente = conexaocliente.conecta(cadClienteContratoServer.database);
                    if (blConexaocliente)
                    {
                        cadUsuarioManager = conexaocliente.ValidaUsuarioManager(nome_usuario, senha, email_cliente, senha_cliente);
                        if (conexaocliente != null) conexaocliente.fechar_conexao();
                    }

                    if (cadClienteContratoServer != null && cadUsuarioManager != null)
                    {
                        cadUsuarioManager.database = cadClienteContratoServer.database;
                        // This check runs after the database name is set; a mismatch discards the
                        // whole record.
                        if (cadClienteContratoServer.id != cadUsuarioManager.idcliente)
                        {
                            cadUsuarioManager = null;
                        }
                    }
                }
                else
                {
                    cadUsuarioManager = null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - ValidaDadosUsuarioBancoAdm: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service ValidaDadosUsuarioBancoAdm Error: " + e.StackTrace);
            }
            return cadUsuarioManager;
        }

        // Valida os dados do usuário no banco de dados:
        private  CadUsuarioServer ValidaDadosUsuarioBanco(string database, int idcadusuario, string assinatura, string senha, int idcadcliente, string email_cliente, bool adm)
        {
            // Looks a computer up in the given database by id, signature, password and client
            // data. Returns null when the connection fails, the database finds nothing, or an
            // exception occurs. The connection is closed only after a successful open.
            CadUsuarioServer cadUsuarioServer = null;
            try
            {
                ConexaoBanco conexao = new ConexaoBanco();
                bool blConexao = conexao.conecta(database);
                if (blConexao)
                {
                    cadUsuarioServer = conexao.ValidaUsuario(idcadusuario, assinatura, senha, idcadcliente, email_cliente);
                    if (conexao != null) conexao.fechar_conexao();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - ValidaDadosUsuarioBanco: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service ValidaDadosUsuarioBanco Error: " + e.StackTrace);
            }
            return cadUsuarioServer;
        }

        // InserUpdatetUsuarioManager:
        private CadUsuarioManagerSemCallback InserUpdatetUsuarioManagerDB(int idcadusuario, int idcadcliente, CadUsuarioManagerSemCallback cadUsuarioManager)
        {
            // Creates or edits a manager in the contract's database on behalf of the loaded
            // manager idcadusuario, then mirrors the result in memory. The acting manager's
            // tipo_adm goes to the database layer with the record. The returned id decides the
            // memory step: a new id adds an entry, and an existing id has its password, flags and
            // permissions overwritten in place. Returns the database result with its database name
            // set, or null.
            CadUsuarioManagerSemCallback cadUsuarioManagerRetorno = null;
            try
            {

                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadusuario];
                            if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadusuario && cadUsuarioManagerServer.idcliente == idcadcliente)
                            {
                                ConexaoBanco conexao = new ConexaoBanco();
                                bool blConexao = conexao.conecta(cadClienteContratoServer.database);
                                if (blConexao)
                                {
                                    cadUsuarioManagerRetorno = conexao.InsertUpdateCadUsuarioManager(cadUsuarioManagerServer.tipo_adm, cadUsuarioManager);
                                    if (cadUsuarioManagerRetorno != null)
                                    {
                                        cadUsuarioManagerRetorno.database = cadClienteContratoServer.database;
                                        // Whether to insert or update is decided by comparing the
                                        // returned id with memory, not by anything in the input
                                        // record.
                                        if (!cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(cadUsuarioManagerRetorno.id))
                                        {
                                            // A returned record for another client id is not added
                                            // to memory, but it is still returned and sent to the
                                            // caller.
                                            if (cadClienteContratoServer.id == cadUsuarioManagerRetorno.idcliente)
                                            {
                                                CadUsuarioManager novocad = new CadUsuarioManager();
                                                novocad.id = cadUsuarioManagerRetorno.id;
                                                novocad.nome = cadUsuarioManagerRetorno.nome;
                                                novocad.senha = cadUsuarioManagerRetorno.senha;
                                                novocad.idcliente = cadUsuarioManagerRetorno.idcliente;
                                                novocad.email_cliente = cadUsuarioManagerRetorno.email_cliente;
                                                novocad.senha_cliente = cadUsuarioManagerRetorno.senha_cliente;
                                                novocad.tipo_adm = cadUsuarioManagerRetorno.tipo_adm;
                                                novocad.habilitado = cadUsuarioManagerRetorno.habilitado;
                                                // The registration time comes from the server's
                                                // local clock in month/day/year 24-hour form, not
                                                // from the database.
                                                novocad.data_cadastro = System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                                                novocad.oneview_monitor = cadUsuarioManagerRetorno.oneview_monitor;
                                                novocad.anotacao = cadUsuarioManagerRetorno.anotacao;
                                                novocad.dashboard = cadUsuarioManagerRetorno.dashboard;
                                                novocad.processos = cadUsuarioManagerRetorno.processos;
                                                novocad.servicos = cadUsuarioManagerRetorno.servicos;
                                                novocad.reiniciapc = cadUsuarioManagerRetorno.reiniciapc;
                                                novocad.desligapc = cadUsuarioManagerRetorno.desligapc;
                                                novocad.ti = cadUsuarioManagerRetorno.ti;
                                                novocad.explorerremoto = cadUsuarioManagerRetorno.explorerremoto;
                                                novocad.logonfalhaevento = cadUsuarioManagerRetorno.logonfalhaevento;
                                                novocad.database = cadClienteContratoServer.database;
                                                // Cópia com o novo item: quem percorre a lista atual não a vê mudar.
                                                lock (cadClienteContratoServer) cadClienteContratoServer.listaUsuarioManagerDic = new Dictionary<int, CadUsuarioManager>(cadClienteContratoServer.listaUsuarioManagerDic) { { cadUsuarioManagerRetorno.id, novocad } };
                                            }
                                        }
                                        else
                                        {
                                            // The update walks the dictionary and stops at the
                                            // first entry with the same id and client id. Only the
                                            // password, admin and enabled flags and the permission
                                            // flags are copied; name and e-mail stay as they were.
                                            foreach (KeyValuePair<int, CadUsuarioManager> item in cadClienteContratoServer.listaUsuarioManagerDic)
                                            {
                                                CadUsuarioManager cadUsuarioManagerEditado = item.Value;
                                                if (cadUsuarioManagerEditado != null && cadUsuarioManagerEditado.id == cadUsuarioManagerRetorno.id && cadUsuarioManagerEditado.idcliente == cadUsuarioManagerRetorno.idcliente)
                                                {
                                                    cadUsuarioManagerEditado.senha = cadUsuarioManagerRetorno.senha;
                                                    cadUsuarioManagerEditado.tipo_adm = cadUsuarioManagerRetorno.tipo_adm;
                                                    cadUsuarioManagerEditado.habilitado = cadUsuarioManagerRetorno.habilitado;
                                                    cadUsuarioManagerEditado.oneview_monitor = cadUsuarioManagerRetorno.oneview_monitor;
                                                    cadUsuarioManagerEditado.anotacao = cadUsuarioManagerRetorno.anotacao;
                                                    cadUsuarioManagerEditado.dashboard = cadUsuarioManagerRetorno.dashboard;
                                                    cadUsuarioManagerEditado.processos = cadUsuarioManagerRetorno.processos;
                                                    cadUsuarioManagerEditado.servicos = cadUsuarioManagerRetorno.servicos;
                                                    cadUsuarioManagerEditado.reiniciapc = cadUsuarioManagerRetorno.reiniciapc;
                                                    cadUsuarioManagerEditado.desligapc = cadUsuarioManagerRetorno.desligapc;
                                                    cadUsuarioManagerEditado.ti = cadUsuarioManagerRetorno.ti;
                                                    cadUsuarioManagerEditado.explorerremoto = cadUsuarioManagerRetorno.explorerremoto;
                                                    cadUsuarioManagerEditado.logonfalhaevento = cadUsuarioManagerRetorno.logonfalhaevento;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (conexao != null) conexao.fechar_conexao();
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - InserUpdatetUsuarioManagerDB: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service InserUpdatetUsuarioManagerDB Error: " + e.StackTrace);
            }

            return cadUsuarioManagerRetorno;
        }
        
        // UpdateInsertCadLembrete
        private int UpdateInsertCadLembrete(int idcadusuario, int idcadcliente, string nomeCadusuarioManager, CadLembrete cadLembrete, bool somenteConfirmaLeitura)
        {
            // Writes a reminder to the contract's database for a loaded computer of this contract,
            // passing the manager name, the read-confirmation flag and the database name. Returns
            // the id from the database when it is positive, otherwise 0.
            int idCadLembreteret = 0;
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadusuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadusuario && cadUsuarioServer.idcliente == idcadcliente)
                            {
                                ConexaoBanco conexao = new ConexaoBanco();
                                bool blConexao = conexao.conecta(cadClienteContratoServer.database);
                                if (blConexao)
                                {
                                    CadLembrete cadLembreteRetorno = conexao.InsertUpdateCadLembrete(cadLembrete, nomeCadusuarioManager, somenteConfirmaLeitura, cadClienteContratoServer.database);

                                    if (cadLembreteRetorno != null && cadLembreteRetorno.id > 0)
                                    {
                                         idCadLembreteret = cadLembreteRetorno.id;
                                    }

                                    if (conexao != null) conexao.fechar_conexao();
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service UpdateInsertCadLembrete: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service UpdateInsertCadLembrete Erro: " + e.StackTrace);
            }
            return idCadLembreteret;
        }

        // GetListaCadLembreteBanco:
        private  List<CadLembrete> GetListaCadLembreteBanco(int idcadusuario, int idcadcliente)
        {
            // Starts with an empty list, so failed checks or a failed connection return an empty
            // list. A list from the database layer is returned as it is. Errors here go to
            // listaErrosServiceGlobal, not listaErrosService.
            List<CadLembrete> listaCadLembrete = new List<CadLembrete>();
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadusuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadusuario && cadUsuarioServer.idcliente == idcadcliente)
                            {
                                ConexaoBanco conexao = new ConexaoBanco();
                                bool blConexao = conexao.conecta(cadClienteContratoServer.database);
                                if (blConexao)
                                {
                                    listaCadLembrete = conexao.GetListaCadLembrete(idcadusuario);
                                    if (conexao != null) conexao.fechar_conexao();
                                }

                            }
                        }
                    }
                }


            }
            catch (Exception e)
            {
                Console.WriteLine("Service GetListaCadLembreteBanco: " + e.Message);
                ServiceGlobal.listaErrosServiceGlobal.Add("Service GetListaCadLembreteBanco Error: " + e.StackTrace);
            }
            return listaCadLembrete;
        }

        // UpdateInsertCadNotas
        private int UpdateInsertCadNotas(int idcadusuario, int idcadcliente, string nomeCadusuarioManager, CadNotas cadNotas)
        {
            // Same as UpdateInsertCadLembrete, for notes: writes through the contract's database
            // and returns the positive id or 0.
            int idCadNotasret = 0;
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadusuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadusuario && cadUsuarioServer.idcliente == idcadcliente)
                            {
                                ConexaoBanco conexao = new ConexaoBanco();
                                bool blConexao = conexao.conecta(cadClienteContratoServer.database);
                                if (blConexao)
                                {
                                    CadNotas cadNotasRetorno = conexao.InsertUpdateCadNotas(cadNotas, nomeCadusuarioManager, cadClienteContratoServer.database);

                                    if (cadNotasRetorno != null && cadNotasRetorno.id > 0)
                                    {
                                        idCadNotasret = cadNotasRetorno.id;
                                    }

                                    if (conexao != null) conexao.fechar_conexao();
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service UpdateInsertCadNotas: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service UpdateInsertCadNotas Erro: " + e.StackTrace);
            }
            return idCadNotasret;
        }

        // GetListaCadNotasBanco:
        private List<CadNotas> GetListaCadNotasBanco(int idcadusuario, int idcadcliente)
        {
            // Same as GetListaCadLembreteBanco, for notes, with the same empty-list default and
            // the same error list.
            List<CadNotas> listaCadNotas = new List<CadNotas>();
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioLista cadUsuarioServer = cadClienteContratoServer.listaUsuariosDic[idcadusuario];
                            if (cadUsuarioServer != null && cadUsuarioServer.id == idcadusuario && cadUsuarioServer.idcliente == idcadcliente)
                            {
                                ConexaoBanco conexao = new ConexaoBanco();
                                bool blConexao = conexao.conecta(cadClienteContratoServer.database);
                                if (blConexao)
                                {
                                    listaCadNotas = conexao.GetListaCadNotas(idcadusuario);
                                    if (conexao != null) conexao.fechar_conexao();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service GetListaCadNotasBanco: " + e.Message);
                ServiceGlobal.listaErrosServiceGlobal.Add("Service GetListaCadNotasBanco Error: " + e.StackTrace);
            }
            return listaCadNotas;
        }

        // InserUpdatetCadGrupoDB:
        private CadGrupo InserUpdatetCadGrupoDb(int idcadusuario, int idcadcliente, CadGrupo cadGrupo, bool tipoInsert)
        {
            // Inserts when tipoInsert is true and updates otherwise, passing the acting manager's
            // name to the database layer. The manager must be loaded in the contract with a
            // matching client id. Returns the database result, or null.
            CadGrupo cadGrupoRetorno = null;
            try
            {

                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadusuario];
                            if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadusuario && cadUsuarioManagerServer.idcliente == idcadcliente)
                            {
                                ConexaoBanco conexao = new ConexaoBanco();
                                bool blConexao = conexao.conecta(cadClienteContratoServer.database);
                                if (blConexao)
                                {
                                    cadGrupoRetorno = conexao.InsertUpdateCadGrupo(cadGrupo, cadUsuarioManagerServer.nome, tipoInsert);
                                    if (conexao != null) conexao.fechar_conexao();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - InserUpdatetCadGrupoDb: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service InserUpdatetCadGrupoDb Erro: " + e.StackTrace);
            }
            return cadGrupoRetorno;
        }

        // GetListaCadGrupoBanco:
        private List<CadGrupo> GetListaCadGrupoBanco(int idcadusuario, int idcadcliente)
        {
            // The manager id only gates the call. GetListaCadGrupoDB takes no argument, so the
            // list is whatever the contract's database returns. The list is empty on a failed
            // check or connection.
            List<CadGrupo> listaGrupos = new List<CadGrupo>();
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadusuario];
                            if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadusuario && cadUsuarioManagerServer.idcliente == idcadcliente)
                            {
                                ConexaoBanco conexao = new ConexaoBanco();
                                bool blConexao = conexao.conecta(cadClienteContratoServer.database);
                                if (blConexao)
                                {
                                    listaGrupos = conexao.GetListaCadGrupoDB();
                                    if (conexao != null) conexao.fechar_conexao();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - GetListaCadGrupoBanco: " + e.Message);
                ServiceGlobal.listaErrosServiceGlobal.Add("Service GetListaCadGrupoBanco Error: " + e.StackTrace);
            }
            return listaGrupos;
        }

        // UpdateComputadorGrupoDB:
        private List<CadUsuarioServer> UpdateComputadorGrupoDB(int idcadusuario, int idcadcliente, List<CadUsuarioServer> listaCadUsuarioServer)
        {
            // Sends the group changes to the contract's database with the acting manager's name,
            // then copies each returned group id into the matching in-memory computer. Returned
            // computers not loaded in memory are skipped. A null result from the database layer
            // makes the loop throw; the catch logs it and the method returns null.
            List<CadUsuarioServer> listaCadUsuarioServerRetorno = null;
            try
            {
                if (ServiceGlobal.listClienteContrato.ContainsKey(idcadcliente))
                {
                    CadClienteContrato cadClienteContratoServer = ServiceGlobal.listClienteContrato[idcadcliente];
                    if (cadClienteContratoServer != null)
                    {
                        if (cadClienteContratoServer.listaUsuarioManagerDic.ContainsKey(idcadusuario))
                        {
                            CadUsuarioManager cadUsuarioManagerServer = cadClienteContratoServer.listaUsuarioManagerDic[idcadusuario];
                            if (cadUsuarioManagerServer != null && cadUsuarioManagerServer.id == idcadusuario && cadUsuarioManagerServer.idcliente == idcadcliente)
                            {
                                ConexaoBanco conexao = new ConexaoBanco();
                                bool blConexao = conexao.conecta(cadClienteContratoServer.database);
                                if (blConexao)
                                {
                                    listaCadUsuarioServerRetorno = conexao.UpdateComputadorGrupoDB(idcadcliente, cadUsuarioManagerServer.nome, listaCadUsuarioServer);
                                    foreach(CadUsuarioServer cadUsuarioServer in listaCadUsuarioServerRetorno)
                                    {
                                        if (cadClienteContratoServer.listaUsuariosDic.ContainsKey(cadUsuarioServer.id))
                                        {
                                            CadUsuarioLista cadUsuario = cadClienteContratoServer.listaUsuariosDic[cadUsuarioServer.id];
                                            if(cadUsuario != null && cadUsuario.id == cadUsuarioServer.id)
                                            {
                                                // Only ids that changed are written, and the
                                                // returned records are the source, not the list the
                                                // caller sent.
                                                if(cadUsuario.id_cadgrupo != cadUsuarioServer.id_cadgrupo)
                                                {
                                                    cadUsuario.id_cadgrupo = cadUsuarioServer.id_cadgrupo;
                                                }
                                            }
                                        }
                                    }
                                    if (conexao != null) conexao.fechar_conexao();
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Service - InserUpdatetCadGrupoDb: " + e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service InserUpdatetCadGrupoDb Erro: " + e.StackTrace);
            }
            return listaCadUsuarioServerRetorno;
        }

        // UpdateCadUsuarioBanco:
        private bool UpdateCadUsuarioBanco(string database, int idcadusuario, string NovaDescricao, bool habilitado)
        {
            // Updates one computer's description and enabled flag in the given database. Returns
            // false for an id of 0 or less, a failed connection or an exception; otherwise it
            // returns the database layer's result.
            bool cadUsuarioUpdated = false;
            try
            {
                ConexaoBanco conexao = new ConexaoBanco();
                bool blConexao = conexao.conecta(database);
                if (blConexao)
                {
                    if (idcadusuario > 0)
                        cadUsuarioUpdated = conexao.UpdateCadUsuario(idcadusuario, NovaDescricao, habilitado);
                    if (conexao != null) conexao.fechar_conexao();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Service - RenameCadUsuarioDescricao: " + e.Message +" trace: "+e.StackTrace);
                ServiceGlobal.listaErrosService.Add("Service RenameCadUsuarioDescricao Error: " + e.Message + " trace: " + e.StackTrace);
                return false;
            }
            return cadUsuarioUpdated;
        }
        #endregion
    }
}
