/*
 * Sends one chunk of an experiment file under the SendExperimnetJ command. The request carries a
 * 4-byte packet number, a 4-byte file length and between 1 and 512 bytes of content. The device's
 * 4-byte reply is copied into packetNoCallBack, leaving the comparison with packetNo to the
 * caller.
 */
using System;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Commons.Extensions;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 写入实验文件
    /// </summary>
    public class SendExperimentProtocol : BaseProtocol
    {
        #region Properties
        /// <summary>
        /// 获取应答的包序号
        /// </summary>
        public Byte[] packetNoCallBack { get; set; }

        /// <summary>
        /// 获取或设置文件内容
        /// </summary>
        public Byte[] fileContent { get; set; }

        /// <summary>
        /// 获取或设置包序号
        /// </summary>
        public Byte[] packetNo { get; set; }

        /// <summary>
        /// 获取或设置文件长度
        /// </summary>
        public Byte[] fileLenth { get; set; }
        #endregion

        #region Constructor
        public SendExperimentProtocol() : base(ProtocolTypes.SendExperimnetJ)
        {
        }
        #endregion

        #region Override Methods
        protected override void ValidateInput()
        {
            // Limits the body to at most 4 + 4 + 512 = 520 bytes and also rejects an empty chunk.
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
            // A fresh array is filled and assigned only after the length check passes, so a
            // wrong-sized reply leaves the previous packetNoCallBack in place.
            var echoedPacketNo = new Byte[4];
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
            ps.WriteBytes(this.fileLenth, 4, 0);
            // The content is written with its own length as the field length, so a 100-byte final
            // chunk gives a 108-byte body. SendUpdateDataProtocol instead passes a fixed 512.
            ps.WriteBytes(this.fileContent,this.fileContent.Length, 0);
            return this.CreatePacket(ps.GetSerializedData());
        }
        #endregion
    }
}
