/*
 * Sends a 12-character ASCII serial number as the request body and hands the reply to
 * ValidatePacket with 2.
 */
using System;
using System.Text;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetSerialNoProtocol : BaseProtocol
    {
        public string SerialNo { get; set; }

        public SetSerialNoProtocol() : base(ProtocolTypes.SetSerialNo)
        {
        }

        /// <summary>
        /// Null or empty throws ArgumentNullException; otherwise the ASCII byte count must be
        /// exactly 12, or ArgumentException is thrown.
        /// </summary>
        protected override void ValidateInput()
        {
            if (string.IsNullOrEmpty(SerialNo))
            {
                throw new ArgumentNullException(nameof(SerialNo));
            }
            if (Encoding.ASCII.GetByteCount(SerialNo) != 12)
            {
                throw new ArgumentException(nameof(SerialNo));
            }
        }

        protected override void ExecuteLogic()
        {
            var ser = new PacketSerializer();
            // The field length equals the encoded length, which validation fixes at 12.
            ser.WriteBytes(Encoding.ASCII.GetBytes(SerialNo), Encoding.ASCII.GetByteCount(SerialNo));
            var packetToSend = CreatePacket(ser.GetSerializedData());

            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 2);
        }
    }
}
