using System.IO;
using System.ServiceModel;
using PrisaZa;

namespace BraveZa.Class
{
    public delegate void ReceivedClipBordFileDropParaHost(int idcadcliente, int idcadUser, FileDropStream fileDropStream);

    /// <summary>
    /// Serviço do computador remoto que entrega os arquivos do file-drop, um pedido por arquivo.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IReceiveServiceRemoto))]
    public interface IServiceRemoto
    {
        [OperationContract(IsOneWay = true)]
        void SendPedidoCopiarFileDrop(int idcadcliente, int idcadUserOrigem, int idcadUserDestino, string nomeUserManager, bool paraHost, string filePathFull);
    }

    public interface IReceiveServiceRemoto
    {
        // Um pacote do arquivo pedido: NumeroPacote a partir de 1, hashArquivo (SHA-256) no pacote 1.
        [OperationContract(IsOneWay = true)]
        void ReceiveClipBordFileDropParaHost(int idcadcliente, int idcadUser, FileDropStream fileDropStream);
    }

    /// <summary>
    /// Objeto de retorno do cliente: guarda o canal duplex com o serviço remoto (onViewerClient) e
    /// repassa cada pacote recebido ao evento ReceivedClipBorFileDropParaHostAux.
    /// </summary>
    public class CallbackServerRemoto : IReceiveServiceRemoto
    {
        public IServiceRemoto onViewerClient { get; set; }

        public event ReceivedClipBordFileDropParaHost ReceivedClipBorFileDropParaHostAux;

        public void ReceiveClipBordFileDropParaHost(int idcadcliente, int idcadUser, FileDropStream fileDropStream)
        {
            ReceivedClipBorFileDropParaHostAux?.Invoke(idcadcliente, idcadUser, fileDropStream);
        }
    }

    public class CadFileReceiveRemoteHost
    {
        public string FilePathFull { get; set; }
        public long FileLenght { get; set; }
        public FileStream OutputFileStream { get; set; }
        public string DestinationFilePath { get; set; }
        public bool TipoDiretorio { get; set; }
        public long TotalBytesReceived { get; set; }
        public string HashArquivoHost { get; set; }
    }
}
