using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


namespace PrisaZa
{
    /// <summary>
    /// Checksum covers this chunk while hashArquivo identifies the whole file.
    /// </summary>
    [DataContract]
    public class FileDropStream
    {
        [DataMember]
        public string FilePathFull { get; set; }
        [DataMember]
        public byte[] Buffer { get; set; }
        /// <summary>
        /// Member name spelling is part of the serialized contract; renaming breaks peers.
        /// </summary>
        [DataMember]
        public long FileLenght { get; set; }
        [DataMember]
        public long TotalBytesRead { get; set; }
        [DataMember]
        public string Checksum { get; set; }
        [DataMember]
        public int NumeroPacote { get; set; }
        [DataMember]
        public string hashArquivo { get; set; }

       
    }
}
