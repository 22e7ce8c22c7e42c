/*
 * Sends one checksum byte, taken from sum, under the HardUpdateI command and stores the single
 * byte the device returns in sumCallback. Comparing the two is left to the caller. A reply of any
 * length other than one byte throws before sumCallback changes.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 硬件更新校验
    /// </summary>
    public class HardUpdateVerifyProtocol : BaseProtocol
    {
        #region Properties
        public byte sumCallback { get; set; }
        public byte sum { get; set; }
        #endregion

        #region Constructor
        public HardUpdateVerifyProtocol() : base(ProtocolTypes.HardUpdateI)
        {
        }
        #endregion
        #region Override Methods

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
            this.sumCallback = ps.ReadByte();
        }
        #endregion
        #region Private Methods
        private Packet CreateRequestPacket()
        {
            var ps = new PacketSerializer();

            // The body is just this one byte, so sum should be set before Execute; otherwise its
            // default of 0 is sent.
            ps.WriteByte(this.sum);
            return this.CreatePacket(ps.GetSerializedData());
        }
        #endregion
    }
}
