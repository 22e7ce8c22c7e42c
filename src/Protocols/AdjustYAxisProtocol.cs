/*
 * Sends the adjust-Y-axis command with the fixed body from the string overload of CreatePacket and
 * hands the reply to ValidatePacket with 1.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    public class AdjustYAxisProtocol : BaseProtocol
    {
        public AdjustYAxisProtocol() : base(ProtocolTypes.AdjustYAxis)
        {
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreatePacket("00");
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 1);
        }
    }
}
