/*
 * Sends a table of 16-bit baseline values to the device and expects a 2-byte acknowledgement.
 * ValidateInput requires Baselines to be set and to have 26 rows, the first with 8 entries.
 * CreateRequestPacket then writes the values row by row.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 发送基线值
    /// </summary>
    public class SendBaselineProtocol : BaseProtocol
    {
        #region Properties

        /// <summary>
        /// 获取或设置基线
        /// </summary>
        public ushort[][] Baselines { get; set; }
        #endregion
        #region Constructor
        public SendBaselineProtocol() : base(ProtocolTypes.SendBaseline)
        {
        }
        #endregion

        #region Override Methods
        protected override void ValidateInput()
        {
            if (this.Baselines == null)
            {
                throw new System.ArgumentNullException("Baselines");
            }
            if (this.Baselines.Length != 26 || this.Baselines[0].Length != 8)
            {
                throw new System.ArgumentException("Baselines");
            }
        }
        protected override void ExecuteLogic()
        {
            var p = this.CreateRequestPacket();
            var reply = this.Connection.SendThenWaitReply(p, 3);

            this.ValidatePacket(reply, 2);
        }
        #endregion

        #region Protected Methods
        private Packet CreateRequestPacket()
        {
            var ps = new PacketSerializer();
            // Values are written in row-major order: all 8 values of row 0, then row 1, and so on,
            // giving 26 × 8 × 2 = 416 body bytes.
            for (int kk = 0; kk < 26; kk++)
            {

                for (int ii = 0; ii < 8; ii++)
                {
                    ps.WriteUInt16(Baselines[kk][ii]);
                }
            }
            return this.CreatePacket(ps.GetSerializedData());
        }
        #endregion
    }
}
