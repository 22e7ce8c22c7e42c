/*
 * Contract for one instrument command: a type tag, the connection it uses, and Execute to run it.
 */
namespace PellaRa.LineGene.Communications
{
    public interface IProtocol
    {
        ProtocolTypes ProtocolType { get; }
        IConnection Connection { get; set; }
        void Execute();
    }
}
