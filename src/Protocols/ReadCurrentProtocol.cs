/*
 * Reads per-channel current values by sending "00" and turning the 10-byte reply into a
 * CurrentCollection, with one entry per 16-bit value.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 读取电流
    /// </summary>
    public class ReadCurrentProtocol : BaseProtocol
    {
        #region Proeprties
        /// <summary>
        /// 获取读取的结果
        /// </summary>
        public CurrentCollection CurrentInfo { get; private set; }
        #endregion

        #region Constructor
        public ReadCurrentProtocol() : base(ProtocolTypes.ReadCurrent)
        {

        }
        #endregion

        #region Protected Methods
        protected override void ExecuteLogic()
        {
            var p = this.CreatePacket("00");
            var reply = this.Connection.SendThenWaitReply(p, 3);
            this.ValidatePacket(reply, 10);
            var ps = new PacketDeserializer(reply.Body);
            this.CurrentInfo = new CurrentCollection();
            int channelIndex = 0;
            // The loop runs until the body is consumed, so the 10 validated bytes yield five
            // entries with channels numbered 0 to 4. The collection is replaced on every run, not
            // appended to.
            while (!ps.IsEnd())
            {
                var info = new CurrentInfo();
                info.Channel = channelIndex;
                info.CurrentValue = ps.ReadUInt16();
                this.CurrentInfo.Add(info);
                channelIndex++;
            }
        }
        #endregion
    }
}
