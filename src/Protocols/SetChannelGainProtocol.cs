/*
 * Sends eight gain bytes as the request data without scaling or reordering and hands the reply to
 * ValidatePacket with 2.
 */
using System;
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetChannelGainProtocol : BaseProtocol
    {
        private static ILogger logger = LogManager.GetCurrentClassLogger();

        public byte[] Gains { get; set; }

        public SetChannelGainProtocol() : base(ProtocolTypes.SetChannelGain)
        {
        }

        /// <summary>
        /// Gains must hold exactly eight bytes; null throws ArgumentNullException and any other
        /// length throws ArgumentException.
        /// </summary>
        protected override void ValidateInput()
        {
            if (this.Gains == null)
            {
                throw new ArgumentNullException(nameof(Gains));
            }
            if (this.Gains.Length != 8)
            {
                throw new ArgumentException(nameof(Gains));
            }
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = this.CreateRequestPacket();
            var received = this.Connection.SendThenWaitReply(packetToSend);
            this.ValidatePacket(received, 2);
        }

        private Packet CreateRequestPacket()
        {
            // The Gains array itself is the packet data, so byte order here is the caller's order.
            return this.CreatePacket(this.Gains);
        }
    }
}
