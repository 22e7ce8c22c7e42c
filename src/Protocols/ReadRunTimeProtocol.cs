/*
 * Reads the instrument's run time and turns the four reply bytes into total minutes.
 */
namespace PellaRa.LineGene.Communications.Protocols
{
    public class ReadRunTimeProtocol : BaseProtocol
    {
        public int RunMinutes { get; private set; }

        public ReadRunTimeProtocol() : base(ProtocolTypes.ReadRunTime)
        {
        }

        protected override void ExecuteLogic()
        {
            var packetToSend = CreatePacket("00");
            var received = Connection.SendThenWaitReply(packetToSend);
            ValidatePacket(received, 4);
            // Bytes 0-1 are a 16-bit day count, byte 2 hours, byte 3 minutes. Example: 0,1,2,30
            // give ((0*256+1)*24+2)*60+30 = 1590.
            RunMinutes = ((received.Body[0] * 256 + received.Body[1]) * 24 + received.Body[2]) * 60 + received.Body[3];
        }
    }
}
