/*
 * Requests PMT data and decodes the reply into a collection holding a single PMTInfo with an
 * 8-character serial number and a sensitivity.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class ReadPMTInfoProtocol : BaseProtocol
    {
        public PMTInfoCollection PMTInfo { get; private set; }

        public ReadPMTInfoProtocol() : base(ProtocolTypes.ReadPMTInfo)
        {
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreatePacket("00");
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 11);
            var deser = new PacketDeserializer(received.Body);
            PMTInfo = new PMTInfoCollection
            {
                new PMTInfo()
            };
            // The body holds all serial numbers first and then all sensitivities, so these two
            // loops must stay in this order.
            foreach (var pmt in PMTInfo)
            {
                pmt.SerialNo = deser.ReadString(8);
            }

            foreach (var pmt in PMTInfo)
            {
                // Sensitivity is 24 bits in hundredths: a high byte times 65536 plus a 16-bit
                // word. Example: 1 and 34464 give (65536 + 34464) / 100 = 1000.0.
                pmt.Sensitivity = (deser.ReadByte() * 65536 + deser.ReadUInt16()) / 100d;
            }
        }
    }
}
