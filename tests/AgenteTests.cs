using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LanriVo.Class;
using PrisaZa;
using PrisaZa.Class;
using Xunit;

namespace Tests
{
    // Listas de processos e serviços (LanriVoClass) sobre o stand-in de WMI.
    public class ListasTests
    {
        [Fact]
        public void Processo_iniciado_aparece_com_pid_dono_e_linha_de_comando()
        {
            using (Process sleep = Process.Start("sleep", "37"))
            {
                // The uncached and the cached lister are checked the same way; Single also fails
                // the test if the pid appears twice.
                foreach (List<ProcessUtil> lista in new[] { new ProcessInformationOneSemCache().ListaProcessosUltra(), new ProcessInformationOneComCache().ListaProcessosUltra() })
                {
                    ProcessUtil p = lista.Single(x => x.pidInt == sleep.Id);
                    Assert.Equal("sleep", p.name);
                    Assert.Equal(Environment.MachineName + "\\" + Environment.UserName, p.nameUser);
                    // EndsWith tolerates a path before the program name in the command line.
                    Assert.EndsWith("sleep 37", p.commandLine);
                    Assert.True(ulong.Parse(p.memoriainstalada) > 0);
                }
                sleep.Kill();
            }
        }

        [Fact]
        public void Cpu_de_processo_ocupado_fica_entre_0_e_100()
        {
            // O próprio processo de teste fica ocupado: uma thread gira entre as duas medições.
            int pid = Process.GetCurrentProcess().Id;
            ProcessInformationOneSemCache processos = new ProcessInformationOneSemCache();
            // This first call primes the lister; the CPU checked below comes from the second call,
            // after about 1.5 s of spinning.
            processos.ListaProcessosUltra();
            DateTime fim = DateTime.Now.AddMilliseconds(1500);
            // The thread spins until fim, 1.5 s ahead, and the 1.6 s sleep lets it finish before
            // the second listing; one busy thread is expected to show between 10 and 100.
            new Thread(() => { while (DateTime.Now < fim) { } }).Start();
            Thread.Sleep(1600);
            Assert.InRange(processos.ListaProcessosUltra().Single(x => x.pidInt == pid).cpuInt, 10, 100);
        }

        [Fact]
        public void Servicos_ordenados_e_segunda_chamada_so_com_mudancas()
        {
            ServicesInformationOne servicos = new ServicesInformationOne();
            List<ServicesUtil> lista = servicos.ListaServicesInformationListaAtual(true);
            Assert.Contains(lista, s => s.Name == "mariadb" && s.State == "Running" && s.PathName == "/etc/init.d/mariadb");
            // Ordering is checked by comparing the list with itself sorted by DisplayName.
            Assert.Equal(lista.Select(s => s.DisplayName).OrderBy(n => n), lista.Select(s => s.DisplayName));
            // Nothing changes between the two calls, so the call with false is expected to return
            // an empty list.
            Assert.Empty(servicos.ListaServicesInformationListaAtual(false));
        }

        [Fact]
        public void ServiceComparer_so_ve_nome_modo_e_estado()
        {
            var comparer = new ServicesUtilCompara.ServiceComparer();
            ServicesUtil rodando = new ServicesUtil { Name = "cron", StartMode = "Auto", State = "Running", DisplayName = "Cron" };
            // DisplayName and Status differ yet the items are equal, so only Name, StartMode and
            // State take part; null is never equal.
            Assert.True(comparer.Equals(rodando, new ServicesUtil { Name = "cron", StartMode = "Auto", State = "Running", DisplayName = "Outro", Status = "Degraded" }));
            ServicesUtil parado = new ServicesUtil { Name = "cron", StartMode = "Auto", State = "Stopped" };
            Assert.False(comparer.Equals(rodando, parado));
            Assert.False(comparer.Equals(rodando, null));
            // Except keeps parado because its State differs from rodando's.
            Assert.Same(parado, new[] { parado }.Except(new[] { rodando }, comparer).Single());
        }
    }

    // Conta e configurações do agente no registro do Mono (LocalMachine: root).
    [Collection("Registro")]
    public class RegistroTests
    {
        /// <summary>
        /// Encrypts the way DecryptOne undoes it: UTF-8 bytes, machine-scope ProtectedData, then
        /// Base64.
        /// </summary>
        private static string Protege(string senha) => Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(senha), null, DataProtectionScope.LocalMachine));

        private static void Grava() => RegistryMivitroCliente.SetDadosMiviTroClienteRegister(
            new CadClienteOne { id = 42, assinatura = "a42", nome = "pc42", senha = "segredo", idcliente = 7, emailcliente = "c@example.com", viewtela = false, remototela = true }, Protege("segredo"));

        [Fact]
        public void Conta_gravada_e_lida_com_a_senha()
        {
            RegistryMivitroCliente.RegistrarMiviTroClienteRegedit();
            Grava();
            CadClienteOne lido = RegistryMivitroCliente.GetDadosMiviTroRegister();
            Assert.Equal(42, lido.id);
            Assert.Equal(7, lido.idcliente);
            Assert.Equal("a42", lido.assinatura);
            Assert.Equal("segredo", lido.senha);
            Assert.False(lido.viewtela);
        }

        [Fact]
        public void Semente_zeros_vazios_limpeza_e_Configura()
        {
            Grava();
            // Running it after Grava keeps the stored assinatura, so it is expected not to
            // overwrite existing values.
            RegistryMivitroCliente.RegistrarMiviTroClienteRegedit();
            Assert.Equal("a42", RegistryMivitroCliente.GetDadosMiviTroRegister().assinatura);

            // Zero id and empty nome are expected to keep the stored values, a non-empty
            // assinatura replaces its value, and a null encrypted password keeps the old one.
            RegistryMivitroCliente.SetDadosMiviTroClienteRegister(new CadClienteOne { id = 0, nome = "", assinatura = "nova" }, null);
            CadClienteOne lido = RegistryMivitroCliente.GetDadosMiviTroRegister();
            Assert.Equal(42, lido.id);
            Assert.Equal("pc42", lido.nome);
            Assert.Equal("nova", lido.assinatura);
            Assert.Equal("segredo", lido.senha);

            Assert.True(RegistryMivitroCliente.SetDadosMiviTroClienteConfigura("true", "true"));
            // An empty first argument is expected to leave viewtela as the previous call set it,
            // true.
            Assert.True(RegistryMivitroCliente.SetDadosMiviTroClienteConfigura("", "false"));
            Assert.True(RegistryMivitroCliente.GetDadosMiviTroRegister().viewtela);

            // Clearing is expected to leave id 0 and empty strings, not a missing account.
            RegistryMivitroCliente.RegistrarMiviTroClienteClearDados();
            lido = RegistryMivitroCliente.GetDadosMiviTroRegister();
            Assert.Equal(0, lido.id);
            Assert.Equal("", lido.assinatura);
            Assert.Equal("", lido.senha);
        }
    }
}
