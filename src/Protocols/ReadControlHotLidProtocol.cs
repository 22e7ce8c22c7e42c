/*
 * Reads the hot-lid control state by sending "00" and decoding a 5-byte reply into an in-control
 * flag and two 16-bit temperatures, in that order.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 读取热盖控制
    /// </summary>
    public class ReadControlHotLidProtocol : BaseProtocol
    {
        #region Proeprties
        public bool IsInControl { get; set; }
        public int HotLidTemp { get; set; }
        public int HotLidClosedTemp { get; set; }
        #endregion

        #region Constructor
        public ReadControlHotLidProtocol() : base(ProtocolTypes.ReadControlHotLid)
        {
        }
        #endregion

        #region Protected Methods
        protected override void ExecuteLogic()
        {
            var p = this.CreatePacket("00");
            var reply = this.Connection.SendThenWaitReply(p, 3);
            // 1 flag byte + 2 × 2 temperature bytes = 5. Any other length throws before a property
            // changes.
            this.ValidatePacket(reply, 1 + 4);

            var ps = new PacketDeserializer(reply.Body);
            // Only the value 1 means in control, and every other byte reads as false.
            this.IsInControl = ps.ReadByte() == 1 ? true : false;
            this.HotLidTemp = ps.ReadUInt16();
            this.HotLidClosedTemp = ps.ReadUInt16();
        }
        #endregion
    }
}
