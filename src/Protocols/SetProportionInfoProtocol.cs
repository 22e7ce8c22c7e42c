/*
 * Sends four bytes, P1 to P4, for each entry of PptInfoList in list order and hands the reply to
 * ValidatePacket with 2.
 */
using System;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetProportionInfoProtocol : BaseProtocol
    {
        public ProportionCollection PptInfoList { get; set; }

        public SetProportionInfoProtocol() : base(ProtocolTypes.SetProportion)
        {
        }

        /// <summary>
        /// The exception names ProportionInfo, not the property name.
        /// </summary>
        protected override void ValidateInput()
        {
            if (PptInfoList == null)
            {
                throw new ArgumentNullException("ProportionInfo");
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
            // The body is 4 bytes per entry: three entries give 12 bytes and an empty list gives
            // an empty body. Each value is cast to byte.
            foreach (var pptInfo in PptInfoList)
            {
                ser.WriteByte((byte)pptInfo.P1);
                ser.WriteByte((byte)pptInfo.P2);
                ser.WriteByte((byte)pptInfo.P3);
                ser.WriteByte((byte)pptInfo.P4);
            }
            return CreatePacket(ser.GetSerializedData());
        }
    }
}
