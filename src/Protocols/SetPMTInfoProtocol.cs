/*
 * Writes every PMT's serial number as an 8-byte ASCII field, then every sensitivity as a 24-bit
 * value in hundredths, the same serial-then-sensitivity order ReadPMTInfoProtocol reads, and hands
 * the reply to ValidatePacket with 2.
 */
using System;
using System.Text;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetPMTInfoProtocol : BaseProtocol
    {
        public PMTInfoCollection PMTInfo { get; set; }

        public SetPMTInfoProtocol() : base(ProtocolTypes.SetPMTInfo)
        {
        }

        protected override void ValidateInput()
        {
            if (PMTInfo == null)
            {
                throw new ArgumentNullException(nameof(PMTInfo));
            }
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
            foreach (var pmt in PMTInfo)
            {
                // A null SerialNo is sent as an empty string; each serial number takes an 8-byte
                // field.
                ser.WriteBytes(Encoding.ASCII.GetBytes(pmt.SerialNo ?? ""), 8);
            }

            foreach (var pmt in PMTInfo)
            {
                // Sensitivity is scaled by 100 and truncated: 12.5 becomes 1250, and 12.567
                // becomes 1256.
                ser.WriteUInt24((int)(pmt.Sensitivity * 100));
            }

            return CreatePacket(ser.GetSerializedData());
        }
    }
}
