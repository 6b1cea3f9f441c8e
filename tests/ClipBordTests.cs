/*
 * Tests OneUpWatcherClipBord's file-drop download end to end. Each test writes random files into a
 * new origin folder, gives the watcher a list of them, then creates MiviTroFile.tmp in the watched
 * destination folder as the paste, and the watcher fetches each file from ServiceRemotoHost over
 * net.tcp. Assertions poll with Espera and read private fields of the watcher by reflection. The
 * cases are a plain copy, cancelling an overwrite prompt, a missing channel, a hash mismatch, and
 * a name that leaves the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using BraveZa.Class;
using BraveZa.ClassClipBord;
using PrisaZa;
using RemotoHost;
using Xunit;

namespace Tests
{
    // Download do file-drop contra o stand-in do computador remoto (precisa de DISPLAY: Xvfb na CI).
    [Collection("ClipBord")]
    public class ClipBordTests
    {
        // Porta própria, para não colidir com um RemotoHost do exemplo que esteja de pé.
        private const string Endereco = "net.tcp://localhost:8751/BraveZa/ServiceRemoto";
        /// <summary>
        /// One host on this port for the whole test process, opened on first use and shared by
        /// every test.
        /// </summary>
        private static readonly Lazy<ServiceHost> remoto = new Lazy<ServiceHost>(() => ServiceRemotoHost.Abre(Endereco));
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own random origin and
        /// destination folders.
        /// </summary>
        private readonly string origem = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "origem-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string destino = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "destino-" + Guid.NewGuid().ToString("N"))).FullName;

        private OneUpWatcherClipBord Inicia()
        {
            _ = remoto.Value;
            CallbackServerRemoto callback = new CallbackServerRemoto();
            // The client channel is built over the same callback object the watcher is given, so
            // packets sent back by the host reach the watcher.
            callback.onViewerClient = new DuplexChannelFactory<IServiceRemoto>(new InstanceContext(callback), Program.CriaBinding(), new EndpointAddress(Endereco)).CreateChannel();
            OneUpWatcherClipBord watcher = new OneUpWatcherClipBord();
            watcher.StartMonitoring(new CadClienteOne { id = 100, idcliente = 1 }, callback);
            watcher.StartWatching(destino);
            // A janela de progresso é criada em segundo plano; o agente real a tem pronta muito antes do colar.
            Assert.True(Espera(() => Campo(watcher, "progressDialog") != null));
            return watcher;
        }

        /// <summary>
        /// Throws NullReferenceException if no private instance field with that name exists.
        /// </summary>
        private static object Campo(OneUpWatcherClipBord watcher, string nome) => typeof(OneUpWatcherClipBord).GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(watcher);

        private string Arquivo(string nome, int tamanho)
        {
            byte[] dados = new byte[tamanho];
            // Seeded with the size, so a given size always gives the same bytes.
            new Random(tamanho).NextBytes(dados);
            string caminho = Path.Combine(origem, nome);
            File.WriteAllBytes(caminho, dados);
            return caminho;
        }

        /// <summary>
        /// nome and tamanho override what the watcher is told, so a test can announce a name or
        /// size that differs from the real file.
        /// </summary>
        private static DadosClipBordFileDrop Item(string caminho, string nome = null, long? tamanho = null) =>
            new DadosClipBordFileDrop { NomeItem = nome ?? Path.GetFileName(caminho), PathFullArquivo = caminho, TamanhoArquivo = tamanho ?? new FileInfo(caminho).Length };

        /// <summary>
        /// Creating MiviTroFile.tmp in the watched folder is the paste signal; the first test
        /// expects the watcher to delete it afterwards.
        /// </summary>
        private void Cola() => File.Create(Path.Combine(destino, "MiviTroFile.tmp")).Dispose();

        private bool Copiado(string caminho)
        {
            // A missing or still-locked file raises IOException and counts as not copied yet.
            try { return File.ReadAllBytes(Path.Combine(destino, Path.GetFileName(caminho))).SequenceEqual(File.ReadAllBytes(caminho)); }
            catch (IOException) { return false; }
        }

        private static bool Espera(Func<bool> condicao)
        {
            // Polls up to 150 times at 100 ms, about 15 s, then checks once more so the result
            // reflects the final state.
            for (int i = 0; i < 150 && !condicao(); i++) Thread.Sleep(100);
            return condicao();
        }

        [Fact]
        public void Arquivos_colados_chegam_iguais_ao_remoto()
        {
            string grande = Arquivo("grande.bin", 200 * 1024), pequeno = Arquivo("pequeno.txt", 10);
            OneUpWatcherClipBord watcher = Inicia();
            watcher.PreparaListaPathFileDropHost(new List<DadosClipBordFileDrop> { Item(grande), Item(pequeno) });
            Cola();
            Assert.True(Espera(() => Copiado(grande) && Copiado(pequeno)));
            Assert.False(File.Exists(Path.Combine(destino, "MiviTroFile.tmp")));
            watcher.StopAplicacaoTotal();
        }

        [Fact]
        public void Cancelar_na_pergunta_ou_faltar_o_canal_encerra_so_o_lote()
        {
            string existente = Arquivo("existe.txt", 30), semCanal = Arquivo("sem-canal.txt", 40), depois = Arquivo("depois.txt", 50);
            // A local file with the same name makes the watcher ask before overwriting.
            File.WriteAllText(Path.Combine(destino, "existe.txt"), "local");
            OneUpWatcherClipBord watcher = Inicia();
            watcher.PreparaListaPathFileDropHost(new List<DadosClipBordFileDrop> { Item(existente) });
            Cola();
            FrmMessaBoxFile pergunta = null;
            Assert.True(Espera(() => (pergunta = Application.OpenForms.OfType<FrmMessaBoxFile>().FirstOrDefault()) != null));
            pergunta.Invoke((Action)pergunta.Close); // fechar vale como Cancelar
            Assert.True(Espera(() => !(bool)Campo(watcher, "downloadRunning")));
            // The cancelled item leaves the local content as it was, and downloadRunning false
            // shows the batch ended.
            Assert.Equal("local", File.ReadAllText(Path.Combine(destino, "existe.txt")));

            // Sem canal com o computador remoto o pedido não sai: o item falha e o lote termina.
            CallbackServerRemoto callback = (CallbackServerRemoto)Campo(watcher, "callbackServerRemoto");
            IServiceRemoto canal = callback.onViewerClient;
            callback.onViewerClient = null;
            watcher.PreparaListaPathFileDropHost(new List<DadosClipBordFileDrop> { Item(semCanal) });
            Cola();
            // Only the existence of sem-canal.txt is checked, not its content.
            Assert.True(Espera(() => File.Exists(Path.Combine(destino, "sem-canal.txt"))));
            Assert.True(Espera(() => !(bool)Campo(watcher, "downloadRunning")));

            // With the channel back, a new batch still copies, showing the failures ended only
            // their own batches.
            callback.onViewerClient = canal;
            watcher.PreparaListaPathFileDropHost(new List<DadosClipBordFileDrop> { Item(depois) });
            Cola();
            Assert.True(Espera(() => Copiado(depois)));
            watcher.StopAplicacaoTotal();
        }

        [Fact]
        public void Hash_diferente_deixa_o_arquivo_OneFail()
        {
            // A lista diz 64 KB mas o arquivo cresceu: o recebido não confere com o SHA-256 do remoto.
            string arquivo = Arquivo("cresceu.bin", 150 * 1024);
            OneUpWatcherClipBord watcher = Inicia();
            watcher.PreparaListaPathFileDropHost(new List<DadosClipBordFileDrop> { Item(arquivo, tamanho: 64 * 1024) });
            Cola();
            // On a mismatch the file is expected under its name with _OneFail appended and never
            // under its own name.
            Assert.True(Espera(() => File.Exists(Path.Combine(destino, "cresceu.bin_OneFail"))));
            Assert.False(File.Exists(Path.Combine(destino, "cresceu.bin")));
            watcher.StopAplicacaoTotal();
        }

        [Fact]
        public void So_o_marcador_dispara_e_nome_fora_da_pasta_e_ignorado()
        {
            string arquivo = Arquivo("dentro.txt", 20);
            OneUpWatcherClipBord watcher = Inicia();
            // The first item's name climbs out of destino with "../"; the destination folder's
            // unique name inside it keeps the later check from seeing another run's file.
            watcher.PreparaListaPathFileDropHost(new List<DadosClipBordFileDrop> { Item(arquivo, "../fora-" + Path.GetFileName(destino) + ".txt"), Item(arquivo) });
            // A .tmp file with another name must not start the download; the 1.5 s pause gives the
            // watcher time to react wrongly.
            File.WriteAllText(Path.Combine(destino, "outro.tmp"), "x");
            Thread.Sleep(1500);
            Assert.False(File.Exists(Path.Combine(destino, "dentro.txt")));
            Cola();
            Assert.True(Espera(() => Copiado(arquivo)));
            // Only the escaping item is skipped; the normal item in the same batch was copied.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "fora-" + Path.GetFileName(destino) + ".txt")));
            watcher.StopAplicacaoTotal();
        }
    }
}
