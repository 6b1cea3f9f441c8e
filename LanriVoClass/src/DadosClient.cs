/*
 * Plain data holders with no logic. DadosClient keeps a client's connection state, counters and
 * adm flag and points to one DadosChat, which carries a current message and a list of
 * MessageReceived entries with the same fields plus origem and adicionada.
 */
using System.Collections.Generic;

namespace LanriVo.Class
{
public class DadosClient
    {
        public bool conectado { get; set; }
        public string nome { get; set; }
        public string assinatura { get; set; }
        public string grupo { get; set; }
        public int countPulso { get; set; }
        public int countMsg { get; set; }
        public bool adm { get; set; }
        /// <summary>
        /// Stays null until assigned, since nothing here creates it.
        /// </summary>
        public DadosChat dadosChat { get; set; }
    }

    public class DadosChat
    {
        public string nomeclient { get; set; }
        public string nomeconsultor { get; set; }
        public string msg { get; set; }
        /// <summary>
        /// A plain string, so its format depends on whoever fills it.
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// Also null by default, since no list is created here.
        /// </summary>
        public List<MessageReceived> listaMsg { get; set; }
    }

    public class MessageReceived
    {
        public string nomeclient { get; set; }
        public string nomeconsultor { get; set; }
        public string msg { get; set; }
        public string data { get; set; }
        public string origem { get; set; }
        public bool adicionada { get; set; }
    }
}
