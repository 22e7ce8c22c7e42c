/*
 * Range-checks cover temperature and tube volume, then sends them with the cover flag and run mode
 * in one request and hands the reply to ValidatePacket with 2.
 */
using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetCoverTempOrTubeVolumeProtocol : BaseProtocol
    {
        public double CoverTemp { get; set; }

        public bool IsCoverEnabled { get; set; }

        public double TubeVolume { get; set; }

        public int RunMode { get; set; }

        public SetCoverTempOrTubeVolumeProtocol() : base(ProtocolTypes.SetCoverTempOrTubeVolume)
        {
        }

        /// <summary>
        /// CoverTemp must lie in 0-110 and TubeVolume in 0-999, both inclusive; either out of range
        /// throws ArgumentException. RunMode is not checked.
        /// </summary>
        protected override void ValidateInput()
        {
            if (CoverTemp > 110 || CoverTemp < 0)
            {
                throw new ArgumentException(nameof(CoverTemp));
            }
            if (TubeVolume > 999 || TubeVolume < 0)
            {
                throw new ArgumentException(nameof(TubeVolume));
            }
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreateRequestPacket();
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 2);
        }

        private Packet CreateRequestPacket()
        {
            var ser = new PacketSerializer();
            // Layout is CoverTemp (16-bit), flag byte, TubeVolume (16-bit), run mode byte. The
            // ushort casts truncate, so 105.9 goes out as 105 and 20.5 as 20.
            ser.WriteUInt16((ushort)CoverTemp);
            ser.WriteByte((byte)(IsCoverEnabled ? 1 : 0));
            ser.WriteUInt16((ushort)TubeVolume);
            ser.WriteByte((byte)RunMode);
            return CreatePacket(ser.GetSerializedData());
        }
    }
}
