/*
 * Sends one byte per entry of InnerStationInfos, in collection order, and hands the reply to
 * ValidatePacket with 2.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetInnerStationProtocol : BaseProtocol
    {
        public InnerStationCollection InnerStationInfos { get; set; }

        public SetInnerStationProtocol() : base(ProtocolTypes.SetInnerStation)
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

            // InnerStationInfos must be set; each CurrentValue is cast to byte, and an empty
            // collection gives an empty body.
            foreach (var item in InnerStationInfos)
            {
                ser.WriteByte((byte)item.CurrentValue);
            }
            return CreatePacket(ser.GetSerializedData());
        }
    }
}
