/*
 * Reads the device's correspondence table by sending "00" and splitting the 20-byte reply into
 * five ProportionSet entries of four bytes each.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 读取PRT对应关系，配套试剂对应的荧光通道关系
    /// </summary>
    public class ReadPRTInfoProtocol : BaseProtocol
    {
        #region Proeprties
        /// <summary>
        /// 获取读取的结果
        /// </summary>
        public PellaRa.LineGene.Models.ProportionCollection PRTInfo { get; private set; }
        #endregion

        #region Constructor
        public ReadPRTInfoProtocol() : base(ProtocolTypes.ReadPRTInfo)
        {

        }
        #endregion

        #region Protected Methods
        protected override void ExecuteLogic()
        {
            var p = this.CreatePacket("00");
            var resp = this.Connection.SendThenWaitReply(p, 3);
            this.ValidatePacket(resp, 20);

            var ps = new PacketDeserializer(resp.Body);
            this.PRTInfo = new Models.ProportionCollection();
            for (int i = 0; i < 5; i++)
            {
                // C# evaluates arguments left to right, so the four ReadByte calls fill the
                // constructor's parameters in reply order. Five sets × 4 bytes use all 20 bytes.
                var set = new Models.ProportionSet(ps.ReadByte(), ps.ReadByte(), ps.ReadByte(), ps.ReadByte());
                this.PRTInfo.Add(set);
            }
        }
        #endregion
    }
}
