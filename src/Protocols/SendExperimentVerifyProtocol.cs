/*
 * Sends the single checksum byte held in sum under the SendExperimnetI command and stores the
 * one-byte reply in sumCallback. The exchange matches HardUpdateVerifyProtocol apart from the
 * command code, and comparing sum with sumCallback is left to the caller. A reply of any other
 * length throws before sumCallback changes.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 写入实验文件校验
    /// </summary>
    public class SendExperimentVerifyProtocol : BaseProtocol
    {
        #region Properties

        public byte sumCallback { get; set; }
        public byte sum { get; set; }
        #endregion

        #region Constructor
        public SendExperimentVerifyProtocol() : base(ProtocolTypes.SendExperimnetI)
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

            // 校验和
            ps.WriteByte(this.sum);

            return this.CreatePacket(ps.GetSerializedData());
        }
        #endregion
    }
}
