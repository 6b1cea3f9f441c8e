/*
 * Drives the server end to end through channels opened with Canais.Abre. Each Retornos instance
 * gathers the callbacks sent back to one client, and Espera returns the arguments of a named
 * callback, either all of them or one by position. The fixed contract, bank, administrator and
 * computer ids come statically from Sessao, along with the helpers Manager, Agente and NoBanco.
 * Results are checked both through callbacks and by reading the contract bank directly. The tests
 * also read and change static server state, such as the ServiceGlobal lists and
 * Program.VerificaStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrisaZa;
using Xunit;
using static Tests.Sessao;

namespace Tests
{
    /// <summary>
    /// The xUnit collection keeps these tests from running in parallel with each other. They need
    /// that because they share the server's static lists and sessions; for example, a second
    /// manager login for the same user disconnects the first.
    /// </summary>
    [Collection("Servidor")]
    public class ServidorTests
    {
        /// <summary>
        /// Takes the first 10 of the 32 hex digits of a fresh GUID. Signatures and names built from
        /// it differ on every run, so they do not trip the duplicate checks exercised below.
        /// </summary>
        private static string Novo() => Guid.NewGuid().ToString("N").Substring(0, 10);

        [Fact]
        public void ValidaDadosCliente_contrato_encontrado_e_senha_errada()
        {
            Retornos r = new Retornos();
            IService service = Canais.Abre<IService>(r, "enderecoService");
            // A correct e-mail and contract password yield the contract record, carrying its id
            // and its bank name.
            service.ValidaDadosCliente(Email, SenhaContrato);
            CadClienteContrato c = r.Espera<CadClienteContrato>("ValidaDadosClienteReturn");
            Assert.Equal(Contrato, c.id);
            Assert.Equal(Banco, c.database);
            // A wrong password still answers on the same callback, but with a record whose id is 0
            // rather than with no reply.
            service.ValidaDadosCliente(Email, "errada");
            Assert.Equal(0, r.Espera<CadClienteContrato>("ValidaDadosClienteReturn").id);
        }

        [Fact]
        public void Login_do_manager_pulsos_e_logoff()
        {
            Retornos r = new Retornos();
            IService service = Canais.Abre<IService>(r, "enderecoService");
            // Manager login needs the manager's own name and password plus the contract's e-mail
            // and password.
            service.ValidaLoginUserManager("admin", "senha-admin", Email, SenhaContrato);
            CadUsuarioManager manager = r.Espera<CadUsuarioManager>("StartValidaUserADMReturn");
            Assert.Equal(Admin, manager.id);
            Assert.Equal(Banco, manager.database);
            service.ValidaLoginUserManager("admin", "errada", Email, SenhaContrato);
            // On a wrong manager password the callback's first argument is null, unlike the
            // contract check above, which answers with a record of id 0.
            Assert.Null(r.Espera("StartValidaUserADMReturn")[0]);

            // The session is registered under the ssid "ssid-login", and the pulse below must use
            // the same ssid to be answered with the admin id at position 1.
            service.StartUserManager(Admin, "admin", "senha-admin", Contrato, Email, SenhaContrato, "ssid-login");
            service.SendPulsoManager(Contrato, Admin, "ssid-login", "admin");
            Assert.Equal(Admin, r.Espera<int>("ReceivePulsoManager", 1));
            // No remote use is expected for the computer under this session.
            Assert.False(service.CheckRemoteInUse(Contrato, Pc, "ssid-login"));
            IServiceGlobal global = Canais.Abre<IServiceGlobal>(r, "enderecoServiceGlobal");
            // The global service answers a manager pulse on its own callback, ReceivePulsoGlobal.
            global.SendPulsoManager(Contrato, Admin);
            Assert.Equal(Admin, r.Espera<int>("ReceivePulsoGlobal"));

            // Outro manager com o mesmo usuário derruba a sessão anterior.
            Retornos r2 = new Retornos();
            // A second session for the same admin makes the first channel receive ReceiveComando,
            // with the disconnect text at position 3.
            IService outro = Manager(r2, "ssid-outro");
            Assert.Equal("$useremuso@desconect", r.Espera<string>("ReceiveComando", 3));

            // After the "logoffmanger$" command the second session is no longer served, so the
            // test expects the dashboard wait on r2 to yield null.
            outro.SendComando(Contrato, "admin", Admin, Admin, "logoffmanger$", null, null, 0);
            outro.GetListaDashboardti(Admin, Contrato);
            Assert.Null(r2.Espera("ReturnListaDashboardti", 1000));
        }

        [Fact]
        public void InsertUsuario_duplicado_recusado_e_edicao_enviada_aos_managers()
        {
            Retornos r = new Retornos();
            IService service = Manager(r);
            string assinatura = "pc-" + Novo();
            CadUsuarioServer novo = new CadUsuarioServer { assinatura = assinatura, senha = "s1", nome = "novo", descricao = "Novo PC", idcliente = Contrato, emailcliente = Email, versao = "1.0.0" };
            // The reply carries the id assigned to the new computer.
            service.InsertUsuario(Contrato, Banco, novo);
            CadUsuarioServer gravado = r.Espera<CadUsuarioServer>("InsertUsuarioReturn");
            Assert.True(gravado.id > 0);
            Assert.Equal(assinatura, gravado.assinatura);
            // O novo computador já grava no banco do contrato (Util, data online) sem reiniciar o servidor.
            Assert.Equal(Banco, ServiceGlobal.listClienteContrato[Contrato].listaUsuariosDic[gravado.id].database);

            // Resending with the stored id, and then with id 0 but the same signature, both return
            // id 0. Duplicates are therefore refused by signature as well as by id.
            novo.id = gravado.id;
            service.InsertUsuario(Contrato, Banco, novo);
            Assert.Equal(0, r.Espera<CadUsuarioServer>("InsertUsuarioReturn").id);
            novo.id = 0;
            service.InsertUsuario(Contrato, Banco, novo);
            Assert.Equal(0, r.Espera<CadUsuarioServer>("InsertUsuarioReturn").id);

            // The rename returns true and is pushed to the open manager as
            // ReceiveCadUsuarioUpdate. It is then read back from the bank to show it was stored.
            Assert.True(service.UpdateCadUusuarioBanco(Contrato, Banco, gravado.id, assinatura, "Renomeado", true));
            Assert.Equal("Renomeado", r.Espera<CadUsuarioServer>("ReceiveCadUsuarioUpdate").descricao);
            Assert.Equal("Renomeado", NoBanco(b => b.GetListaUsuariosServer().Single(u => u.id == gravado.id).descricao));
            // A signature that does not belong to that computer id makes the update return false.
            Assert.False(service.UpdateCadUusuarioBanco(Contrato, Banco, gravado.id, "outra", "X", true));

            // O banco é sempre o do contrato, qualquer que seja o nome informado.
            service.InsertUsuario(Contrato, "outro_banco", new CadUsuarioServer { assinatura = "pc-" + Novo(), senha = "s2", idcliente = Contrato, emailcliente = Email });
            Assert.True(r.Espera<CadUsuarioServer>("InsertUsuarioReturn").id > 0);
            // Even with "outro_banco" given, the read from the contract bank shows that the new
            // description landed there.
            Assert.True(service.UpdateCadUusuarioBanco(Contrato, "outro_banco", gravado.id, assinatura, "Renomeado 2", true));
            Assert.Equal("Renomeado 2", NoBanco(b => b.GetListaUsuariosServer().Single(u => u.id == gravado.id).descricao));
        }

        [Fact]
        public void Sessao_do_agente_util_gravado_lista_e_offline_sem_pulso()
        {
            Retornos rm = new Retornos(), ra = new Retornos();
            IService manager = Manager(rm);
            IServiceGlobal agente = Agente(ra);
            // Starting the agent pushes a ReceiveCadUsuarioUpdate to the manager with
            // statusServiceGlobal set.
            Assert.True(rm.Espera<CadUsuarioServer>("ReceiveCadUsuarioUpdate").statusServiceGlobal);
            agente.SendPulso(Contrato, Pc, false, "2.0", 0);
            Assert.Equal(Pc, ra.Espera<int>("ReceivePulsoGlobal"));

            // UpdateUtil stores the machine data; GetCadInformacaoUtil reads it back from the
            // bank, not from memory.
            agente.UpdateUtil(Contrato, Pc, AssinaturaPc, Admin, new Util { ippublico = "203.0.113.7", nomecomputador = "maquina-teste", listaDiscos = new List<Discos>() });
            Assert.Equal("maquina-teste", NoBanco(b => b.GetCadInformacaoUtil(Pc)).nomecomputador);

            // "*get$list" aimed at computer 0 asks for every computer, and the reply must show Pc
            // online.
            manager.SendComando(Contrato, "admin", Admin, 0, "*get$list", null, null, 0);
            Assert.Contains(rm.Espera<List<CadUsuarioServer>>("ReceiveListaTodosUsersReturn"), u => u.id == Pc && u.statusServiceGlobal);

            // After the pulse above, three status sweeps leave the computer online and the fourth
            // marks it offline. Adding sweeps before the first check, or pulsing between them,
            // shifts when the flip happens.
            for (int i = 0; i < 3; i++) Program.VerificaStatus();
            Assert.True(Pc100.statusServiceGlobal);
            Program.VerificaStatus();
            Assert.False(Pc100.statusServiceGlobal);
            // Going offline writes to the bank both the public IP from UpdateUtil and the
            // last-online time held in memory by Pc100.
            CadUsuarioServer gravado = NoBanco(b => b.GetListaUsuariosServer().Single(u => u.id == Pc));
            Assert.Equal("203.0.113.7", gravado.ippublico);
            Assert.Equal(Pc100.ultimaDataOnline, gravado.ultimaDataOnline);
        }

        [Fact]
        public void Comandos_do_manager_chegam_ao_agente_e_resultados_voltam()
        {
            Retornos rm = new Retornos(), ra = new Retornos(), rs = new Retornos();
            IService manager = Manager(rm);
            IServiceGlobal agente = Agente(ra);
            // A second channel on the plain service registers the computer with its password, so
            // that commands aimed at Pc reach rs.
            IService agenteService = Canais.Abre<IService>(rs, "enderecoService");
            agenteService.StartUser(Contrato, Pc, AssinaturaPc, SenhaPc, Email);

            // The command text is expected at position 3 of ReceiveComando.
            manager.SendComando(Contrato, "admin", Admin, Pc, "abrir$chat", "v", "v2", 3);
            Assert.Equal("abrir$chat", rs.Espera<string>("ReceiveComando", 3));
            // Um canal que não entrou como manager não comanda o computador.
            Canais.Abre<IService>(new Retornos(), "enderecoService").SendComando(Contrato, "admin", Admin, Pc, "abrir$chat", null, null, 0);
            Assert.Null(rs.Espera("ReceiveComando", 1000));
            // The computer's pulse on the plain service is answered with its own id.
            agenteService.SendPulso(Contrato, Pc);
            Assert.Equal(Pc, rs.Espera<int>("ReceivePulso"));
            // "$getProcessInfo&" goes to the agent's global channel instead, as position 2 of
            // ReceiveComandoGlobal.
            manager.SendComando(Contrato, "admin", Admin, Pc, "$getProcessInfo&", null, null, 0);
            Assert.Equal("$getProcessInfo&", ra.Espera<string>("ReceiveComandoGlobal", 2));
            // "onevieutil$" makes the manager receive ReceiveUtil for Pc and also forwards the
            // command to the agent.
            manager.SendComando(Contrato, "admin", Admin, Pc, "onevieutil$", null, null, 0);
            Assert.Equal(Pc, rm.Espera<int>("ReceiveUtil"));
            Assert.Equal("onevieutil$", ra.Espera<string>("ReceiveComandoGlobal", 2));
            // For a global command the value "svc" is expected at position 3, one past the command
            // at position 2.
            agente.SendComandoGlobal(Contrato, "admin", Admin, Pc, "$start*Service", "svc", null, 0, 0);
            Assert.Equal("svc", ra.Espera<string>("ReceiveComandoGlobal", 3));
            // Agent messages arrive on ReceiveComandoAgente, with the text at position 3.
            agente.SendComando(Contrato, "admin", Admin, Pc, "msg$", "oi", 0, 0);
            Assert.Equal("oi", ra.Espera<string>("ReceiveComandoAgente", 3));
            // Outra assinatura com os mesmos ids não toma o canal do agente.
            Canais.Abre<IServiceGlobal>(new Retornos(), "enderecoServiceGlobal").StartUser(Contrato, Pc, "outra-assinatura", "1.0.0", true, "teste");
            // ResetPC still reaches ra, which shows that the StartUser with a foreign signature
            // above did not replace the agent's channel.
            agente.ResetPC(Contrato, Pc);
            Assert.Equal("$resetPc", ra.Espera<string>("ReceiveComandoGlobal", 2));
            // With an older version, CheckVersao answers with "1.0.0", the same version that
            // Atualizacao_enviada_so_a_versao_diferente treats as current.
            agente.CheckVersao(Contrato, Pc, "0.1");
            Assert.Equal("1.0.0", ra.Espera<string>("ReceiveComandoAgente", 3));

            // Lists sent by the agent are relayed to the manager. Processes and services arrive at
            // position 1, and logon failures and system users at position 3.
            agente.SendListaProcessoInformationIndividual(Pc, Contrato, Admin, new List<ProcessUtil> { new ProcessUtil { pid = "7", name = "bash" } });
            Assert.Equal("bash", rm.Espera<List<ProcessUtil>>("ReturnListaProcessoInformationIndividual", 1).Single().name);
            agente.SendListaServicesIndividual(Pc, Contrato, Admin, new List<ServicesUtil> { new ServicesUtil { Name = "cron" } });
            Assert.Equal("cron", rm.Espera<List<ServicesUtil>>("ReturnListaServicesIndividual", 1).Single().Name);
            agente.SendListaEventosLogonFalha(Contrato, Pc, Admin, new List<EventoLogonFalha> { new EventoLogonFalha(), new EventoLogonFalha() });
            Assert.Equal(2, rm.Espera<List<EventoLogonFalha>>("ReceiveListaEventosLogonFalha", 3).Count);
            agente.SendListaUsuarioSistemOperacional(Contrato, Pc, Admin, new List<UsuarioSistemOperacional> { new UsuarioSistemOperacional() });
            Assert.Single(rm.Espera<List<UsuarioSistemOperacional>>("ReceiveListaUsuarioSistemOperacional", 3));
        }

        [Fact]
        public void Computador_com_senha_errada_nao_recebe_comandos()
        {
            Retornos rm = new Retornos(), rs = new Retornos();
            IService manager = Manager(rm);
            string assinatura = "pc-" + Novo();
            // The computer is registered with the password "certa" but started with "errada".
            manager.InsertUsuario(Contrato, Banco, new CadUsuarioServer { assinatura = assinatura, senha = "certa", idcliente = Contrato, emailcliente = Email });
            int id = rm.Espera<CadUsuarioServer>("InsertUsuarioReturn").id;
            Canais.Abre<IService>(rs, "enderecoService").StartUser(Contrato, id, assinatura, "errada", Email);
            // The test expects no command to reach rs.
            manager.SendComando(Contrato, "admin", Admin, id, "abrir$chat", null, null, 0);
            Assert.Null(rs.Espera("ReceiveComando", 1000));
        }

        [Fact]
        public void Comando_remoto_chega_ao_visualizador()
        {
            Retornos rm = new Retornos(), rv = new Retornos();
            IService manager = Manager(rm);
            // The visualizer registers on its own channel with the computer's signature and
            // password.
            Canais.Abre<IServiceMonitorView>(rv, "enderecoServiceMonitorView").StartUserMonitorView(Contrato, Pc, AssinaturaPc, SenhaPc, Email);
            // A channel that never logged in as manager sends first. The first
            // ReceiveComandoRemoto that rv sees must still be the manager's "$mouse", with the
            // sender Admin at position 0 and the command at position 3.
            Canais.Abre<IService>(new Retornos(), "enderecoService").SendComandoRemoto(Contrato, "admin", Admin, Pc, "$sem-login", null, null, 0, 0);
            manager.SendComandoRemoto(Contrato, "admin", Admin, Pc, "$mouse", "10", "20", 1, 2);
            object[] recebido = rv.Espera("ReceiveComandoRemoto");
            Assert.Equal(Admin, recebido[0]);
            Assert.Equal("$mouse", recebido[3]);
        }

        [Fact]
        public void Dashboard_anotacao_lembretes_e_notas()
        {
            Retornos rm = new Retornos();
            IService manager = Manager(rm);
            manager.GetListaDashboardti(Admin, Contrato);
            // The dashboard list at position 1 must include the shared computer Pc.
            Assert.Contains(rm.Espera<List<DashboardTI>>("ReturnListaDashboardti", 1), d => d.idcadusuario == Pc);

            string texto = "troca de disco " + Novo();
            // Each call sets only one note field, and the read below expects all three to survive.
            // An update whose other fields are empty must not erase the ones already stored.
            Assert.True(manager.UpdateCadAnotacao(Contrato, Banco, Pc, new CadAnotacao { anotacao = texto }));
            Assert.True(manager.UpdateCadAnotacao(Contrato, Banco, Pc, new CadAnotacao { anotacao_pendencias = "cabo" }));
            Assert.True(manager.UpdateCadAnotacao(Contrato, "outro_banco", Pc, new CadAnotacao { anotacao_manutencao = "fonte" })); // grava no banco do contrato
            CadAnotacao gravada = NoBanco(b => b.GetListaUsuariosServer().Single(u => u.id == Pc).cadAnotacao);
            Assert.Equal(texto, gravada.anotacao);
            Assert.Equal("cabo", gravada.anotacao_pendencias);
            Assert.Equal("fonte", gravada.anotacao_manutencao);
            // The note text must also reach the in-memory Pc100, not only the bank.
            Assert.Equal(texto, Pc100.cadAnotacao.anotacao);

            // With the last argument false, a reminder is created and its new id returned.
            int idLembrete = manager.InsertUpdateCadLembrete(Pc, Contrato, "admin", new CadLembrete { idcadusuario = Pc, lembrete = texto }, false);
            Assert.True(idLembrete > 0);
            // With true and only the id, the reminder is marked as read by "tecnico" and the same
            // id comes back. The listing below shows that the text is kept.
            Assert.Equal(idLembrete, manager.InsertUpdateCadLembrete(Pc, Contrato, "tecnico", new CadLembrete { id = idLembrete }, true));
            manager.GetListaLembrete(Pc, Admin, Contrato);
            CadLembrete lembrete = rm.Espera<List<CadLembrete>>("ReturnListaLembrete", 1).Single(l => l.id == idLembrete);
            Assert.True(lembrete.lido);
            Assert.Equal(texto, lembrete.lembrete);
            Assert.Equal("tecnico", lembrete.usuario_leitura);

            int idNota = manager.InsertUpdateCadNotas(Pc, Contrato, "admin", new CadNotas { idcadusuario = Pc, nota = texto });
            Assert.True(idNota > 0);
            manager.GetListaNotas(Pc, Admin, Contrato);
            Assert.Equal(texto, rm.Espera<List<CadNotas>>("ReturnListaNotas", 1).Single(n => n.id == idNota).nota);
            // Computer id 999999 is expected not to exist, so creating a note for it returns 0.
            Assert.Equal(0, manager.InsertUpdateCadNotas(999999, Contrato, "admin", new CadNotas { nota = texto }));
        }

        [Fact]
        public void Managers_criados_pelo_administrador_e_listados()
        {
            Retornos rm = new Retornos();
            IService manager = Manager(rm);
            string nome = "tec-" + Novo();
            // The administrator creates a manager with permission flags, and the reply carries the
            // new id and those flags.
            manager.InserUpdatetUsuarioManager(Admin, Contrato, new CadUsuarioManagerSemCallback { nome = nome, senha = "s", idcliente = Contrato, email_cliente = Email, senha_cliente = SenhaContrato, habilitado = true, processos = true });
            CadUsuarioManagerSemCallback criado = rm.Espera<CadUsuarioManagerSemCallback>("ReturnInserUpdatetUsuarioManager");
            Assert.True(criado.id > 0);
            Assert.True(criado.processos);
            manager.GetListaUsuarioManager(Admin, Contrato);
            List<CadUsuarioManagerSemCallback> lista = rm.Espera<List<CadUsuarioManagerSemCallback>>("ReturnGetListaUsuarioManager");
            // Listed managers come back without senha or senha_cliente. The ?? makes the assertion
            // fail if either one is present.
            Assert.All(lista, m => Assert.Null(m.senha ?? m.senha_cliente));
            // Editado a partir da lista (sem senha), o manager mantém a sua: o login abaixo usa "s".
            CadUsuarioManagerSemCallback listado = lista.Single(m => m.nome == nome);
            listado.dashboard = true;
            // The listed copy is sent back with only dashboard changed; the login below then
            // checks that the old password still works.
            manager.InserUpdatetUsuarioManager(Admin, Contrato, listado);
            Assert.True(rm.Espera<CadUsuarioManagerSemCallback>("ReturnInserUpdatetUsuarioManager").dashboard);

            // O manager comum entra, mas não cria managers.
            Retornos rt = new Retornos();
            IService tecnico = Canais.Abre<IService>(rt, "enderecoService");
            tecnico.ValidaLoginUserManager(nome, "s", Email, SenhaContrato);
            Assert.Equal(criado.id, rt.Espera<CadUsuarioManager>("StartValidaUserADMReturn").id);
            // A manager other than the administrator gets no ReturnInserUpdatetUsuarioManager
            // reply.
            tecnico.InserUpdatetUsuarioManager(criado.id, Contrato, new CadUsuarioManagerSemCallback { nome = "x" + nome, senha = "s", idcliente = Contrato });
            Assert.Null(rt.Espera("ReturnInserUpdatetUsuarioManager", 1000));
        }

        [Fact]
        public void Grupos_criados_renomeados_e_computador_movido()
        {
            Retornos rm = new Retornos();
            IService manager = Manager(rm);
            manager.InsertCadGrupo(Admin, Contrato, new CadGrupo { nome = "Financeiro" });
            CadGrupo grupo = rm.Espera<CadGrupo>("ReturnInsertGrupo");
            Assert.True(grupo.id > 0);
            grupo.nome = "Financeiro 2";
            // The renamed group is echoed back on ReturnUpdateGrupo.
            manager.UpdateCadGrupo(Admin, Contrato, grupo);
            Assert.Equal("Financeiro 2", rm.Espera<CadGrupo>("ReturnUpdateGrupo").nome);
            // Moving a computer only needs its id and id_cadgrupo. The reply holds just the moved
            // computer, and the in-memory Pc100 takes the new group.
            manager.UpdateComputadorGrupo(Admin, Contrato, new List<CadUsuarioServer> { new CadUsuarioServer { id = Pc, id_cadgrupo = grupo.id } });
            Assert.Single(rm.Espera<List<CadUsuarioServer>>("ReturnUpdateComputadorGrupo"));
            Assert.Equal(grupo.id, Pc100.id_cadgrupo);
            manager.GetListaCadGrupo(Admin, Contrato);
            Assert.Contains(rm.Espera<List<CadGrupo>>("ReturnGetListaCadGrupo"), g => g.id == grupo.id && g.nome == "Financeiro 2");
        }

        [Fact]
        public void Falhas_de_logon_contadas_pelos_pulsos()
        {
            Retornos rm = new Retornos(), ra = new Retornos();
            IService manager = Manager(rm);
            // The last pulse argument carries the logon-failure count, 3 here, which
            // GetNumeroEventosLogonFalha reports back for Pc.
            Agente(ra).SendPulso(Contrato, Pc, false, "2.0", 3);
            manager.GetNumeroEventosLogonFalha(Contrato, Admin);
            CadFalhaEventoLogon falha = rm.Espera<List<CadFalhaEventoLogon>>("ReceiveNumeroEventosLogonFalha", 1).Single(f => f.idCadUsuario == Pc);
            Assert.Equal(3, falha.numeroEventosLogonFalha);
        }

        [Fact]
        public void Atualizacao_enviada_so_a_versao_diferente()
        {
            // A pasta como o servidor a monta (no teste a base não termina em "/").
            string pasta = AppDomain.CurrentDomain.BaseDirectory + "Update/MiviTro";
            // A three-byte file placed in that folder is what the server is expected to send as
            // the update.
            Directory.CreateDirectory(pasta);
            File.WriteAllBytes(Path.Combine(pasta, "agente.bin"), new byte[] { 1, 2, 3 });
            Retornos ra = new Retornos();
            // An agent starting at version 0.9 has the update pushed on its own, with the file at
            // position 1 and true at position 2.
            IServiceGlobal agente = Agente(ra, "0.9");
            object[] arquivo = ra.Espera("ReceiveCheckUpdateSistema");
            Assert.Equal(new byte[] { 1, 2, 3 }, ((CadFileUpdate)arquivo[1]).filebyte);
            Assert.True((bool)arquivo[2]);
            // Asking again with 0.9 returns the file, named as written above.
            agente.CheckUpdateSistema(Contrato, Pc, "0.9");
            Assert.Equal("agente.bin", ra.Espera<CadFileUpdate>("ReceiveCheckUpdateSistema", 1).filename);
            // Asking with 1.0.0, the current version, gets no reply.
            agente.CheckUpdateSistema(Contrato, Pc, "1.0.0");
            Assert.Null(ra.Espera("ReceiveCheckUpdateSistema", 1000));
        }

        [Fact]
        public void Logs_do_servidor_lidos_e_limpos()
        {
            Retornos ra = new Retornos();
            IServiceGlobal agente = Agente(ra);
            IServiceGlobal manager = Canais.Abre<IServiceGlobal>(new Retornos(), "enderecoServiceGlobal");
            // The global log named "login" holds a start entry for the agent's computer id.
            Assert.Contains(manager.GetListaLogGlobalTabInternoLog("login"), l => l.Contains("ServiceGlobal Start Id: " + Pc));
            // A contract check with an unknown e-mail is expected to be logged under "service".
            // Waiting for its reply first makes sure the entry is there before the read.
            Canais.Abre<IService>(ra, "enderecoService").ValidaDadosCliente("ninguem@example.com", "x");
            ra.Espera("ValidaDadosClienteReturn");
            Assert.Contains(agente.GetListaLogErros("service"), l => l.Contains("ninguem@example.com"));
            // Clearing empties the "service" list, so the 250 entries added below are all it
            // holds.
            agente.ClearListaLogErros("service", false);
            Assert.Empty(agente.GetListaLogErros("service"));

            // With 250 entries, the read returns only the latest 100, ending with "erro 249".
            for (int i = 0; i < 250; i++) ServiceGlobal.listaErrosService.Add("erro " + i);
            Assert.Equal(100, agente.GetListaLogErros("service").Count);
            Assert.Equal("erro 249", agente.GetListaLogErros("service").Last());
            // A status sweep then empties the list and leaves a single entry; its part before " -
            // " counts the 250 removed items.
            Program.VerificaStatus();
            Assert.Equal("Service Itens deletados: 250", ServiceGlobal.listaErrosService.Single().Split(new[] { " - " }, StringSplitOptions.None)[0]);
        }
    }
}
