/*
 * Opens a session with the instrument by sending the string "017" under the Connect command. The
 * fixed 14-byte reply is decoded into the instrument version, channel count, plate type, a channel
 * status byte and an 8-character firmware version. The instrument version is also copied into
 * AppConsts. Any other reply length, or a rejected plate-type byte, raises
 * CommWrongResponseException, and properties already read stay set.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 建立通信连接
    /// </summary>
    public class ConnectProtocol : BaseProtocol
    {
        private static ILogger logger = LogManager.GetCurrentClassLogger();
        #region Proeprties
        public bool IsNeedDry { get; private set; }
        public PlateType PlateType { get; private set; }
        public byte InstrumentVersion { get; private set; }
        public int ChannelCount { get; private set; }
        public byte ChannelStatic { get; private set; }
        public string FirmwareVersion { get; private set; }        
        #endregion

        #region Constructor
        public ConnectProtocol() : base(ProtocolTypes.Connect)
        {
        }
        #endregion

        #region Methods override
        /// <summary>
        /// 协议逻辑
        /// </summary>
        protected override void ExecuteLogic()
        {
            var p = this.CreatePacket("017");
            var resp = this.Connection.SendThenWaitReply(p, 1);

            var ps = new PacketDeserializer(resp.Body);
            // The 14 bytes are laid out as 1 version + 2 skipped + 1 channel count + 1 plate type
            // + 1 channel status + 8 firmware characters.
            if (resp.Body.Length == 14)
            {
                this.InstrumentVersion = ps.ReadByte();
                // These two bytes are consumed only to advance to the channel count, and their
                // values are discarded.
                ps.ReadByte();
                ps.ReadByte();
                this.ChannelCount = ps.ReadByte();
                var plateType = ps.ReadByte();

                // Only the value 2 passes this check, so an instrument reporting any other
                // plate-type byte is rejected before the mapping below.
                if (plateType != 2)
                {
                    throw new CommWrongResponseException($"invalid PlateType:{plateType}.");
                }

                if (plateType == 0)
                {
                    this.PlateType = PlateType.Pt96;
                }
                else if (plateType == 1)
                {
                    this.PlateType = PlateType.Pt48;
                }
                else if(plateType == 2)
                {
                    this.PlateType = PlateType.Pt16;
                }
                else if (plateType == 3) {
                    this.PlateType = PlateType.Pt01;
                }else
                {
                    throw new CommWrongResponseException($"invalid PlateType:{plateType}.");
                }

               this.ChannelStatic = ps.ReadByte();

                // Stored in the shared AppConsts as well, so other code sees the version of the
                // last instrument that connected.
                AppConsts.InstrumentVersion = this.InstrumentVersion;
                this.FirmwareVersion = ps.ReadString(8);

            }
            else
            {
                throw new CommWrongResponseException(string.Format("Data length is incorrect. expected:{0}, actual:{1}", 14, resp.Body.Length));
            }
        }
        #endregion
    }
}
