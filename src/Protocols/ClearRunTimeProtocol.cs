/*
 * Sends the clear-run-time command with the fixed body from the string overload of CreatePacket
 * and hands the reply to ValidatePacket with 2.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    public class ClearRunTimeProtocol : BaseProtocol
    {
        public ClearRunTimeProtocol() : base(ProtocolTypes.ClearRunTime)
        {
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreatePacket("00");
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 2);
        }
    }
}
