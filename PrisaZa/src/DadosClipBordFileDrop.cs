using System;
using System.Runtime.Serialization;

namespace PrisaZa
{
    /// <summary>
    /// DataContract means only members marked DataMember are serialized; an unmarked property is
    /// silently dropped from the payload.
    /// </summary>
    [DataContract]
    public class DadosClipBordFileDrop 
    {
        [DataMember]
        public int IdItem { get; set; }
        [DataMember]
        public string NomeItem { get; set; }
        [DataMember]
        public string PathFullArquivo { get; set; }
        [DataMember]
        public string DiretorioArquivo { get; set; }
        [DataMember]
        public string DiretorioPaiArquivo { get; set; }
        [DataMember]
        public long TamanhoArquivo { get; set; }
        /// <summary>
        /// Every item carries the list count so the receiver can tell when the whole drop has
        /// arrived.
        /// </summary>
        [DataMember]
        public int QuantidadeCountLista { get; set; }
        [DataMember]
        public bool TipoDiretorio { get; set; }
       
        
    }

    [DataContract]
    public class DadosClipBordFileDropStreamRead
    {
        /// <summary>
        /// BytesRead, not Buffer.Length, gives the valid byte count; the last chunk may be partly
        /// filled.
        /// </summary>
        [DataMember]
        public byte[] Buffer { get; set; }
        [DataMember]
        public int BytesRead { get; set; }
        [DataMember]
        public string Checksum { get; set; }
    }

    /// <summary>
    /// Not a DataContract, so its public properties are serialized with default contract rules.
    /// </summary>
    public class FileOneTransfer
    {
        public int listCount { get; set; }
        public bool firstFile { get; set; }
        public bool lastFile { get; set; }
        public string filename { get; set; }
        /// <summary>
        /// Int32 length caps a file near 2 GB, unlike the long sizes elsewhere.
        /// </summary>
        public int lenFile { get; set; }
        public byte[] infoStreamFileInfo { get; set; }
        public byte[] contentStream { get; set; }
    }
}
