/*
 * Sends the adjust-X-axis command with eight channel flags packed into two bytes and hands the
 * reply to ValidatePacket with 2.
 */
using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class AdjustXAxisProtocol : BaseProtocol
    {
        public bool[] ChannelSelected { get; set; }

        public AdjustXAxisProtocol() : base(ProtocolTypes.AdjustXAxis)
        {
        }

        /// <summary>
        /// Requires exactly eight flags; null throws ArgumentNullException and any other length
        /// throws ArgumentException.
        /// </summary>
        protected override void ValidateInput()
        {
            if (ChannelSelected == null)
            {
                throw new ArgumentNullException(nameof(ChannelSelected));
            }
            if (ChannelSelected.Length != 8)
            {
                throw new ArgumentException(nameof(ChannelSelected));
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
            // Flags 0-3 set bits 0-3 of b1 and flags 4-7 set bits 0-3 of b2; XOR on a zero bit
            // sets it. Example: flags true,false,true,false,false,false,false,true give b1 = 0x05
            // and b2 = 0x08, so the data is 05 08 00 00.
            byte b1 = 0, b2 = 0;
            for (var i = 0; i < 4; i++)
            {
                if (ChannelSelected[i])
                {
                    b1 = (byte)(b1 ^ (1 << i));
                }
            }

            for (var i = 0; i < 4; i++)
            {
                if (ChannelSelected[4 + i])
                {
                    b2 = (byte)(b2 ^ (1 << i));
                }
            }

            return CreatePacket(new[] { b1, b2, (byte)0, (byte)0 });
        }
    }
}
