/*
 * Produces an IConnection for an instrument address, given an existing connection as reusedConn.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications
{
    public interface IConnectionFactory
    {
        IConnection Connect(InstrumentAddress address, IConnection reusedConn);
    }
}
