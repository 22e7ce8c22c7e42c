/*
 * Fixes the wire format in place: the exact bytes PacketEncoder produces, and how PacketDecoder
 * rebuilds packets from byte-at-a-time input, noise, a corrupt frame and back-to-back frames. It
 * also checks that PacketSerializer and PacketDeserializer agree on sign and byte order. In
 * Frame41, 0x7B 0x7C opens the frame, 0x00 0x03 matches the command byte plus two body bytes, 0x42
 * is the checksum, and 0x7C 0x7D closes it.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Communications;
using Xunit;

namespace PellaRa.LineGene.Communications.Tests
{
    public class FrameTests
    {
        // The checksum is 0x41 ^ 0x01 ^ 0x02, which is 0x42.
        private static readonly byte[] Frame41 = { 0x7B, 0x7C, 0x00, 0x03, 0x41, 0x01, 0x02, 0x42, 0x7C, 0x7D };

        [Fact]
        public void EncoderBuildsTheDocumentedFrame()
        {
            // Encoders and decoders in this file are all built with the same argument 2.
            var frame = new PacketEncoder(2).Encode(new Packet((char)0x41, new byte[] { 0x01, 0x02 }));
            Assert.Equal(Frame41, frame);
        }

        /// <summary>
        /// Each byte goes in as its own one-byte Write, so the decoder must carry a partial frame
        /// across calls. packets.Add is the callback, so the list holds packets in the order they
        /// were decoded.
        /// </summary>
        private static List<Packet> FeedByteByByte(params byte[][] writes)
        {
            var packets = new List<Packet>();
            var decoder = new PacketDecoder(LogManager.GetCurrentClassLogger(), 2);
            decoder.SetPacketReceivedAction(packets.Add);
            foreach (var write in writes)
                foreach (var b in write)
                    decoder.Write(new[] { b });
            return packets;
        }

        [Fact]
        public void DecoderReadsAFrameSplitAcrossWrites()
        {
            var packets = FeedByteByByte(Frame41);
            var packet = Assert.Single(packets);
            Assert.Equal((char)0x41, packet.Command);
            Assert.Equal(new byte[] { 0x01, 0x02 }, packet.Body);
        }

        [Fact]
        public void DecoderSkipsNoiseBeforeAHeader()
        {
            // The noise ends in a lone 0x7C that is followed by Frame41's 0x7B 0x7C. The decoder
            // must not treat that stray byte as the start of a header.
            var packets = FeedByteByByte(new byte[] { 0x00, 0x7D, 0x55, 0x7C }, Frame41);
            Assert.Equal(new byte[] { 0x01, 0x02 }, Assert.Single(packets).Body);
        }

        [Fact]
        public void DecoderDropsAFrameWithAWrongChecksumAndReadsTheNext()
        {
            var bad = (byte[])Frame41.Clone();
            // Index 7 is the checksum. Setting it to 0x41 makes it disagree with 0x41 ^ 0x01 ^
            // 0x02 = 0x42.
            bad[7] = 0x41;
            // A good frame after the bad one shows that the decoder resumes after dropping a
            // frame.
            var good = new PacketEncoder(2).Encode(new Packet('t', new byte[] { 0x09 }));
            var packets = FeedByteByByte(bad, good);
            var packet = Assert.Single(packets);
            Assert.Equal('t', packet.Command);
            Assert.Equal(new byte[] { 0x09 }, packet.Body);
        }

        [Fact]
        public void DecoderReadsTwoFramesThatArriveInOneWrite()
        {
            var packets = new List<Packet>();
            var decoder = new PacketDecoder(LogManager.GetCurrentClassLogger(), 2);
            decoder.SetPacketReceivedAction(packets.Add);
            var second = new PacketEncoder(2).Encode(new Packet('t', new byte[] { 0x09 }));
            // Both frames arrive in one Write call, so the decoder has to emit two packets from
            // one buffer.
            decoder.Write(Frame41.Concat(second).ToArray());
            Assert.Equal(new[] { (char)0x41, 't' }, packets.Select(x => x.Command));
        }

        [Fact]
        public void SignedFieldsAreReadBackWithTheirSign()
        {
            var ser = new PacketSerializer();
            ser.WriteInt16(-300);
            ser.WriteInt16(300);
            ser.WriteInt8(-5);
            var data = ser.GetSerializedData();
            // Each signed field is a sign character followed by the magnitude, high byte first.
            // For example, 300 is 0x012C, so -300 is '-', 0x01, 0x2C, and -5 as Int8 is '-', 0x05.
            Assert.Equal(new byte[] { (byte)'-', 0x01, 0x2C, (byte)'+', 0x01, 0x2C, (byte)'-', 0x05 }, data);
            var des = new PacketDeserializer(data);
            Assert.Equal(-300, des.ReadInt16());
            Assert.Equal(300, des.ReadInt16());
            Assert.Equal(-5, des.ReadInt8());
            // IsEnd confirms that the three reads used up all eight bytes.
            Assert.True(des.IsEnd());
        }

        [Fact]
        public void WriteUInt24IsBigEndian()
        {
            var ser = new PacketSerializer();
            ser.WriteUInt24(0x012345);
            Assert.Equal(new byte[] { 0x01, 0x23, 0x45 }, ser.GetSerializedData());
        }
    }
}
