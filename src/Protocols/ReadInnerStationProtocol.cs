/*
 * Reads internal temperature readings by sending "00" and turning the 5-byte reply into an
 * InnerStationCollection, with one single-byte value per entry.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 读取内部温度
    /// </summary>
    public class ReadInnerStationProtocol : BaseProtocol
    {
        #region Proeprties
        /// <summary>
        /// 获取读取的结果
        /// </summary>
        public InnerStationCollection InnerStationInfos { get; private set; }
        #endregion

        #region Constructor
        public ReadInnerStationProtocol() : base(ProtocolTypes.ReadInnerStation)
        {
        }
        #endregion

        #region Protected Methods
        protected override void ExecuteLogic()
        {
            var p = this.CreatePacket("00");
            var reply = this.Connection.SendThenWaitReply(p, 3);
            // C左、C右、热盖\样品块1温度、样品块2温度、
            this.ValidatePacket(reply, 1 + 4);

            var ps = new PacketDeserializer(reply.Body);
            this.InnerStationInfos = new InnerStationCollection();
            int index = 0;
            // Each entry consumes one byte, so the 5 validated bytes give five entries indexed 0
            // to 4 in reply order. Each value is one unsigned byte, so it ranges from 0 to 255.
            while (!ps.IsEnd())
            {
                var info = new InnerStationInfo();
                info.Channel = index;
                info.CurrentValue = ps.ReadByte();
                this.InnerStationInfos.Add(info);
                index++;
            }
        }
        #endregion
    }
}
