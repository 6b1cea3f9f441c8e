using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Sockets;
using System.Management;

namespace PrisaZa
{
    /// <summary>
    /// Callback contract for the monitor view. Every operation is one-way: the sender does not wait
    /// for the receiver to finish, and exceptions on the receiving side do not come back to it.
    /// </summary>
    public interface IReceiveIServiceMonitorView
    {
        [OperationContract(IsOneWay = true)]
        void ReceiveMonitorHostInfo(int idcadusuario, List<Monitores> listaMonitores);

        [OperationContract(IsOneWay = true)]
        void ReceivePulso(int idcadusuario);

        /// <summary>
        /// Carries the sender's id and name, unlike ReceiveComandoGlobal, which has only the name.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReceiveComandoRemoto(int idUserManager, string nomeUserManager, int idcadUserDestino, string comando, string valueStr, string valueStrAux, int value2, int value3);

        [OperationContract(IsOneWay = true)]
        void ReceiveScreenPrintScreenManual(ClassResolucao classResolucao, int idcadUserOrigem);

        [OperationContract(IsOneWay = true)]
        void ReceiveText(int idcadUserOrigem, byte[] imgByte);

        [OperationContract(IsOneWay = true)]
        void ReceiveImage(int idcadUserOrigem, byte[] imgByte);
    }

    /// <summary>
    /// Callback contract for global events. It is also one-way only, so none of these calls can
    /// return a result or confirm delivery.
    /// </summary>
    public interface IReceiveServiceGlobal
    {
        [OperationContract(IsOneWay = true)]
        void ReceiveLogin(int idcadusuario, int idCadCliente);

        [OperationContract(IsOneWay = true)]
        void ReceivePulso(int idcadusuario);

        [OperationContract(IsOneWay = true)]
        void ReceiveComandoGlobal(string nomeUserManager, int idcadUserDestino, string comando, string valueStr, string valueStrAux, int value2, int value3);

        [OperationContract(IsOneWay = true)]
        void ReceiveComando(string nomeUserManager, int idcadUserDestino, string comando, string value, int value2, int value3);

        /// <summary>
        /// lastFileList tells the receiver whether this is the final file of an update list sent
        /// one file per call.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReceiveCheckUpdateSistema(int idcadusuario, CadFileUpdate cadFileUpdate, bool lastFileList);

        [OperationContract(IsOneWay = true)]
        void ReceiveImgScreen(int idcadUserEmitente, string filename, byte[] imageScreen);

        [OperationContract(IsOneWay = true)]
        void ReceiveScreenRemotoSync(ClassResolucao classResolucao, int idcadUserOrigem);

        [OperationContract(IsOneWay = true)]
        void ReceiveUtil(int idcadUserOrigem, Util classUtil);

        [OperationContract(IsOneWay = true)]
        void SendListaCliente(List<CadUsuarioServer> listaUsuarios);
    }
}
