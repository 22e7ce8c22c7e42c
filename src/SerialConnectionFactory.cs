/*
 * Finds a serial port where the instrument answers a ConnectProtocol handshake and returns the
 * connection open on that port. If the address names a port, only that port is tried. Otherwise
 * every available port is tried, with the last successful port first. Ports that opened but failed
 * the handshake get a second pass with a longer read timeout. The winning port is remembered for
 * the next call and written back into address.Address, and the finally block restores the normal
 * timeouts on every exit.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Communications
{
    public class SerialConnectionFactory: IConnectionFactory
    {
        protected static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        private string _lastPortName;

        public IConnection Connect(InstrumentAddress address, IConnection reusedConn)
        {
            // Reuses the given connection only if it is a SerialConnection; any other type is
            // ignored and a new one is made.
            var conn = reusedConn as SerialConnection;
            if (conn == null)
                conn = new SerialConnection();
            if (conn.IsOpen)
                conn.Close();
            // On the first call _lastPortName is null, so the list keeps the system order.
            var ports = SerialConnection.GetPortNames(_lastPortName);
            if (!string.IsNullOrEmpty(address.Address))
            {
                // A named port must be in the current port list, or CommunicationException is
                // thrown before anything is opened.
                if (!ports.Any(x => x == address.Address))
                    throw new CommunicationException($"Serial port {address.Address} is invalid.");
                ports = new[] { address.Address };
            }
            if (ports.Length == 0)
            {
                throw new CommunicationException("Not found available serial port.");
            }
            // Cleared before trying, so a call that fails leaves no preferred port for the next
            // call.
            _lastPortName = null;
            List<string> failedPorts = new List<string>();
            try {
                // The first pass uses short 500 ms timeouts so that silent ports are passed over
                // quickly.
                conn.ReadTimeoutMillseconds = 500;
                conn.WriteTimeMillseconds = 500;
                foreach (var port in ports)
                {
                    try
                    {
                        conn.Open(InstrumentAddress.CreateSerialAddress(port));
                        var protocol = conn.CreateProtocol<ConnectProtocol>();
                        try
                        {
                            protocol.Execute();
                            _lastPortName = port;
                            address.Address = port;
                            return conn;
                        }
                        catch (System.Exception ex)
                        {
                            logger.Debug("connect {0}, error:{1}", port, ex.Message);
                        }
                        conn.Close();
                        // Only ports that opened but failed the handshake are kept for a retry;
                        // ports that would not open are dropped in the catch below.
                        failedPorts.Add(port);
                    }
                    catch (System.Exception ex)
                    {
                        logger.Debug("open {0}, error:{1}", port, ex.Message);
                    }
                }
                // The retry raises only the read timeout, to 1000 ms; the write timeout stays at
                // 500 ms.
                conn.ReadTimeoutMillseconds = 1000;
                foreach (var port in failedPorts)
                {
                    try
                    {
                        conn.Open(InstrumentAddress.CreateSerialAddress(port));
                        var protocol = conn.CreateProtocol<ConnectProtocol>();
                        try
                        {
                            protocol.Execute();
                            _lastPortName = port;
                            address.Address = port;
                            return conn;
                        }
                        catch (System.Exception ex)
                        {
                            logger.Debug("open {0}, error:{1}", port, ex.Message);
                        }
                        conn.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            finally {
                // Leaves the connection at 1000 ms read and 3000 ms write timeouts whether it
                // succeeded or failed.
                conn.ReadTimeoutMillseconds = 1000;
                conn.WriteTimeMillseconds = 3000;
            }
            // Reached when no port completed the handshake in either pass.
            throw new CommunicationException("Failed to connect instrument.");
        } 
    }
}
