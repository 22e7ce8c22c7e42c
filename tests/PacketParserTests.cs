/*
 * Checks how PacketParser.ParseRuntimeInfo lays out a 't' body: a hand-built 17-byte body is read
 * field by field, and a body one byte short is refused.
 */
using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Models;
using Xunit;

namespace PellaRa.LineGene.Communications.Tests
{
    public class PacketParserTests
    {
        [Fact]
        public void RuntimeBodyIsReadAsDocumented()
        {
            // For example, 0x037A = 890 gives 89.0 and 0x0258 = 600 gives 60.0. Bytes 1, 2, 3 give
            // 3600 + 120 + 3 = 3723 s, and the final bytes 1, 5 give 60 + 5 = 65.
            var body = new byte[] { 0x03, 0x7A, 0x00, 0x69, 4, 2, 0, 1, 2, 3, 0x02, 0x58, 1, 40, 0, 1, 5 };
            var info = PacketParser.ParseRuntimeInfo(new Packet('t', body), null);
            Assert.Equal(89.0, info.LeftTemp);
            Assert.Equal(105, info.CoverTemp);
            Assert.Equal(4, info.RunStage);
            Assert.Equal(2, info.RunStep);
            Assert.Equal(-1, info.RunCycle);
            Assert.Equal(3723, info.RunStepLeaveSeconds);
            Assert.Equal(60.0, info.TargetTemp);
            Assert.Equal(CoverState.Open, info.CoverState);
            Assert.Equal(40, info.CycleCount);
            Assert.Equal(65, info.remainingTime);
        }

        [Fact]
        public void BodyOfTheWrongLengthIsRefused()
        {
            // Sixteen bytes is one short of the seventeen accepted above.
            Assert.Throws<CommWrongResponseException>(() => PacketParser.ParseRuntimeInfo(new Packet('t', new byte[16]), null));
        }
    }
}
