/*
 * Turns reply bodies into model values. Each parser first requires an exact body length and throws
 * CommWrongResponseException on a mismatch, then reads fixed-position fields in order with
 * PacketDeserializer. Temperatures arrive as 16-bit integers divided by ten, so a raw 300 becomes
 * 30.0. Times arrive as separate hour, minute and second bytes and are combined into seconds.
 * Cycle numbers are lowered by one on the way in.
 */
using PellaRa.LineGene.Models;
using System.Text;

namespace PellaRa.LineGene.Communications
{
    public static class PacketParser
    {
        #region Parse Packet Data
        static Commons.Log.ILogger logger = Commons.Log.LogManager.GetCurrentClassLogger();
        public static RuntimeInfo ParseRuntimeInfo(Packet packet,InstrumentFeature instFeature)
        {
            PacketDeserializer packetDeserializer = new PacketDeserializer(packet.Body);
            var item = new RuntimeInfo(TempSensor.DB);
            // 17 bytes: 2+2 temperatures, 3 run bytes, 3 time bytes, 2 target temperature, cover
            // state, cycle count, and 3 remaining-time bytes.
            ValidatePacket(packet, 17);
            item.LeftTemp = packetDeserializer.ReadUInt16() / 10.0;
            item.CoverTemp = packetDeserializer.ReadUInt16();
            item.RunStage = packetDeserializer.ReadByte();
            item.RunStep = packetDeserializer.ReadByte();
            // The cycle is stored one lower than sent, so a raw 1 becomes 0.
            item.RunCycle = packetDeserializer.ReadByte() - 1;
            // Hours, minutes and seconds: bytes 01 02 03 give 3723 seconds.
            item.RunStepLeaveSeconds = packetDeserializer.ReadByte() * 3600
                + packetDeserializer.ReadByte() * 60
                + packetDeserializer.ReadByte();
            item.TargetTemp = packetDeserializer.ReadUInt16() / 10.0;
            item.CoverState = (CoverState)packetDeserializer.ReadByte();
            item.CycleCount = packetDeserializer.ReadByte();
            item.remainingTime = packetDeserializer.ReadByte()* 3600
                + packetDeserializer.ReadByte()*60 
                + packetDeserializer.ReadByte();
            return item;
        }
        public static FluorescenceInfo ParseFluorescence(Packet packet, InstrumentFeature instFeature)
        {
            var item = new FluorescenceInfo();
            PacketDeserializer packetDeserializer = new PacketDeserializer(packet.Body);
            // The 360 bytes fit the reads below only when WellCount × RawFlrCount × 2 + 8 = 360,
            // that is, when WellCount × RawFlrCount is 176.
            ValidatePacket(packet, 360);
            item.Stage = packetDeserializer.ReadByte();
            // The step is not in this packet and is marked -1.
            item.Step = -1;
            // The byte cast wraps, so a raw 0 becomes 255.
            item.Cycle = (byte)(packetDeserializer.ReadByte() - 1);
            item.Channel = packetDeserializer.ReadByte();
            item.Temp = packetDeserializer.ReadUInt16()/ 10.0;
            item.Flrs = new ushort[instFeature.PlateType.WellCount][];
            for (int i = 0; i < instFeature.PlateType.WellCount; ++i)
            {
                item.Flrs[i] = new ushort[AppConsts.RawFlrCount];
                for (int j = 0; j < AppConsts.RawFlrCount; ++j)
                    item.Flrs[i][j] = packetDeserializer.ReadUInt16();
            }
            item.Gain = packetDeserializer.ReadByte();
            item.ChannelTemp = item.Temp;
            item.gears = packetDeserializer.ReadByte();
            item.k = packetDeserializer.ReadByte();
            return item;
        }
        public static InstrumentFaltType ParseInstrumentFalt(Packet packet)
        {
            ValidatePacket(packet, 1);
            return (InstrumentFaltType)packet.Body[0];
        }
        public static int[,] ParseOriginInfo(Packet packet)
        {
            ValidatePacket(packet, 48);
            // Eight rows of 6 bytes make 48: a byte, a big-endian pair, a byte, another pair. C#
            // evaluates operands left to right, so the first ReadByte in each pair is the high
            // byte.
            int[,] orgs = new int[8, 4];
            PacketDeserializer ds = new PacketDeserializer(packet.Body);
            for (var i = 0; i < 8; ++i)
            {
                orgs[i, 0] = ds.ReadByte();
                orgs[i, 1] = ds.ReadByte() * 256 + ds.ReadByte();
                orgs[i, 2] = ds.ReadByte();
                orgs[i, 3] = ds.ReadByte() * 256 + ds.ReadByte();
            }
            return orgs;
        }
        public static char ParseDryOrRunEnd(Packet packet)
        {
            ValidatePacket(packet, 2);
            // Returns the second body byte as a character; the first byte is not used.
            return (char)packet.Body[1];
        }

        private static void ValidatePacket(Packet packet, int bodyLength)
        {
            if (packet.Body.Length != bodyLength)
                throw new CommWrongResponseException($"Data length is incorrect. expected:{bodyLength}, actual:{packet.Body.Length}");
        }

        /// <summary>
        /// A call with a single length binds to the int overload above. This one applies to two or
        /// more lengths, and its message lists each length followed by a comma, for example
        /// "expected:17,20,actual:5".
        /// </summary>
        private static void ValidatePacket(Packet packet, params int[] bodyLengths)
        {
            bool found = false;
            foreach (var bodyLength in bodyLengths)
            {
                if (packet.Body.Length == bodyLength)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("Data length is incorrect. expected:");
                foreach (var bodyLength in bodyLengths)
                {
                    builder.Append(bodyLength).Append(",");
                }
                builder.AppendFormat("actual:{0}", packet.Body.Length);
                throw new CommWrongResponseException(builder.ToString());
            }
        }
        #endregion

    }
}
