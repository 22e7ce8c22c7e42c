/*
 * Sends the acquisition settings for an experiment in one packet under the SendLight command. The
 * packet holds the experiment's eight channel gains and gain mode, 16 zero bytes and two bitmasks
 * of the sampled channels. When any gain start value is set, eleven more gain bytes follow. The
 * device must answer with a 2-byte reply. ValidateInput checks only Experiment, so GainSetting and
 * Connection must also be set before Execute.
 */
using System;
using System.Linq;

using PellaRa.LineGene.Commons.Extensions;

using PellaRa.LineGene.Commons.Log;

using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 5.1 发送实验数据:
    /// </summary>
    public class SendLightProtocol : BaseProtocol
    {
        #region Fields
        private static ILogger logger = LogManager.GetCurrentClassLogger();
        #endregion
        #region Properties
        public PlateType PlateType { get; set; }
        public GainSetting GainSetting { get; set; }

        public Experiment Experiment { get; set; }

        public GainType RealGainType { get; set; }
        #endregion

        #region Constructor
        public SendLightProtocol() : base(ProtocolTypes.SendLight)
        {
            this.PlateType = PlateType.Pt96;
        }
        #endregion
        #region Override Methods
        protected override void ValidateInput()
        {
            if (this.Experiment == null)
            {
                throw new ArgumentNullException("Experiment");
            }
        }
        protected override void ExecuteLogic()
        {
            UInt16 samplingChannelEx = 0;
            var ps = new PacketSerializer();
            
            for (int i = 0; i < 8; i++)
            {
                // Each gain is cast to a byte, keeping only its low 8 bits. Exactly 8 gains are
                // read, so Gains needs at least 8 entries.
                ps.WriteByte((byte)Experiment.Calibration.Gain.Gains[i]);
            }

            // One mode byte follows: 1 for manual gain and 0 for every other gain type.
            if (Experiment.Calibration.Gain.GainType == GainType.Manual)
            {
                ps.WriteByte(1);
            }
            else
            {
                ps.WriteByte(0);
            }
            // Two runs of 8 bytes are always sent as zero.
            for (int i = 0; i < 8; i++)
            {
                ps.WriteByte(0);
            }
            for (int i = 0; i < 8; i++)
            {
                ps.WriteByte(0);
            }

            byte[] samplingChannels2 = this.Experiment.GetSamplingChannels2();

            this.Connection.GetLogger().Debug("Sampling channel:" + string.Join(",", samplingChannels2), new object[0]);

            samplingChannelEx = 0;
            // Channels 1 to 4 map to bits 0 to 3 of the first mask, and channels 5 to 8 to bits 0
            // to 3 of the second; numbers outside 1 to 8 are ignored. For sampling channels 1, 3
            // and 6, the masks are 5 (bits 0 and 2) and 2 (bit 1).
            for (int i = 0; i < 4; i++)
            {
                if (samplingChannels2.Contains((byte)(i + 1)))
                {
                    samplingChannelEx |= (byte)(1 << i);
                }
            }
            ps.WriteByte((byte)samplingChannelEx);

            // The accumulator is reset so that the second mask starts empty.
            samplingChannelEx = 0;
            for (int i = 0; i < 4; i++)
            {
                if (samplingChannels2.Contains((byte)(i + 5)))
                {
                    samplingChannelEx |= (byte)(1 << i);
                }
            }
            ps.WriteByte((byte)samplingChannelEx);

            // 保持V1.20的旧版本协议。
            if (this.GainSetting.BaselineStartCycleGain != 0 || this.GainSetting.CrosstalkStartCycleGain != 0 || this.GainSetting.AddGainValuePer3Cycle != 0) {
                // With this block the body is 8 + 1 + 16 + 2 + 11 = 38 bytes; without it the body
                // is 27 bytes.
                ps.WriteByte((byte)this.GainSetting.BaselineStartCycleGain);
                ps.WriteByte((byte)this.GainSetting.CrosstalkStartCycleGain);
                ps.WriteByte((byte)this.GainSetting.AddGainValuePer3Cycle);

                ps.WriteByte((byte)this.GainSetting.PMTVoltageGain1);
                ps.WriteByte((byte)this.GainSetting.PMTVoltageGain2);
                ps.WriteByte((byte)this.GainSetting.PMTVoltageGain3);
                ps.WriteByte((byte)this.GainSetting.PMTVoltageGain4);
                ps.WriteByte((byte)this.GainSetting.PMTVoltageGain5);
                ps.WriteByte((byte)this.GainSetting.PMTVoltageGain6);
                ps.WriteByte((byte)this.GainSetting.PMTVoltageGain7);
                ps.WriteByte((byte)this.GainSetting.PMTVoltageGain8);
            }

                var p = this.CreatePacket(ps.GetSerializedData());
            var reply = this.Connection.SendThenWaitReply(p, 3);
            //应答‘{ 108 0 2 0 }’  2个字节长度  0 + xor
            this.ValidatePacket(reply, 2);
        }
        #endregion
    }
}
