/*
 * Sends the alarm switch and duration as a two-byte body, enabled flag then seconds, and hands the
 * reply to ValidatePacket with 2.
 */
using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    public class SetAlarmModeProtocol : BaseProtocol
    {
        public bool IsAlarmEnabled { get; set; }

        public byte AlarmSeconds { get; set; }

        public SetAlarmModeProtocol() : base(ProtocolTypes.SetAlarmMode)
        {
        }

        /// <summary>
        /// AlarmSeconds must be 1 to 99 even when the alarm is disabled, so the default of 0 is
        /// rejected.
        /// </summary>
        protected override void ValidateInput()
        {
            if (AlarmSeconds < 1 || AlarmSeconds > 99)
            {
                throw new ArgumentOutOfRangeException($"{nameof(AlarmSeconds)} must between 1 and 99");
            }
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreatePacket(new[] { (byte)(IsAlarmEnabled ? 1 : 0), AlarmSeconds });
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 2);
        }
    }
}
