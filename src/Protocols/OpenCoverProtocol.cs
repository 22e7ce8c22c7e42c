/*
 * Asks the device to open its cover by sending "00" under the OpenCover command and requires a
 * 2-byte reply; the content of the reply is not read.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 开盖协议
    /// </summary>
    public class OpenCoverProtocol : BaseProtocol
    {
        public OpenCoverProtocol() : base(ProtocolTypes.OpenCover)
        {
        }

        /// <summary>
        /// 执行协议逻辑
        /// </summary>
        protected override void ExecuteLogic()
        {
            var p = this.CreatePacket("00");
            var reply = this.Connection.SendThenWaitReply(p, 3);
            this.ValidatePacket(reply, 2);
        }
    }
}
