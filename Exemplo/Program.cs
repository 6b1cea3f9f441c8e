/*
 * Runs one of four demonstrations chosen by the first argument. They are a process list with CPU
 * use, a service list followed by only the changed services, a walk through the agent's registry
 * settings, and a clipboard file copy. The clipboard demo opens a duplex WCF channel to the remote
 * service and hands the file list to the clipboard watcher. It then creates a marker file in the
 * watched folder and polls until each copy's SHA-256 matches its source. The exit code is 0 on
 * success, 1 on bad usage and 2 when any copied file fails the check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using BraveZa.Class;
using BraveZa.ClassClipBord;
using LanriVo.Class;
using Microsoft.Win32;
using PrisaZa;
using PrisaZa.Class;

namespace Exemplo
{
    // Uso: Exemplo.exe processos | servicos | registro | clipboard <pasta-destino> <arquivo> <arquivo>... [endereço do RemotoHost]
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "processos": Processos(); return 0;
                case "servicos": Servicos(); return 0;
                case "registro": Registro(); return 0;
                // clipboard needs a destination folder and at least one file; with fewer arguments
                // it falls through to the usage text. Everything from index 2 on is the file list
                // plus an optional endpoint.
                case "clipboard" when args.Length >= 3: return ClipBord(args[1], args.Skip(2).ToList());
                default:
                    Console.WriteLine("Uso: Exemplo.exe processos | servicos | registro | clipboard <pasta-destino> <arquivo> <arquivo>... [net.tcp://...]");
                    return 1;
            }
        }

        static void Processos()
        {
            // O construtor já faz a primeira passada (base da CPU); a segunda mede a CPU do intervalo.
            ProcessInformationOneSemCache processos = new ProcessInformationOneSemCache();
            Thread.Sleep(1000);
            List<ProcessUtil> lista = processos.ListaProcessosUltra();
            // Installed memory is read from the first process only. With an empty list it prints
            // an empty value.
            Console.WriteLine("Memória instalada: " + lista.FirstOrDefault()?.memoriainstalada + " bytes; processos: " + lista.Count);
            foreach (ProcessUtil p in lista.OrderBy(p => p.pidInt))
                Console.WriteLine($"{p.pid,7} {p.name,-20} CPU {p.cpu,6}% MEM {p.memoria,12} {p.nameUser,-25} {p.commandLine}");
        }

        static void Servicos()
        {
            ServicesInformationOne servicos = new ServicesInformationOne();
            // With true the call returns the full current list; the later call with false returns
            // only services that are new or changed since then.
            foreach (ServicesUtil s in servicos.ListaServicesInformationListaAtual(true))
                Console.WriteLine($"{s.DisplayName,-45} {s.Name,-20} {s.State,-8} {s.StartMode,-7} {s.PathName}");
            Console.WriteLine("Pare ou inicie um serviço (ex.: service rsync start) e tecle Enter para ver só as mudanças...");
            Console.ReadLine();
            List<ServicesUtil> mudancas = servicos.ListaServicesInformationListaAtual(false);
            Console.WriteLine("Novos ou alterados: " + mudancas.Count);
            foreach (ServicesUtil s in mudancas) Console.WriteLine($"{s.DisplayName,-45} {s.Name,-20} {s.State,-8} {s.StartMode}");
        }

        static void Mostra(string passo)
        {
            CadClienteOne c = RegistryMivitroCliente.GetDadosMiviTroRegister();
            Console.WriteLine($"{passo,-22} id={c.id} assinatura='{c.assinatura}' nome='{c.nome}' senha='{c.senha}' idcliente={c.idcliente} email='{c.emailcliente}' viewtela={c.viewtela} remototela={c.remototela}");
        }

        /// <summary>
        /// After each step Mostra rereads the whole account from the registry, so the output shows
        /// what each call changed. The run ends with the cleared values and the Run entry gone.
        /// </summary>
        static void Registro()
        {
            Console.WriteLine("Administrador: " + RegistryMivitroCliente.IsUserAdministrator());
            // Creates the registry entries first, so the first Mostra prints the freshly seeded
            // values.
            RegistryMivitroCliente.RegistrarMiviTroClienteRegedit();
            Mostra("semeado:");
            // O agente grava a senha protegida (ProtectedData, escopo da máquina) como senhaCrypt.
            string senhaCrypt = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes("senha-pc"), null, DataProtectionScope.LocalMachine));
            RegistryMivitroCliente.SetDadosMiviTroClienteRegister(new CadClienteOne { id = 100, assinatura = "assinatura-pc-exemplo", nome = "pc-exemplo", senha = "senha-pc", idcliente = 1, emailcliente = "contato@cliente-um.example", viewtela = true, remototela = true }, senhaCrypt);
            Mostra("conta gravada:");
            RegistryMivitroCliente.SetDadosMiviTroClienteConfigura("false", "false");
            Mostra("Configura:");
            // A chave Run é do Windows; neste Linux ela é criada antes.
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run").Close();
            RegistryMivitroCliente.RegistrarMivitroRunRegedit("MiviTroCenter", "/opt/mivitro/MiviTroCenter.exe");
            using (RegistryKey run = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                Console.WriteLine("Run MiviTroCenter = " + run.GetValue("MiviTroCenter"));
            RegistryMivitroCliente.RegistrarMiviTroClienteClearDados();
            Mostra("limpo:");
            using (RegistryKey run = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                Console.WriteLine("Run MiviTroCenter = " + (run.GetValue("MiviTroCenter") ?? "(removido)"));
        }

        static int ClipBord(string pastaDestino, List<string> argumentos)
        {
            string endereco = argumentos.Last().StartsWith("net.tcp://") ? argumentos.Last() : RemotoHost.ServiceRemotoHost.EnderecoPadrao;
            // Endpoint arguments are dropped and the remaining files are turned into absolute
            // paths from the current directory. Both the watcher items and the hash check use
            // these full paths.
            List<string> arquivos = argumentos.Where(a => !a.StartsWith("net.tcp://")).Select(Path.GetFullPath).ToList();
            Directory.CreateDirectory(pastaDestino);

            // O agente: canal com o computador remoto (o stand-in RemotoHost) e o watcher do clipboard.
            CallbackServerRemoto callback = new CallbackServerRemoto();
            // The same callback instance is the InstanceContext that receives file packets and
            // also holds the channel used to request them.
            callback.onViewerClient = new DuplexChannelFactory<IServiceRemoto>(new InstanceContext(callback), PrisaZa.Program.CriaBinding(), new EndpointAddress(endereco)).CreateChannel();
            OneUpWatcherClipBord watcher = new OneUpWatcherClipBord { SendImage = true };
            watcher.StartMonitoring(new CadClienteOne { id = 100, idcliente = 1 }, callback);
            // Sem Explorer aqui: o exemplo escolhe a pasta observada.
            watcher.StartWatching(Path.GetFullPath(pastaDestino));
            // Each file becomes one item, with its position as IdItem and the list size in
            // QuantidadeCountLista. FileInfo.Length throws when a listed file does not exist.
            watcher.PreparaListaPathFileDropHost(arquivos.Select((a, i) => new DadosClipBordFileDrop { IdItem = i, NomeItem = Path.GetFileName(a), PathFullArquivo = a, TamanhoArquivo = new FileInfo(a).Length, QuantidadeCountLista = arquivos.Count }).ToList());
            Thread.Sleep(2000);

            List<string> destinos = arquivos.Select(a => Path.Combine(Path.GetFullPath(pastaDestino), Path.GetFileName(a))).ToList();
            // Checked before the marker is created, so the prompt to answer the replace window
            // appears only when a same-named file was already there.
            bool existiam = destinos.Any(File.Exists);
            Console.WriteLine("Colando o marcador MiviTroFile.tmp em " + pastaDestino);
            File.Create(Path.Combine(pastaDestino, "MiviTroFile.tmp")).Dispose();
            if (existiam)
            {
                Console.WriteLine("Há arquivos com o mesmo nome no destino: responda na janela de substituição e tecle Enter.");
                Console.ReadLine();
            }
            List<string> hashOrigem = arquivos.Select(UtilDiversos.CalculateSHA256).ToList();
            Func<int, bool> conferido = i => Conferido(destinos[i], hashOrigem[i]);
            // Polls every 100 ms for at most 600 rounds, about a minute, until every destination
            // hash matches. It then waits 2 s more before the final check.
            for (int i = 0; i < 600 && !Enumerable.Range(0, destinos.Count).All(conferido); i++) Thread.Sleep(100);
            Thread.Sleep(2000);
            List<bool> resultado = Enumerable.Range(0, destinos.Count).Select(conferido).ToList();
            for (int i = 0; i < destinos.Count; i++)
                Console.WriteLine((resultado[i] ? "OK (SHA-256 confere) " : "FALHOU ") + destinos[i]);

            // The WinForms Clipboard needs an STA thread, so the read runs on its own STA thread
            // and Join waits for the printout.
            Thread leitura = new Thread(() => Console.WriteLine("Clipboard (FileDrop): " + string.Join(", ", System.Windows.Forms.Clipboard.GetDataObject()?.GetData(System.Windows.Forms.DataFormats.FileDrop) as string[] ?? new string[0])));
            leitura.SetApartmentState(ApartmentState.STA);
            leitura.Start();
            leitura.Join();
            watcher.StopAplicacaoTotal();
            // A single failed hash check gives exit code 2.
            return resultado.All(ok => ok) ? 0 : 2;
        }

        static bool Conferido(string destino, string hashOrigem)
        {
            // An IOException, for example while the copy still holds the file, counts as not
            // matching yet, so the polling loop keeps trying.
            try { return File.Exists(destino) && UtilDiversos.CalculateSHA256(destino) == hashOrigem; }
            catch (IOException) { return false; }
        }
    }
}
