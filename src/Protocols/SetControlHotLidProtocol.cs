/*
 * Sends hot lid control settings, a flag byte followed by HotLidTemp and HotLidClosedTemp as
 * 16-bit values, and hands the reply to ValidatePacket with 5.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetControlHotLidProtocol : BaseProtocol
    {
        public bool IsInControl { get; set; }
        public int HotLidTemp { get; set; }
        public int HotLidClosedTemp { get; set; }

        public SetControlHotLidProtocol() : base(ProtocolTypes.SetControlHotLid)
        {
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreateRequestPacket();
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 5);
        }

        private Packet CreateRequestPacket()
        {
            var ser = new PacketSerializer();
            ser.WriteByte((byte)(IsInControl ? 1 : 0));
            // Both temperatures are cast from int to ushort with no scaling, so negative values or
            // values above 65535 wrap.
            ser.WriteUInt16((ushort)HotLidTemp);
            ser.WriteUInt16((ushort)HotLidClosedTemp);
            return CreatePacket(ser.GetSerializedData());
        }
    }
}
