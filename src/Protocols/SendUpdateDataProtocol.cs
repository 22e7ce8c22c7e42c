/*
 * Sends one chunk of hardware update data under the HardUpdateJ command: a 4-byte packet number
 * followed by the chunk. The device's 4-byte reply is copied into packetNoCallBack, and the caller
 * compares it with packetNo.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 发送硬件更新数据
    /// </summary>
    public class SendUpdateDataProtocol : BaseProtocol
    {
        #region Properties
        /// <summary>
        /// 获取应答的包序号
        /// </summary>
        public byte[] packetNoCallBack { get; set; }

        /// <summary>
        ///  获取或设置文件内容
        /// </summary>
        public byte[]  fileContent { get; set; }

        /// <summary>
        ///  获取或设置包序号
        /// </summary>
        public byte[] packetNo { get; set; }
        #endregion

        #region Constructor
        public SendUpdateDataProtocol() : base(ProtocolTypes.HardUpdateJ)
        {
        }
        #endregion
        #region Override Methods
        protected override void ValidateInput()
        {
            // The 512-byte ceiling matches the field length CreateRequestPacket passes for the
            // content. A zero-length chunk is refused as well.
            if (this.fileContent.Length < 1 || this.fileContent.Length > 512)
            {
                throw new System.ArgumentOutOfRangeException("fileContent must between 1 and 512");
            }
        }
        protected override void ExecuteLogic()
        {
            // 发送请求
            var request = this.CreateRequestPacket();
            // 接受应答包
            var reply = this.Connection.SendThenWaitReply(request, 3);
            // 验证应答包的正确性
            this.ValidatePacket(reply, 4);
            // 解析返回结果
            var ps = new PacketDeserializer(reply.Body);
            // The echo is assigned only after the reply passes the 4-byte check, so a wrong-sized
            // reply leaves the previous packetNoCallBack in place.
            var echoedPacketNo = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                echoedPacketNo[i] = ps.ReadByte();
            }
            this.packetNoCallBack = echoedPacketNo;
        }
        #endregion

        #region Private Methods
        private Packet CreateRequestPacket()
        {
            var ps = new PacketSerializer();
            ps.WriteBytes(this.packetNo, 4, 0);
            // The content is written with a fixed field length of 512 rather than its own length,
            // unlike SendExperimentProtocol, which uses the chunk's actual length.
            ps.WriteBytes(this.fileContent, 512, 0);
            return this.CreatePacket(ps.GetSerializedData());
        }
        #endregion
    }
}
