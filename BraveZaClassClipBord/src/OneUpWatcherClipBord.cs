using System;
using System.IO;
using PrisaZa;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using SystemIOFile = System.IO.File;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using BraveZa.Class;
using System.Collections.Generic;

namespace BraveZa.ClassClipBord
{
    class OneUpWatcherClipBord
    {
        #region frmServiceVnc Import DLL

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hwnd, StringBuilder lpClassName, int maxCount);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        #endregion frmServiceVnc Import DLL
        #region Pathsantes
        private string folderAtualSelecionada = null;
        public string fileDropMakeOne = null;
        public List<string> listaTempFiles = new List<string>();
        public List<DadosClipBordFileDrop> listaPathFileDropHost = null;
        private ReceivedClipBordFileDropParaHost receivedClipBordFileDropParaHost = null;
        public bool SendImage = false;
        private const string CabinetWClass = "CabinetWClass";
        private const string ShellApplication = "Shell.Application";
        private System.Timers.Timer timerCheckActiveFolder;
        private FileSystemWatcher watcherClipBord;
        private ProgressDialogOne progressDialog;
        private CallbackServerRemoto callbackServerRemoto;
        private CadClienteOne cadUsuarioLocal;
        private bool fileChanged = false;
        private IntPtr handleJanelaAtiva = IntPtr.Zero;
        #endregion Pathsantes
        public void StartMonitoring(CadClienteOne cadUsuarioLocal, CallbackServerRemoto callbackServerRemoto)
        {
            this.cadUsuarioLocal = cadUsuarioLocal;
            this.callbackServerRemoto = callbackServerRemoto;
            timerCheckActiveFolder = new System.Timers.Timer();
            timerCheckActiveFolder.Interval = 1000; // Verificar a cada segundo
            timerCheckActiveFolder.Elapsed += CheckActiveFolder;
            timerCheckActiveFolder.AutoReset = true;
            timerCheckActiveFolder.Start();
            string tempPath = AppDomain.CurrentDomain.BaseDirectory;
            // The placeholder sits next to the executable and is created empty once, so it can be
            // offered on the clipboard.
            fileDropMakeOne = Path.Combine(tempPath, "MiviTroFile.tmp");
            if(!SystemIOFile.Exists(fileDropMakeOne))
                SystemIOFile.Create(fileDropMakeOne).Dispose();

            if (!string.IsNullOrEmpty(fileDropMakeOne) && SystemIOFile.Exists(fileDropMakeOne))
                listaTempFiles.Add(fileDropMakeOne);
           
            try
            {
                // The shell progress dialog is created off the caller's thread; it stays hidden
                // until a batch starts it.
                Task.Run(() =>
                {
                    try
                    {
                        progressDialog = new ProgressDialogOne();
                        progressDialog.CreateProgressDialog();
                        progressDialog.SetTitle("Transferência de Arquivos");
                        progressDialog.SetCancelMsg("Cancelando...", IntPtr.Zero);
                        progressDialog.Timer(PDTIMER.Reset, IntPtr.Zero);
                        progressDialog.SetLine(1, "Aguardando...", false, IntPtr.Zero);
                        progressDialog.SetLine(2, "", false, IntPtr.Zero);
                        progressDialog.SetAnimation(IntPtr.Zero, 161);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("FrmClient progressDialogOneShow ERRO cod001: " + ex.Message + " trace: " + ex.StackTrace);
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("OneUpWatcherClipbord progressDialogOneShow ERRO cod002: " + ex.Message + " trace: " + ex.StackTrace);
            }
            Console.WriteLine("OneUpWatcherClipbord StartMonitoring fileFileDropMakeOne:" + fileDropMakeOne);
        }
       
        private void CheckActiveFolder(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Folder tracking runs only while clipboard sending is on and no batch is active, so
            // the destination cannot switch during a download.
            if(SendImage && !downloadRunning)
            {
                string activeFolder = GetActiveExplorerFolderAtiva();
                // The watcher is rebuilt only when the foreground Explorer folder actually
                // changes, not on every tick.
                if (!string.IsNullOrEmpty(activeFolder) && Directory.Exists(activeFolder) && activeFolder != folderAtualSelecionada)
                {
                    StopWatching();
                    StartWatching(activeFolder);
                    Console.WriteLine("OneUpWatcherClipbord Monitorando Path: " + activeFolder);
                }
            }
        }
        public void StartWatching(string folderPath)
        {
            // Disposing the old watcher first keeps only one folder watched at a time.
            StopWatching(); // Para o monitoramento anterior
            folderAtualSelecionada = folderPath;

            watcherClipBord = new FileSystemWatcher
            {
                Path = folderPath,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                Filter = "*.*",
                EnableRaisingEvents = true
            };

            watcherClipBord.Created += WatcherClipBordCreated;
            watcherClipBord.Changed += WatcherClipBordChanged;
            Console.WriteLine("OneUpWatcherClipbord Monitorando:" + folderPath);
        }
        
        private void WatcherClipBordCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                string fileName = Path.GetFileName(e.FullPath);
                // Only the placeholder file set on the clipboard triggers a download; any other
                // file created in the folder is ignored.
                if (!string.IsNullOrEmpty(fileName) && Path.GetFileName(fileName).Equals("MiviTroFile.tmp"))
                {
                    // The pasted placeholder is removed so it never stays in the user's folder; up
                    // to 10 tries 200 ms apart, about 2 s, cover the paste still holding it.
                    for (int i = 0; i < 10; i++)
                    {
                        if (File.Exists(e.FullPath))
                        {
                            try
                            {
                                fileChanged = true;
                                File.Delete(e.FullPath);
                                Console.WriteLine("OneUpWatcherClipbord Created Arquivo MiviTroFile.tmp excluído:" + e.FullPath);
                            }
                            catch { }
                        }
                        // Verifica se o arquivo foi realmente removido
                        if (!File.Exists(e.FullPath))
                        {
                            break; // Arquivo excluído, sai do loop
                        }
                        Thread.Sleep(200); // Aguarda 200 milissegundos antes de tentar novamente
                    }

                    Console.WriteLine("OneUpWatcherClipbord Created start download para o destiono: " + folderAtualSelecionada);
                    // Both Created and Changed can fire for one paste; the running flag lets only
                    // the first start a batch.
                    if (!downloadRunning)
                        DonwloadHost();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("OneUpWatcherClipbord WatcherClipBordCreated Gereal Erro: " + ex.Message + " trace: " + ex.StackTrace);
            }
            
        }
        private void WatcherClipBordChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                string fileName = Path.GetFileName(e.FullPath);
                if (!string.IsNullOrEmpty(fileName) && Path.GetFileName(fileName).Equals("MiviTroFile.tmp"))
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // Changed fires while the copy may still be writing, so deletion waits
                        // until an exclusive open works; 5 tries give about 1 s.
                        if (File.Exists(e.FullPath) && !CheckArquivoEmUso(e.FullPath))
                        {
                            try
                            {
                                fileChanged = true;
                                File.Delete(e.FullPath);
                                Console.WriteLine("OneUpWatcherClipbord Changed Arquivo MiviTroFile.tmp excluído:" + e.FullPath);
                            }
                            catch { }
                        }
                        // Verifica se o arquivo foi realmente removido
                        if (!File.Exists(e.FullPath))
                        {
                            break; // Arquivo excluído, sai do loop
                        }
                        Thread.Sleep(200); // Aguarda 200 milissegundos antes de tentar novamente
                    }

                    Console.WriteLine("OneUpWatcherClipbord Changed start download para o destiono: " + folderAtualSelecionada);
                    if (!downloadRunning)
                        DonwloadHost();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("OneUpWatcherClipbord WatcherClipBordChanged Erro ao obter a pasta ativa: " + ex.Message + " trace: " + ex.StackTrace);
            }
        }
        public void StopWatching()
        {
            try
            {
                if (watcherClipBord != null)
                {
                    watcherClipBord.EnableRaisingEvents = false;
                    watcherClipBord.Dispose();
                    watcherClipBord = null;
                }
                folderAtualSelecionada = null;
            }
            catch(Exception ex)
            {
                Console.WriteLine("OneUpWatcherClipbord StopWatching: " + ex.Message + " trace: " + ex.StackTrace);
            }

        }
        bool cancelarOperacao = false;
        /// <summary>
        /// Sets the cancel flag that the download loop checks, then stops watching and tracking and
        /// clears the clipboard so the placeholder cannot be pasted again.
        /// </summary>
        public void StopAplicacaoTotal()
        {
            try
            {
                cancelarOperacao = true;
                if (watcherClipBord != null)
                {
                    watcherClipBord.EnableRaisingEvents = false;
                    watcherClipBord.Dispose();
                    watcherClipBord = null;
                }
                if(timerCheckActiveFolder != null)
                {
                    timerCheckActiveFolder.Stop();
                }
                folderAtualSelecionada = null;
                if (progressDialog != null)
                {
                    progressDialog.StopProgressDialog();
                    progressDialog = null;
                }
                var clipboardThread = new Thread(() =>
                {
                    try
                    {
                        System.Windows.Forms.Clipboard.Clear();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("FileSystemWatcherColar Create Erro na thread do Clipboard: " + ex.StackTrace);
                    }
                });

                // Clipboard calls need a Single Thread Apartment thread.
                clipboardThread.SetApartmentState(ApartmentState.STA); // Clipboard exige Single Thread Apartment (STA)
                clipboardThread.Start();
            }
            catch(Exception ex)
            {
                Console.WriteLine("OneUpWatcherClipbord StopAplicacaoTotal: " + ex.Message + " trace: " + ex.StackTrace);
            }
        }
        public void PreparaListaPathFileDropHost(List<DadosClipBordFileDrop> listaPathFileDrop)
        {
            try
            {
                if(listaPathFileDrop != null && listaPathFileDrop.Count() > 0)
                {
                    // A copy is kept so later changes to the caller's list do not alter a running
                    // batch.
                    listaPathFileDropHost = new List<DadosClipBordFileDrop>(listaPathFileDrop);
                    if (listaTempFiles?.Count > 0)
                    {
                        // The placeholder path, not the remote files, goes on the clipboard;
                        // pasting it in Explorer creates the file the watcher reacts to.
                        Thread clipboardThread = new Thread(() =>
                        {
                            try
                            {
                                // 🔹 Criando o DataObject para armazenar os arquivos
                                System.Windows.Forms.DataObject dataObject = new System.Windows.Forms.DataObject();
                                dataObject.SetData(System.Windows.Forms.DataFormats.FileDrop, listaTempFiles.ToArray());

                                // 🔹 Definindo o DataObject na área de transferência
                                System.Windows.Forms.Clipboard.SetDataObject(dataObject, true);

                                Console.WriteLine("OneUpWatcherClipbord PreparaListaPathFileDropHost listaTempFiles: " + listaTempFiles.Count);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("FileSystemWatcherColar Create Erro na thread do Clipboard: " + ex.StackTrace);
                            }
                        });
                        clipboardThread.SetApartmentState(ApartmentState.STA);
                        clipboardThread.Start();
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("OneUpWatcherClipbord PreparaListaPathFileDropHost Erro: " + ex.Message + " trace: " + ex.StackTrace);
            }
        }
        private static bool CaminhoDentroDaPasta(string pastaBase, string caminho)
        {
            // A trailing separator is forced on the base so a sibling like "C:\\DataOld" does not
            // pass as inside "C:\\Data".
            string baseFull = Path.GetFullPath(pastaBase).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string caminhoFull = Path.GetFullPath(caminho);
            // Case is ignored because Windows paths are case insensitive.
            return caminhoFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        private static bool CheckArquivoEmUso(string filePath)
        {
            try
            {
                // FileShare.None fails whenever any other handle is open, which is taken as in
                // use. A missing file also throws an IOException and so reads as in use.
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false; // Se conseguiu abrir, o arquivo não está em uso
                }
            }
            catch (IOException)
            {
                return true; // Se a exceção ocorrer, o arquivo está bloqueado
            }
        }
        private string GetActiveExplorerFolderAtiva()
        {
            string folderPath = null;
            try
            {
                handleJanelaAtiva = GetForegroundWindow();
                StringBuilder className = new StringBuilder(256);
                GetClassName(handleJanelaAtiva, className, className.Capacity);

                // The desktop window yields no folder, so the desktop is never watched.
                if (className.ToString() == "Progman")
                {
                    folderPath = null;
                    Console.WriteLine("Endereço da área de trabalho: " + folderPath);
                }
                else
                {
                    // Quick test that some Explorer window exists before the costlier
                    // Shell.Application query.
                    IntPtr intPtr = FindWindowEx(IntPtr.Zero, IntPtr.Zero, CabinetWClass, null);
                    if (intPtr != IntPtr.Zero)
                    {
                        // Processa como janela do Explorer de Arquivos
                        dynamic shellWindows = Activator.CreateInstance(Type.GetTypeFromProgID(ShellApplication));
                        foreach (dynamic window in shellWindows.Windows())
                        {
                            IntPtr hwnd = new IntPtr((int)window.HWND);
                            // The foreground handle is kept in a field so later dialogs can be
                            // parented to the same Explorer window.
                            if (hwnd == handleJanelaAtiva)
                            {
                                string locationUrl = window.LocationURL;
                                if (!string.IsNullOrEmpty(locationUrl))
                                {
                                    // LocationURL is a file URI; LocalPath turns it into a plain
                                    // Windows path. Special views with no file URI give an empty
                                    // string and are skipped.
                                    folderPath = new Uri(locationUrl).LocalPath;
                                    break;
                                }
                            }
                        }
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(shellWindows);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Timer cheGetEndereco Erro: " + ex.Message + " tarce: " + ex.StackTrace);
            }
            finally
            {
                try
                {
                    // Anything that is not an existing directory, including null, comes back as
                    // null.
                    if (!Directory.Exists(folderPath))
                    {
                        folderPath = null;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Timer cheGetEndereco Erro: " + ex.Message + " tarce: " + ex.StackTrace);
                }
                
            }
            return folderPath;
        }
        private readonly object fileLock = new object();
        long totalBytesReadGlobal = 0;
        DateTime downlaodStartTimeTaxa = new DateTime();
        bool downloadRunning = false;
        private async void DonwloadHost()
        {
            Console.WriteLine("OneUpWatcherClipbord DonwloadHost iniciou");
            downloadRunning = true;
            try
            {
                if (listaPathFileDropHost?.Count > 0)
                {
                    if (cancelarOperacao) return;
                    // The folder is captured once, so a change of the watched folder mid-batch
                    // does not move the destination.
                    string pathFolderLoalDestino = folderAtualSelecionada;
                    progressDialog.StartProgressDialog(handleJanelaAtiva);
                    progressDialog.SetProgress(0, 100);
                    totalBytesReadGlobal = 0;
                    downlaodStartTimeTaxa = DateTime.Now;
                    // Directory entries still add their size to the total, but only files count
                    // toward the item total shown.
                    long downloadBytesSomaTotalArquivosReceber = listaPathFileDropHost.Sum(file => file.TamanhoArquivo);
                    int downloadQuantidadeTotalListaParaReceber = listaPathFileDropHost.Count(item => !item.TipoDiretorio);
                    string downloadBytesSomaTotalArquivosReceberStr = UtilDiversos.FormataTamanhoArquivo(downloadBytesSomaTotalArquivosReceber);
                    // The number of names already present is passed to the overwrite dialog so it
                    // can show how many conflicts exist.
                    int countArquivoSubstituir = listaPathFileDropHost.Count(dados =>
                    {
                        try
                        {
                            return System.IO.File.Exists(System.IO.Path.Combine(pathFolderLoalDestino, dados.NomeItem));
                        }
                        catch (Exception ex)
                        {
                            // Loga a exceção e indica que o arquivo não foi encontrado
                            Console.WriteLine("Erro ao verificar o arquivo: " + ex.Message);
                            return false;
                        }
                    });
                    List<string> listaArquivosCopiados = new List<string>();
                    TaskCompletionSource<bool> taskCompletionSource = null;
                    int downloadQuantidadeArquivosRecebidos = 0;
                    int progressPercentageAnterior = -1;
                    Dictionary<string, CadFileReceiveRemoteHost> fileStreams = new Dictionary<string, CadFileReceiveRemoteHost>();
                    if (receivedClipBordFileDropParaHost == null)
                    {
                        // The handler is built once per batch and captures this call's locals
                        // (fileStreams, counters, taskCompletionSource), so packets always land in
                        // the current batch's state.
                        receivedClipBordFileDropParaHost = (idcadcliente, idcadUser, fileDropStream) =>
                        {
                            Console.WriteLine("OneUpWatcherClipbord receivedClipBordFileDropParaManager Arquivo recebido com sucesso iniciou");
                            try
                            {
                                if (fileDropStream != null && fileDropStream.Buffer != null)
                                {
                                    // Packets arrive on the WCF callback thread; the lock keeps
                                    // writes, byte counters and the dictionary consistent while
                                    // the loop thread adds entries.
                                    lock (fileLock)
                                    {
                                        try
                                        {
                                            // Packets are matched to open files by the remote full
                                            // path, which is the key the loop stores below.
                                            if (fileStreams.ContainsKey(fileDropStream.FilePathFull))
                                            {
                                                CadFileReceiveRemoteHost fileReceive = fileStreams[fileDropStream.FilePathFull];
                                                if (fileReceive != null && fileReceive.FilePathFull == fileDropStream.FilePathFull)
                                                {
                                                    fileReceive.OutputFileStream.Write(fileDropStream.Buffer, 0, fileDropStream.Buffer.Length);
                                                    fileReceive.TotalBytesReceived += fileDropStream.Buffer.Length;
                                                    totalBytesReadGlobal += fileDropStream.Buffer.Length;
                                                    TimeSpan elapsedTime = DateTime.Now - downlaodStartTimeTaxa;
                                                    // Percent is taken over the summed size of every
                                                    // listed item, not of the current file, so the bar
                                                    // runs once across the whole batch. Example: 30 MB
                                                    // received of a 120 MB total gives 25. A batch of
                                                    // empty files has no total and shows 100.
                                                    int progressPercentage = downloadBytesSomaTotalArquivosReceber > 0 ? (int)(totalBytesReadGlobal * 100 / downloadBytesSomaTotalArquivosReceber) : 100;

                                                    // The dialog is only touched when the whole percent
                                                    // changes, so a stream of small packets causes at
                                                    // most about 100 title and line updates per batch.
                                                    if (progressPercentage != progressPercentageAnterior)
                                                    {
                                                        progressPercentageAnterior = progressPercentage;
                                                        double taxa = 0;
                                                        if (elapsedTime.TotalSeconds > 0 && fileDropStream.FileLenght > 0)
                                                        {
                                                            // Rate is the average since the batch began, in MB
                                                            // per second. Example: 50 MB after 10 s gives 5.00
                                                            // MB/s; 0.5 MB after 1 s is under 1 and shows as
                                                            // 512.00 KB/s.
                                                            taxa = totalBytesReadGlobal / elapsedTime.TotalSeconds / (1024 * 1024); // Taxa em MB por segundo
                                                        }
                                                        string taxaFormatada;
                                                        if (taxa < 1)
                                                        {
                                                            taxaFormatada = $"Taxa: {(taxa * 1024):F2} KB/s";
                                                        }
                                                        else
                                                        {
                                                            taxaFormatada = $"Taxa: {taxa:F2} MB/s";
                                                        }
                                                        string title = $"Copiando {downloadQuantidadeTotalListaParaReceber} iten's ({UtilDiversos.FormataTamanhoArquivo(totalBytesReadGlobal)} de {downloadBytesSomaTotalArquivosReceberStr})";
                                                        progressDialog.SetTitle(title);
                                                        string line1 = $"Item {downloadQuantidadeArquivosRecebidos} de {downloadQuantidadeTotalListaParaReceber} {taxaFormatada}";
                                                        progressDialog.SetLine(1, line1, false, IntPtr.Zero);
                                                        progressDialog.SetProgress((uint)progressPercentage, 100);
                                                        progressDialog.Timer(PDTIMER.Pause, IntPtr.Zero);
                                                        Thread.Sleep(100);
                                                        progressDialog.Timer(PDTIMER.Resume, IntPtr.Zero);
                                                    }

                                                    // The host's hash is read only from packet 1, so it
                                                    // must arrive before the file completes for the
                                                    // comparison below to match.
                                                    if (fileDropStream.NumeroPacote == 1 && fileDropStream.hashArquivo != null)
                                                    {
                                                        fileReceive.HashArquivoHost = fileDropStream.hashArquivo;
                                                        Console.WriteLine("OneUpWatcherClipbord receivedClipBordFileDropParaManager fileDropStream.NumeroPacote: " + fileDropStream.NumeroPacote + " hashArquivoHost: " + fileReceive.HashArquivoHost);
                                                    }
                                                    // The file counts as complete once the bytes
                                                    // received reach the length announced in the remote
                                                    // list, not anything sent in the packets.
                                                    if (fileReceive.TotalBytesReceived >= fileReceive.FileLenght)
                                                    {
                                                        // The stream is closed before hashing so the full
                                                        // contents are flushed to disk and the file can be
                                                        // opened again for reading.
                                                        fileReceive.OutputFileStream.Close();
                                                        try
                                                        {
                                                            string destinationFilePathAux = fileReceive.DestinationFilePath;
                                                            if (!string.IsNullOrEmpty(destinationFilePathAux) && SystemIOFile.Exists(destinationFilePathAux))
                                                            {
                                                                string hashArquivoLocal = UtilDiversos.CalculateSHA256(@destinationFilePathAux);
                                                                // On a hash mismatch the file is renamed with the
                                                                // "_OneFail" suffix and left out of the clipboard
                                                                // list; if that name already exists the mismatched
                                                                // file stays under its own name, still off the
                                                                // clipboard.
                                                                if (hashArquivoLocal != fileReceive.HashArquivoHost)
                                                                {
                                                                    var pathFail = destinationFilePathAux + "_OneFail";
                                                                    if (!File.Exists(pathFail))
                                                                    {
                                                                        File.Move(destinationFilePathAux, pathFail);
                                                                        Console.WriteLine("OneUpWatcherClipbord receivedClipBordFileDropParaManager arquivo nao Assinado!!!");
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    listaArquivosCopiados.Add(destinationFilePathAux);
                                                                }
                                                                Console.WriteLine("OneUpWatcherClipbord hashArquivoLocal: " + hashArquivoLocal);
                                                            }
                                                            Console.WriteLine("OneUpWatcherClipbord receivedClipBordFileDropParaManager finalizou path: " + destinationFilePathAux + Environment.NewLine);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Console.WriteLine("OneUpWatcherClipbord receivedClipBordFileDropParaManager Geral Erro Libera File ou Move: " + ex.Message + " trace: " + ex.StackTrace + Environment.NewLine);
                                                        }
                                                        // Removing the entry makes any later packets for the
                                                        // same remote path be dropped by the ContainsKey
                                                        // check above.
                                                        fileStreams.Remove(fileDropStream.FilePathFull);
                                                        // Releases the await in the download loop so the
                                                        // next item is requested; without it the loop waits
                                                        // for good on this file.
                                                        taskCompletionSource?.TrySetResult(true);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine("OneUpWatcherClipbord Donwload receivedClipBordFileDropParaManager look: " + ex.Message + " trace: " + ex.StackTrace);
                                            SystemIOFile.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogBraveZaWathcherErro.log", "BraveZa  Donwload receivedClipBordFileDropParaManager look: " + ex.Message + " trace: " + ex.StackTrace + Environment.NewLine);
                                            // The item failed (a write error, for example): the loop moves on.
                                            taskCompletionSource?.TrySetResult(false);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("OneUpWatcherClipbord Donwload receivedClipBordFileDropParaManager: " + ex.Message + " trace: " + ex.StackTrace);
                                SystemIOFile.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogBraveZaWathcherErro.log", "BraveZa  Donwload receivedClipBordFileDropParaManager: " + ex.Message + " trace: " + ex.StackTrace + Environment.NewLine);
                                // Marks the current item as failed but still lets the loop move on
                                // to the next one.
                                taskCompletionSource?.TrySetResult(false);
                            }
                        };
                        callbackServerRemoto.ReceivedClipBorFileDropParaHostAux += receivedClipBordFileDropParaHost;
                    }
                    bool aplicatParaTodos = false;
                    bool substituirArquivo = false;
                    foreach (var pathFileRemote in listaPathFileDropHost)
                    {
                        if (progressDialog.HasUserCancelled()) break;
                        progressPercentageAnterior = -1;
                        if (cancelarOperacao) break;
                        if (!string.IsNullOrEmpty(pathFileRemote.PathFullArquivo))
                        {
                            try
                            {
                                // Counted before the checks, so skipped and refused items still
                                // advance the "Item n of m" number.
                                downloadQuantidadeArquivosRecebidos++;
                                // NomeItem comes from the remote side, so the joined path is
                                // checked below to stay inside the destination folder.
                                string destinationFilePath = Path.Combine(pathFolderLoalDestino, pathFileRemote.NomeItem);
                                // Names such as "..\\x" or an absolute path resolve outside the
                                // folder and are skipped without being requested.
                                if (!CaminhoDentroDaPasta(pathFolderLoalDestino, destinationFilePath))
                                {
                                    Console.WriteLine("OneUpWatcherClipbord Donwload foreach nome de item invalido ignorado: " + pathFileRemote.NomeItem);
                                    continue;
                                }
                                // 🔹 Prepara os paths formatados
                                string origem = $"De: {pathFileRemote.NomeItem} (Rede)";
                                string destino = $"Para: {pathFolderLoalDestino}";
                                // 🔹 Atualiza as linhas do progress dialog para mostrar o path de origem e destino
                                progressDialog.SetLine(2, origem, false, IntPtr.Zero);
                                progressDialog.SetLine(3, destino, false, IntPtr.Zero);

                                if (SystemIOFile.Exists(destinationFilePath))
                                {
                                    // Once "apply to all" is ticked, the last answer is reused for
                                    // every later existing file without asking again.
                                    if (!aplicatParaTodos)
                                    {
                                        try
                                        {
                                            // The dialog runs off the awaiting context so the
                                            // callback thread stays free; the flags it sets are
                                            // read after the await.
                                            substituirArquivo = await Task.Run(() =>
                                            {
                                                FileInfo fileInfoLocal = new FileInfo(destinationFilePath);
                                                var resultOne = FrmMessaBoxFile.ShowDialog(handleJanelaAtiva, pathFileRemote.NomeItem, pathFileRemote.NomeItem, pathFolderLoalDestino, "", fileInfoLocal.LastWriteTime.ToString(), pathFileRemote.TamanhoArquivo, fileInfoLocal.Length, countArquivoSubstituir);
                                                Console.WriteLine("ShowDialog resultado: " + resultOne.Resultado + " AplicarParaTodos: " + resultOne.AplicarParaTodos);

                                                if (resultOne.AplicarParaTodos)
                                                {
                                                    Console.WriteLine("Aplicar ação para todos os arquivos");
                                                    aplicatParaTodos = true;
                                                }
                                                if (resultOne.Resultado == System.Windows.Forms.DialogResult.Yes)
                                                {
                                                    Console.WriteLine("Arquivo será substituído.");
                                                    return true;
                                                }
                                                else if (resultOne.Resultado == System.Windows.Forms.DialogResult.No)
                                                {
                                                    Console.WriteLine("Arquivo não será substituído.");
                                                    return false;
                                                }
                                                else if (resultOne.Resultado == System.Windows.Forms.DialogResult.Cancel)
                                                {
                                                    Console.WriteLine("Operação cancelada pelo usuário.");
                                                    // Cancel stops the batch: the file is skipped now
                                                    // and the loop's cancel check ends later iterations.
                                                    cancelarOperacao = true;
                                                    return false;
                                                }
                                                return false;
                                            });

                                            if (substituirArquivo)
                                            {
                                                Console.WriteLine("Iniciando substituição do arquivo...");
                                            }
                                            else
                                            {
                                                Console.WriteLine("Arquivo ignorado.");
                                                continue;
                                            }
                                            // Only reached when the answer was replace, since a
                                            // refusal already continued above.
                                            if (cancelarOperacao) break;
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine("OneUpWatcherClipbord Donwload foreach arquivo existe: " + ex.Message + " trace: " + ex.StackTrace);
                                            SystemIOFile.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogBraveZaWathcherErro.log", "OneUpWatcherClipbord receivedClipBordFileDropParaManager dentro do foreach Arquivo Existe Erro: " + ex.Message + " trace: " + ex.StackTrace + Environment.NewLine);
                                        }
                                    }
                                    else if (!substituirArquivo)
                                    {
                                        continue;
                                    }
                                }
                                // A file that is locked is not deleted here; opening it with
                                // FileMode.Create below then throws and the item is logged and
                                // skipped.
                                if (substituirArquivo && !CheckArquivoEmUso(destinationFilePath))
                                {
                                    try
                                    {
                                        SystemIOFile.Delete(destinationFilePath);
                                        Console.WriteLine("Arquivo será substituído.");
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("OneUpWatcherClipbord Donwload foreach delete arquivo exixtente Erro: " + ex.Message + " trace: " + ex.StackTrace);
                                        SystemIOFile.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogBraveZaWathcherErro.log", "OneUpWatcherClipbord receivedClipBordFileDropParaManager dentro do foreach delete arquivo exixtente Erro " + ex.Message + " trace: " + ex.StackTrace + Environment.NewLine);
                                    }
                                }
                                // Aguarde até o download desse arquivo ser concluído
                                taskCompletionSource = new TaskCompletionSource<bool>();
                                // Registered before the request goes out, so the first packet
                                // already finds its open stream. FileMode.Create truncates any
                                // file still present at the destination.
                                lock (fileLock)
                                {
                                    fileStreams[pathFileRemote.PathFullArquivo] = new CadFileReceiveRemoteHost
                                    {
                                        FilePathFull = pathFileRemote.PathFullArquivo,
                                        FileLenght = pathFileRemote.TamanhoArquivo,
                                        OutputFileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None),
                                        DestinationFilePath = destinationFilePath,
                                        TipoDiretorio = pathFileRemote.TipoDiretorio
                                    };
                                }
                                // The request is skipped when the channel is absent or faulted; no
                                // packet will come, so the item fails and the loop moves on.
                                if (callbackServerRemoto != null && callbackServerRemoto.onViewerClient != null && ((ICommunicationObject)callbackServerRemoto.onViewerClient).State != CommunicationState.Faulted)
                                {
                                    callbackServerRemoto.onViewerClient.SendPedidoCopiarFileDrop(cadUsuarioLocal.idcliente, cadUsuarioLocal.id, cadUsuarioLocal.id, "manager_adm", true, pathFileRemote.PathFullArquivo);
                                }
                                else taskCompletionSource.TrySetResult(false);
                                Console.WriteLine("OneUpWatcherClipbord Donwload foreach fez callbackServerRemoto.onViewerClient.SendPedidoCopiarFileDrop");
                                // Files are fetched one at a time; the next request goes out only
                                // after this one completes.
                                await taskCompletionSource.Task;
                                // Pequeno delay para garantir que os arquivos sejam liberados antes da próxima iteração
                                await Task.Delay(100);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("OneUpWatcherClipbord Donwload foreach: " + ex.Message + " trace: " + ex.StackTrace);
                                SystemIOFile.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogBraveZaWathcherErro.log", "OneUpWatcherClipbord receivedClipBordFileDropParaManager dentro do foreach Erro: " + ex.Message + " trace: " + ex.StackTrace + Environment.NewLine);
                            }
                        }
                    }
                    // Items that did not finish (a failed request, a cancelled batch) leave no
                    // destination file locked; later packets for them are dropped.
                    lock (fileLock)
                    {
                        foreach (CadFileReceiveRemoteHost restante in fileStreams.Values) try { restante.OutputFileStream.Close(); } catch { }
                        fileStreams.Clear();
                    }
                    // Short pause so the last file handles are released before the paths go to the
                    // clipboard.
                    await Task.Delay(1000);
                    // Only files whose hash matched the host's are put on the clipboard.
                    if (listaArquivosCopiados != null && listaArquivosCopiados.Count > 0)
                    {
                        // Envolve a operação do clipboard em uma thread com single-threaded apartment (STA)
                        var clipboardThread = new Thread(() =>
                        {
                            try
                            {
                                // 🔹 Criando o DataObject para armazenar os arquivos
                                System.Windows.Forms.DataObject dataObjectPaste = new System.Windows.Forms.DataObject();
                                dataObjectPaste.SetData(System.Windows.Forms.DataFormats.FileDrop, listaArquivosCopiados.ToArray());

                                // 🔹 Definindo o DataObject na área de transferência
                                System.Windows.Forms.Clipboard.SetDataObject(dataObjectPaste, true);
                                Console.WriteLine("FileSystemWatcherClipBordy download Clipboard SetData Arquivos Copiados: " + listaArquivosCopiados.Count);

                                // Agora, a lista de arquivos copiados está no Clipboard e pode ser colada.
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("FileSystemWatcherClipBordy download Erro na thread do Clipboard SetData: " + ex.StackTrace);
                            }
                        });

                        clipboardThread.SetApartmentState(ApartmentState.STA);
                        clipboardThread.Start();
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("OneUpWatcherClipbord Donwload Geral: " + ex.Message + " trace: " + ex.StackTrace);
                SystemIOFile.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "\\LogBraveZaWathcherErro.log", "BraveZa  Donwload Geral Erro: " + ex.Message + " trace: " + ex.StackTrace + Environment.NewLine);
            }
            finally
            {
                // Cleared in finally so an exception still lets a new paste start another batch.
                downloadRunning = false;
                Console.WriteLine("Download finalizado.");
                progressDialog?.StopProgressDialog();
                // A cancel (overwrite dialog or StopAplicacaoTotal) ends this batch only; the next
                // paste downloads again.
                cancelarOperacao = false;
                // Unsubscribing and clearing the field makes the next batch build a fresh handler
                // bound to its own state.
                if (callbackServerRemoto != null) callbackServerRemoto.ReceivedClipBorFileDropParaHostAux -= receivedClipBordFileDropParaHost;
                receivedClipBordFileDropParaHost = null;
            }
        }
    }
}
