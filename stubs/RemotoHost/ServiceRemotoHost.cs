// Stand-in do computador remoto (um servidor que comanda outras máquinas, que não é refeito aqui):
// hospeda IServiceRemoto nesta máquina e responde a SendPedidoCopiarFileDrop lendo o arquivo pedido e
// devolvendo-o pelo callback em pacotes FileDropStream (NumeroPacote a partir de 1, SHA-256 no pacote 1).
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using BraveZa.Class;
using PrisaZa;

namespace RemotoHost
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ServiceRemotoHost : IServiceRemoto
    {
        public const string EnderecoPadrao = "net.tcp://localhost:8741/BraveZa/ServiceRemoto";
        private const int TamanhoPacote = 64 * 1024;

        public void SendPedidoCopiarFileDrop(int idcadcliente, int idcadUserOrigem, int idcadUserDestino, string nomeUserManager, bool paraHost, string filePathFull)
        {
            try
            {
                IReceiveServiceRemoto callback = OperationContext.Current.GetCallbackChannel<IReceiveServiceRemoto>();
                string hash = UtilDiversos.CalculateSHA256(filePathFull);
                using (FileStream arquivo = File.OpenRead(filePathFull))
                {
                    int numeroPacote = 0;
                    long totalLido = 0;
                    do
                    {
                        byte[] buffer = new byte[Math.Min(TamanhoPacote, arquivo.Length - totalLido)];
                        int lidos = arquivo.Read(buffer, 0, buffer.Length);
                        totalLido += lidos;
                        numeroPacote++;
                        callback.ReceiveClipBordFileDropParaHost(idcadcliente, idcadUserOrigem, new FileDropStream
                        {
                            FilePathFull = filePathFull, Buffer = buffer, FileLenght = arquivo.Length, TotalBytesRead = totalLido,
                            NumeroPacote = numeroPacote, hashArquivo = numeroPacote == 1 ? hash : null
                        });
                    } while (totalLido < arquivo.Length);
                    Console.WriteLine("RemotoHost enviou " + filePathFull + " em " + numeroPacote + " pacote(s)");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("RemotoHost SendPedidoCopiarFileDrop Erro: " + filePathFull + " - " + e.Message);
            }
        }

        public static ServiceHost Abre(string endereco)
        {
            ServiceHost host = new ServiceHost(typeof(ServiceRemotoHost));
            host.AddServiceEndpoint(typeof(IServiceRemoto), PrisaZa.Program.CriaBinding(), endereco);
            host.Open();
            Console.WriteLine("RemotoHost ouvindo em " + endereco);
            return host;
        }

        // Uso: RemotoHost.exe [endereço net.tcp]; Ctrl+C para sair.
        static void Main(string[] args)
        {
            using (Abre(args.Length > 0 ? args[0] : EnderecoPadrao))
            {
                ManualResetEvent parar = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; parar.Set(); };
                parar.WaitOne();
            }
        }
    }
}
