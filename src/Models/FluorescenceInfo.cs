namespace PellaRa.LineGene.Models
{
    public class FluorescenceInfo
    {
        public int Stage { get; set; }
        public int Step { get; set; }
        public int Cycle { get; set; }
        public int Channel { get; set; }
        public int Gain { get; set; }
        public int gears { get; set; }
        public int k { get; set; }
        public double Temp { get; set; }
        public double ChannelTemp { get; set; }
        /// <summary>
        /// Raw values per well.
        /// </summary>
        public ushort[][] Flrs { get; set; }
    }

    /// <summary>
    /// The code byte of a fault packet.
    /// </summary>
    public enum InstrumentFaltType
    {
        None = 0,
        CoverOpenedDuringRun = 1,
        NoFluorescenceReply = 2,
        NoRunStage = 3
    }
}
