/*
 * Sends the start-run command with a single body byte of 1 and hands the reply to ValidatePacket
 * with 1.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    public class StartRunProtocol : BaseProtocol
    {
        public StartRunProtocol() : base(ProtocolTypes.StartRun)
        {
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreateRequestPacket();
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 1);
        }

        private Packet CreateRequestPacket()
        {
            var ser = new PacketSerializer();
            // The body is exactly one byte, value 1.
            ser.WriteByte(1);
            return CreatePacket(ser.GetSerializedData());
        }
    }
}
