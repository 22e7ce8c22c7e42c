namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Set by the caller after connecting, from what ConnectProtocol read.
    /// </summary>
    public class InstrumentFeature
    {
        public PlateType PlateType { get; set; }

        /// <summary>
        /// The model year of the instrument, such as 2014.
        /// </summary>
        public int MachineType { get; set; }

        public bool Is2014MachineType()
        {
            return MachineType == 2014;
        }
    }
}
