using System;

namespace PrisaZa
{
    /// <summary>
    /// Plain settable properties with no validation; one instance per display, bounds in pixels,
    /// and the virtual fields hold the whole desktop area spanning every display.
    /// </summary>
    public class Monitores
    {
        public Int32 monitorNumber { get; set; }
        public Int32 countMonitor { get; set; }
        public Int32 boundWidth { get; set; }
        public Int32 boundHeight { get; set; }
        public Int32 boundX { get; set; }
        public Int32 boundY { get; set; }
        public bool principal { get; set; }
        public double scale { get; set; }
        public double scaleX { get; set; }
        public double scaleY { get; set; }
        public Int32 boundVirtualWidth { get; set; }
        public Int32 boundVirtualHeight { get; set; }
        public Int32 boundVirtualX { get; set; }
        public Int32 boundVirtualY { get; set; }
        

    }
}
