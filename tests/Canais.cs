/*
 * Plumbing for tests that use real duplex WCF clients. Retornos implements the three callback
 * contracts and records every callback as a name and its arguments in one locked list, from which
 * tests take records with Espera, waiting up to a timeout. Canais starts the server once, on first
 * use, and opens channels to addresses read from app settings. Sessao logs in a manager and an
 * agent with the seeded accounts, runs queries on the seeded database and reads the server's
 * in-process state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using PrisaZa;

namespace Tests
{
    // Retornos recebidos por um cliente WCF de teste (manager, agente ou visualizador).
    public class Retornos : IReceiveService, IReceiveServiceGlobal, IReceiveIServiceMonitorView
    {
        /// <summary>
        /// Filled by WCF callback threads and drained by the test thread; every access holds this
        /// list's lock.
        /// </summary>
        private readonly List<KeyValuePair<string, object[]>> chamadas = new List<KeyValuePair<string, object[]>>();

        private void R(string nome, params object[] args)
        {
            // PulseAll wakes every waiting Espera so each one rescans for its own name.
            lock (chamadas) { chamadas.Add(new KeyValuePair<string, object[]>(nome, args)); Monitor.PulseAll(chamadas); }
        }

        // Tira o primeiro retorno com esse nome, esperando até ms; null se não chegar.
        public object[] Espera(string nome, int ms = 5000)
        {
            DateTime fim = DateTime.Now.AddMilliseconds(ms);
            lock (chamadas)
            {
                while (true)
                {
                    // Takes and removes the earliest record with that name, so two identical
                    // callbacks need two calls; records under other names stay.
                    int i = chamadas.FindIndex(c => c.Key == nome);
                    if (i >= 0) { object[] args = chamadas[i].Value; chamadas.RemoveAt(i); return args; }
                    int resta = (int)(fim - DateTime.Now).TotalMilliseconds;
                    // Monitor.Wait releases the lock while waiting. Null comes back only once the
                    // deadline has passed; a wake for another name loops to rescan with less time
                    // left, e.g. with ms 5000 a pulse at 1 s leaves about 4 s.
                    if (resta <= 0 || !Monitor.Wait(chamadas, resta) && DateTime.Now >= fim) return null;
                }
            }
        }

        /// <summary>
        /// Always waits the default 5000 ms, throws TimeoutException naming the callback if none
        /// arrives, then casts the argument at indice.
        /// </summary>
        public T Espera<T>(string nome, int indice = 0) => (T)(Espera(nome) ?? throw new TimeoutException(nome))[indice];

        public void ValidaDadosClienteReturn(CadClienteContrato c) => R("ValidaDadosClienteReturn", c);
        public void StartValidaUserADMReturn(CadUsuarioManager m) => R("StartValidaUserADMReturn", m);
        public void InsertUsuarioReturn(CadUsuarioServer u) => R("InsertUsuarioReturn", u);
        public void ReceiveComando(string n, int o, int d, string c, string v, string v2, int v3) => R("ReceiveComando", n, o, d, c, v, v2, v3);
        /// <summary>
        /// ReceivePulso and ReceiveUtil appear in more than one contract, so explicit
        /// implementations record them under distinct names (ReceivePulso, ReceivePulsoGlobal,
        /// ReceivePulsoView) that show which channel they came on.
        /// </summary>
        void IReceiveService.ReceivePulso(int id) => R("ReceivePulso", id);
        public void ReceivePulsoManager(int c, int m) => R("ReceivePulsoManager", c, m);
        void IReceiveService.ReceiveUtil(int id, Util u) => R("ReceiveUtil", id, u);
        public void ReceiveCadUsuarioUpdate(CadUsuarioServer u) => R("ReceiveCadUsuarioUpdate", u);
        public void ReceiveListaTodosUsersReturn(List<CadUsuarioServer> l) => R("ReceiveListaTodosUsersReturn", l);
        public void ReturnListaDashboardti(int id, List<DashboardTI> l) => R("ReturnListaDashboardti", id, l);
        public void ReturnListaLembrete(int id, List<CadLembrete> l) => R("ReturnListaLembrete", id, l);
        public void ReturnListaNotas(int id, List<CadNotas> l) => R("ReturnListaNotas", id, l);
        public void ReturnInserUpdatetUsuarioManager(CadUsuarioManagerSemCallback m) => R("ReturnInserUpdatetUsuarioManager", m);
        public void ReturnGetListaUsuarioManager(List<CadUsuarioManagerSemCallback> l) => R("ReturnGetListaUsuarioManager", l);
        public void ReturnInsertGrupo(CadGrupo g) => R("ReturnInsertGrupo", g);
        public void ReturnUpdateGrupo(CadGrupo g) => R("ReturnUpdateGrupo", g);
        public void ReturnUpdateComputadorGrupo(List<CadUsuarioServer> l) => R("ReturnUpdateComputadorGrupo", l);
        public void ReturnGetListaCadGrupo(List<CadGrupo> l) => R("ReturnGetListaCadGrupo", l);
        public void ReceiveNumeroEventosLogonFalha(int id, List<CadFalhaEventoLogon> l) => R("ReceiveNumeroEventosLogonFalha", id, l);
        public void ReturnListaProcessoInformationIndividual(int id, List<ProcessUtil> l) => R("ReturnListaProcessoInformationIndividual", id, l);
        public void ReturnListaServicesIndividual(int id, List<ServicesUtil> l) => R("ReturnListaServicesIndividual", id, l);
        public void ReceiveListaEventosLogonFalha(int c, int e, int d, List<EventoLogonFalha> l) => R("ReceiveListaEventosLogonFalha", c, e, d, l);
        public void ReceiveListaUsuarioSistemOperacional(int c, int e, int d, List<UsuarioSistemOperacional> l) => R("ReceiveListaUsuarioSistemOperacional", c, e, d, l);

        public void ReceiveLogin(int id, int c) => R("ReceiveLogin", id, c);
        void IReceiveServiceGlobal.ReceivePulso(int id) => R("ReceivePulsoGlobal", id);
        public void ReceiveComandoGlobal(string n, int d, string c, string v, string va, int v2, int v3) => R("ReceiveComandoGlobal", n, d, c, v, va, v2, v3);
        /// <summary>
        /// Another ReceiveComando overload, with six parameters; it is recorded as
        /// ReceiveComandoAgente so it stays apart from the seven-parameter one.
        /// </summary>
        public void ReceiveComando(string n, int d, string c, string v, int v2, int v3) => R("ReceiveComandoAgente", n, d, c, v, v2, v3);
        public void ReceiveCheckUpdateSistema(int id, CadFileUpdate f, bool ultimo) => R("ReceiveCheckUpdateSistema", id, f, ultimo);
        public void ReceiveImgScreen(int id, string f, byte[] i) => R("ReceiveImgScreen", id, f, i);
        public void ReceiveScreenRemotoSync(ClassResolucao c, int id) => R("ReceiveScreenRemotoSync", c, id);
        void IReceiveServiceGlobal.ReceiveUtil(int id, Util u) => R("ReceiveUtilGlobal", id, u);
        public void SendListaCliente(List<CadUsuarioServer> l) => R("SendListaCliente", l);

        public void ReceiveMonitorHostInfo(int id, List<Monitores> l) => R("ReceiveMonitorHostInfo", id, l);
        void IReceiveIServiceMonitorView.ReceivePulso(int id) => R("ReceivePulsoView", id);
        public void ReceiveComandoRemoto(int m, string n, int d, string c, string v, string va, int v2, int v3) => R("ReceiveComandoRemoto", m, n, d, c, v, va, v2, v3);
        public void ReceiveScreenPrintScreenManual(ClassResolucao c, int id) => R("ReceiveScreenPrintScreenManual", c, id);
        public void ReceiveText(int id, byte[] b) => R("ReceiveText", id, b);
        public void ReceiveImage(int id, byte[] b) => R("ReceiveImage", id, b);
    }

    // Clientes duplex reais contra o servidor aberto como PrisaZa.exe o abre.
    public static class Canais
    {
        /// <summary>
        /// IniciaServidor runs at most once per test process, on the first Abre; Lazy's default
        /// mode is thread-safe, and if the start throws, every later Abre rethrows the same
        /// exception.
        /// </summary>
        private static readonly Lazy<bool> servidor = new Lazy<bool>(() => { Program.IniciaServidor(); return true; });

        public static T Abre<T>(Retornos retornos, string chave)
        {
            _ = servidor.Value;
            // The address comes from appSettings under chave, the binding is the server's own, and
            // callbacks for this channel go to the given Retornos.
            return new DuplexChannelFactory<T>(new InstanceContext(retornos), Program.CriaBinding(), new EndpointAddress(ConfigurationManager.AppSettings[chave])).CreateChannel();
        }
    }
}

namespace Tests
{
    // Logins da semente (PrisaZa/banco/miviTro.sql).
    public static class Sessao
    {
        public const string Email = "contato@cliente-um.example", SenhaContrato = "senha-contrato", Banco = "mivitro_cliente1";
        /// <summary>
        /// Pc is the user id of the agent login and the key Pc100 reads with.
        /// </summary>
        public const int Contrato = 1, Admin = 1, Pc = 100;
        public const string AssinaturaPc = "assinatura-pc-exemplo", SenhaPc = "senha-pc";

        public static IService Manager(Retornos r, string ssid = "ssid-teste")
        {
            IService service = Canais.Abre<IService>(r, "enderecoService");
            // The result is not checked here; callers wait on Retornos for whatever the server
            // sends back.
            service.StartUserManager(Admin, "admin", "senha-admin", Contrato, Email, SenhaContrato, ssid);
            return service;
        }

        public static IServiceGlobal Agente(Retornos r, string versao = "1.0.0")
        {
            IServiceGlobal global = Canais.Abre<IServiceGlobal>(r, "enderecoServiceGlobal");
            // Logs in as the seeded PC with its signature; versao lets a test present another
            // agent version.
            global.StartUser(Contrato, Pc, AssinaturaPc, versao, true, "teste");
            return global;
        }

        public static T NoBanco<T>(System.Func<ConexaoBanco, T> consulta)
        {
            ConexaoBanco banco = new ConexaoBanco();
            Xunit.Assert.True(banco.conecta(Banco));
            // A failed connect has already failed the test; finally closes the connection even
            // when the query throws.
            try { return consulta(banco); } finally { banco.fechar_conexao(); }
        }

        /// <summary>
        /// Reads the server's memory directly, which works because Canais starts the server inside
        /// the test process.
        /// </summary>
        public static CadUsuarioLista Pc100 => ServiceGlobal.listClienteContrato[Contrato].listaUsuariosDic[Pc];
    }
}
