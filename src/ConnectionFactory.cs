/*
 * Routes a connect request by address type: "serial" goes to one shared SerialConnectionFactory,
 * which keeps its last working port between calls, and any other type throws
 * NotImplementedException.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications
{
    public static class ConnectionFactory
    {
        private static SerialConnectionFactory _serialFactory = new SerialConnectionFactory();
        public static IConnection Connect(InstrumentAddress address,IConnection reusedConn)
        {
            if (address.AddressType == "serial")
            {
                return _serialFactory.Connect(address, reusedConn);
            }
            else
                throw new System.NotImplementedException();
        }
    }
}
