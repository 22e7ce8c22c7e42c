/*
 * Sends one 16-bit value per entry of CurrentInfo, in collection order, and hands the reply to
 * ValidatePacket with 2.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetCurrentProtocol : BaseProtocol
    {
        public CurrentCollection CurrentInfo { get; set; }

        public SetCurrentProtocol() : base(ProtocolTypes.SetCurrent)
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
            var ser = new PacketSerializer();

            // CurrentInfo must be set; the body is two bytes per entry, and an empty collection
            // gives an empty body.
            foreach (var item in CurrentInfo)
            {
                ser.WriteUInt16((ushort)item.CurrentValue);
            }
            return CreatePacket(ser.GetSerializedData());
        }
    }
}
