/*
 * Queues packets decoded from incoming bytes so that callers can take them out by command or by
 * predicate. Write passes raw bytes to the PacketDecoder, which calls OnPacketReceived for each
 * complete frame. That callback prunes stale packets, appends the new one, counts it and raises
 * PacketReceived. Every read, removal and append locks the same list, so they run one at a time
 * with the receiving thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Communications
{
    public class DataReceiver
    {
        #region Fields
        private readonly PacketDecoder _decoder;
        private List<Packet> _receivedPackets;
        private readonly Commons.Log.ILogger _logger;
        #endregion

        #region Members
        public event EventHandler PacketReceived;
        public long ReceivedPacketCount { get; private set; }
        public long ReceivedByteCount => _decoder.ReceivedByteCount;
        #endregion

        #region Constructors
        public DataReceiver(Commons.Log.ILogger logger, PacketDecoder packetDecoder)
        {
            _logger = logger;
            _decoder = packetDecoder;
            // From here on, each frame the decoder completes lands in OnPacketReceived.
            packetDecoder.SetPacketReceivedAction(OnPacketReceived);
            _receivedPackets = new List<Packet>();
            ReceivedPacketCount = 0;
        }
        #endregion

        #region Methods
        public void Write(byte[] values)
        {
            _decoder.Write(values);
        }
        /// <summary>
        /// Returns an empty list when nothing matches.
        /// </summary>
        public IList<Packet> ReadReceivedPackets(Predicate<Packet> filter, bool keepPacket = false)
        {
            lock (_receivedPackets)
            {
                var packets = _receivedPackets.Where(x => filter(x)).ToList();
                if (!keepPacket)
                {
                    foreach (var packet in packets)
                        _receivedPackets.Remove(packet);
                }
                return packets;
            }
        }
        /// <summary>
        /// Takes the earliest-queued packet for the command, or returns null if there is none.
        /// </summary>
        public Packet ReadReceivedPacket(char command)
        {
            lock (_receivedPackets)
            {
                var packet = _receivedPackets.Where(x => x.Command == command).FirstOrDefault();
                if (packet != null) _receivedPackets.Remove(packet);
                return packet;
            }
        }
        public void RemovePackets(Predicate<Packet> predicate)
        {
            lock (_receivedPackets)
            {
                // The index advances only when an item is kept, because RemoveAt shifts the next
                // item into slot i.
                for(int i = 0; i < _receivedPackets.Count;)
                {
                    if (predicate(_receivedPackets[i]))
                        _receivedPackets.RemoveAt(i);
                    else
                        i++;
                }
            }
        }

        /// <summary>
        /// Drops partly received bytes and queued packets; ReceivedPacketCount is not reset.
        /// </summary>
        public void Clear()
        {
            _decoder.Clear();
            lock (_receivedPackets)
                _receivedPackets.Clear();
        }

        protected virtual void OnPacketReceived(Packet packet)
        {
            lock (_receivedPackets)
            {
                // Drops queued packets whose ID is more than 10 below the new one. For example, a
                // new ID of 25 discards IDs 0 to 14 and keeps 15 to 24.
                var oldPackets = _receivedPackets.Where(x => x.ID < packet.ID - 10).ToArray();
                foreach (var x in oldPackets)
                {
                    _receivedPackets.Remove(x);
                    _logger.Error("Discard old packet(command={0}).", (ProtocolTypes)x.Command);
                }
                _receivedPackets.Add(packet);
                ++ReceivedPacketCount;
            }

            // Raised outside the lock, so handlers can read the queue without blocking the next
            // append.
            if (PacketReceived != null)
                PacketReceived(this, EventArgs.Empty);
        }
        #endregion
    }
}
