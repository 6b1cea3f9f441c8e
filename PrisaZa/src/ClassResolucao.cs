using System.Runtime.Serialization;
namespace PrisaZa
{
    /// <summary>
    /// Only DataMember properties cross the service boundary, under these exact names; renaming one
    /// breaks peers still using the old contract.
    /// </summary>
    [DataContract]
    public class ClassResolucao
    {     
        [DataMember]
        public int boundScreenWidth { get; set; }

        [DataMember]
        public int boundScreenHeight { get; set; }

        [DataMember]
        public byte[] ImageByte { get; set; }

        [DataMember]
        public bool crop { get; set; }

        [DataMember]
        public int cropX { get; set; }

        [DataMember]
        public int cropY { get; set; }
    }

}
