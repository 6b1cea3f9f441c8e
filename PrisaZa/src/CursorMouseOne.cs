using System;

namespace PrisaZa
{
    /// <summary>
    /// Without DataContract, serializers pick up every public property under its current name.
    /// </summary>
    public class CursorMouseOne
    {
        public Byte[] imgCursor { get; set; }
        public Int32 xHotspot { get; set; }
        public Int32 yHotspot { get; set; }
    }
}
