/*
 * Sends a remaining time given in seconds as three bytes, hours, minutes and seconds, and hands
 * the reply to ValidatePacket with 2.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetRemainingTimeProtocol : BaseProtocol
    {
        public int remainingTime { get; set; }

        public SetRemainingTimeProtocol() : base(ProtocolTypes.SendRemainingTime)
        {
        }

        protected override void ExecuteLogic()
        {
            var ser = new PacketSerializer();
            // Example: 7384 s gives h = 2, m = 3, s = 4. Hours above 255 keep only their low 8
            // bits in the byte cast.
            int h = remainingTime / 3600;
            var m = (remainingTime % 3600) / 60;
            var s = remainingTime % 60;
            ser.WriteByte((byte)h);
            ser.WriteByte((byte)m);
            ser.WriteByte((byte)s);
            var packetToSend = CreatePacket(ser.GetSerializedData());
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 2);
        }
    }
}
