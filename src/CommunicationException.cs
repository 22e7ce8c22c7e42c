/*
 * Exception types for communication failures: a base that carries a message, plus subtypes for
 * malformed packets and for responses of the wrong shape, each with a default message.
 */
namespace PellaRa.LineGene.Communications
{
    public class CommunicationException : System.Exception
    {
        public CommunicationException(string message) : base(message) { }
    }

    public class CommInvalidPacketException : CommunicationException
    {
        public CommInvalidPacketException(string message) : base(message) { }
        public CommInvalidPacketException() : base("Invalid packet.") { }
    }
    /// <summary>
    /// PacketParser throws this when a reply body's length differs from what the parser expects.
    /// </summary>
    public class CommWrongResponseException : CommunicationException
    {
        public CommWrongResponseException(string message) : base(message) { }
        public CommWrongResponseException() : base("Wrong response.") { }
    }
}
