/*
 * Sends a file length of one to four bytes in a four-byte field, passing 5 as maxSendTimes, and
 * keeps the first byte of the reply body in callbackResult.
 */
using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class HardUpdateProtocol : BaseProtocol
    {
        public byte callbackResult { get; set; }
        public byte[] fileLenth { get; set; }

        public HardUpdateProtocol() : base(ProtocolTypes.HardUpdateL)
        {
        }

        /// <summary>
        /// Accepts one to four bytes, the width of the field the array is written into; any other
        /// length throws ArgumentOutOfRangeException.
        /// </summary>
        protected override void ValidateInput()
        {
            if (fileLenth.Length < 1 || fileLenth.Length > 4)
            {
                throw new ArgumentOutOfRangeException("fileLenth must between 1 and 4");
            }
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreateRequestPacket();
            var received = Connection.SendThenWaitReply(packetToSend, 5);
            ValidatePacket(received, 1);
            var deser = new PacketDeserializer(received.Body);
            // Read only after ValidatePacket has accepted the reply.
            callbackResult = deser.ReadByte();
        }
        private Packet CreateRequestPacket()
        {
            var ser = new PacketSerializer();
            // The array goes into a field of 4 bytes regardless of how many bytes it holds.
            ser.WriteBytes(fileLenth, 4);
            return CreatePacket(ser.GetSerializedData());
        }
    }
}
