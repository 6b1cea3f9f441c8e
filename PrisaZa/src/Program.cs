/*
 * Entry point of the server. It fills the static ServiceGlobal instance from the database, opens
 * two ServiceHosts on the net.tcp addresses in App.config, and then runs VerificaStatus on a timer
 * until Ctrl+C. The hosts are built from types, not from the serviceGlobal instance. Hosted calls
 * therefore see what it loaded only through shared static members such as
 * ServiceGlobal.listClienteContrato.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace PrisaZa
{
    public static class Program
    {
        /// <summary>
        /// Used only by Main's startup and the timer. WCF does not use this instance to serve
        /// calls.
        /// </summary>
        public static ServiceGlobal serviceGlobal = new ServiceGlobal();

        static void Main()
        {
            IniciaServidor();
            // The setting is in seconds, so 30 gives 30000 ms. A missing key converts to 0, and a
            // Timer with period 0 fires once. Text that is not a number throws FormatException.
            // Values above 2147483 overflow the multiplication.
            int intervalo = Convert.ToInt32(ConfigurationManager.AppSettings["intervaloVerificacaoSegundos"]) * 1000;
            // Callbacks run on thread-pool threads and can overlap if one check takes longer than
            // the interval.
            using (Timer timer = new Timer(_ => VerificaStatus(), null, intervalo, intervalo))
            {
                ManualResetEvent parar = new ManualResetEvent(false);
                // Cancelling the default termination lets WaitOne return. The using block then
                // disposes the timer and the final message prints.
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; parar.Set(); };
                parar.WaitOne();
            }
            Console.WriteLine("PrisaZa finalizado.");
        }

        // Carrega do banco contratos, managers, computadores e o último Util, e abre os endpoints net.tcp do App.config.
        public static void IniciaServidor()
        {
            // These run in sequence before the hosts open, so the lists are filled before any
            // client can connect.
            serviceGlobal.preencheListaClienteServer();
            serviceGlobal.preencheListaUsuarioManager();
            serviceGlobal.preencheListaUsuarioServer();
            serviceGlobal.preencheListaUsuarioServerUtil();
            serviceGlobal.SetNumeroVersao(ConfigurationManager.AppSettings["versaoAgente"]);
            Console.WriteLine("PrisaZa contratos carregados: " + ServiceGlobal.listClienteContrato.Count);

            AbreHost(typeof(Service), typeof(IService), "enderecoService", typeof(IServiceMonitorView), "enderecoServiceMonitorView");
            AbreHost(typeof(ServiceGlobal), typeof(IServiceGlobal), "enderecoServiceGlobal");
        }

        // Computadores e managers sem pulso ficam offline; as listas de log são limpas automaticamente.
        public static void VerificaStatus()
        {
            // Checks the pulse status client by client, for every loaded contract.
            foreach (int idcadcliente in ServiceGlobal.listClienteContrato.Keys)
            {
                serviceGlobal.CheckUserStatusUsuario(idcadcliente);
            }
            serviceGlobal.ClearListaLogErros(null, true);
        }

        public static NetTcpBinding CriaBinding()
        {
            // SecurityMode.None sends messages without transport security. The default 65536-byte
            // limit would reject large Util or list messages. In buffered mode MaxBufferSize must
            // equal MaxReceivedMessageSize.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return binding;
        }

        // contratosEChaves: pares contrato, chave do endereço no App.config.
        private static void AbreHost(Type servico, params object[] contratosEChaves)
        {
            ServiceHost host = new ServiceHost(servico);
            // Example: the first AbreHost call passes four items, so i=0 adds IService and i=2
            // adds IServiceMonitorView. An odd count throws IndexOutOfRangeException, and items
            // out of order fail the casts.
            for (int i = 0; i < contratosEChaves.Length; i += 2)
            {
                string endereco = ConfigurationManager.AppSettings[(string)contratosEChaves[i + 1]];
                host.AddServiceEndpoint((Type)contratosEChaves[i], CriaBinding(), endereco);
                Console.WriteLine("PrisaZa ouvindo " + ((Type)contratosEChaves[i]).Name + " em " + endereco);
            }
            // Um computador ou manager mantém uma sessão aberta em cada serviço: sem limite de sessões.
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = int.MaxValue, MaxConcurrentCalls = int.MaxValue, MaxConcurrentInstances = int.MaxValue });
            host.Open();
        }
    }
}
