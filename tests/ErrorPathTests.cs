/*
 * Exercises the library's failure paths without an instrument, using ScriptedConnection, which
 * counts every frame sent and answers only when Reply is set. It checks three things: invalid
 * protocol input throws before any frame leaves, SendThenWaitReply gives up with a timeout after
 * its attempts, and Connect rejects the reply it is given.
 */
using System;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;
using Xunit;

namespace PellaRa.LineGene.Communications.Tests
{
    public class ErrorPathTests
    {
        [Fact]
        public void InputIsRefusedBeforeAnythingIsSent()
        {
            var conn = new ScriptedConnection();
            var serialNo = conn.CreateProtocol<SetSerialNoProtocol>();
            // Five characters, where JobTests.InstrumentSettings stores a twelve-character serial
            // number without error.
            serialNo.SerialNo = "SHORT";
            Assert.Throws<ArgumentException>(() => serialNo.Execute());
            var alarm = conn.CreateProtocol<SetAlarmModeProtocol>();
            alarm.AlarmSeconds = 0;
            Assert.Throws<ArgumentOutOfRangeException>(() => alarm.Execute());
            var gain = conn.CreateProtocol<SetChannelGainProtocol>();
            // Seven gains, one short of the eight that JobTests passes successfully.
            gain.Gains = new byte[7];
            Assert.Throws<ArgumentException>(() => gain.Execute());
            // A count of zero shows that all three checks threw before SendBuffer was reached.
            Assert.Equal(0, conn.SendCount);
        }

        [Fact]
        public void SendThenWaitReplyRetriesThenTimesOut()
        {
            // No Reply is set, so nothing ever answers. The 100 ms limit keeps the three waits
            // short.
            var conn = new ScriptedConnection { MaxReceiveTimeoutMillseconds = 100 };
            Assert.Throws<TimeoutException>(() => conn.SendThenWaitReply(new Packet('n', null), 3));
            // The argument 3 turned into exactly three sends before the TimeoutException.
            Assert.Equal(3, conn.SendCount);
        }

        [Fact]
        public void ConnectRefusesAPlateTypeOtherThan2()
        {
            // The body is all zeros apart from byte 4, so setting it to 1 is the only thing that
            // makes Connect refuse this reply.
            var body = new byte[14];
            body[4] = 1;
            var conn = new ScriptedConnection { Reply = new Packet('g', body) };
            Assert.Throws<CommWrongResponseException>(() => conn.CreateProtocol<ConnectProtocol>().Execute());
        }
    }
}
