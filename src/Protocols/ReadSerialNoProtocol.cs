/*
 * Requests the instrument serial number and, after ValidatePacket with 12, reads the whole reply
 * body as a string.
 */
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class ReadSerialNoProtocol : BaseProtocol
    {
        public string SerialNo { get; private set; }

        public ReadSerialNoProtocol() : base(ProtocolTypes.ReadSerialNo)
        {
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreatePacket("00");
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 12);
            var deser = new PacketDeserializer(received.Body);
            // The length comes from the body itself, so the string is exactly as long as the body.
            SerialNo = deser.ReadString(received.Body.Length);
        }
    }
}
