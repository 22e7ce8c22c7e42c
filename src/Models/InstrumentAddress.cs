namespace PellaRa.LineGene.Models
{
    public class InstrumentAddress
    {
        public string AddressType { get; set; }
        public string Address { get; set; }

        /// <summary>
        /// An empty port lets the factory scan every port.
        /// </summary>
        public static InstrumentAddress CreateSerialAddress(string port)
        {
            return new InstrumentAddress { AddressType = "serial", Address = port };
        }
    }
}
