/*
 * Sends a two-byte plus-or-minus cycle command and hands the reply to ValidatePacket with 2.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    public class PlusAndMinusCycleProtocol : BaseProtocol
    {
        public bool IsPlusCycle { get; set; }

        public PlusAndMinusCycleProtocol() : base(ProtocolTypes.PlusAndMinusCycle)
        {
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreateRequestPacket();
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 2);
        }

        private Packet CreateRequestPacket()
        {
            // The body is 00 01 when IsPlusCycle is true and 00 00 otherwise.
            return IsPlusCycle ? CreatePacket(new byte[] { 0x00, 0x01 }) : CreatePacket(new byte[2]);
        }
    }
}
