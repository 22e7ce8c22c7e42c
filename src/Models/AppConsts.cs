namespace PellaRa.LineGene.Models
{
    public static class AppConsts
    {
        /// <summary>
        /// Raw fluorescence values per well in a fluorescence packet.
        /// </summary>
        public const int RawFlrCount = 11;

        /// <summary>
        /// Set by ConnectProtocol from the connected instrument.
        /// </summary>
        public static byte InstrumentVersion;
    }
}
