/*
 * Announces an experiment file to the device by sending its length in a 4-byte field under the
 * SendExperimnetL command. The single reply byte is then stored in callbackResult, and the caller
 * decides what that byte means.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 写入实验文件请求
    /// </summary>
    public class SendExperimentRequestProtocol : BaseProtocol
    {
        #region Properties
        /// <summary>
        /// 是否可以写入
        /// </summary>
        public byte callbackResult { get; set; }

        /// <summary>
        /// 获取或设置文件长度
        /// </summary>
        public byte[] fileLenth { get; set; }
        #endregion

        #region Constructor
        public SendExperimentRequestProtocol() : base(ProtocolTypes.SendExperimnetL)
        {
        }
        #endregion
        #region Override Methods
        protected override void ValidateInput()
        {
            // The length must be given as 1 to 4 bytes; whatever its size, it is sent with a field
            // length of 4.
            if (this.fileLenth.Length < 1 || this.fileLenth.Length > 4)
            {
                throw new System.ArgumentOutOfRangeException("fileLenth must between 1 and 4");
            }
        }
        protected override void ExecuteLogic()
        {
            // 发送请求
            var request = this.CreateRequestPacket();
            // 接受应答包
            var reply = this.Connection.SendThenWaitReply(request, 5);
            // 验证应答包的正确性
            this.ValidatePacket(reply, 1);
            // 解析返回结果
            var ps = new PacketDeserializer(reply.Body);
            // Reached only when the reply is exactly one byte. Otherwise ValidatePacket throws and
            // callbackResult keeps its earlier value.
            this.callbackResult = ps.ReadByte();
        }
        #endregion
        #region Private Methods
        private Packet CreateRequestPacket()
        {
            var ps = new PacketSerializer();

            // 文件长度
            ps.WriteBytes(this.fileLenth, 4, 0);
            return this.CreatePacket(ps.GetSerializedData());
        }
        #endregion
    }
}
