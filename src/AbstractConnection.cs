/*
 * Sends framed packets through a transport supplied by a subclass and matches replies to requests
 * by command character. Send runs callers one at a time under a lock and keeps a minimum gap
 * between writes. SendThenWaitReply claims a single pending-reply slot, drops stale replies for
 * that command, sends, and polls the DataReceiver until a packet with the same command arrives or
 * the line stays quiet past the timeout. While that slot is held, sends for other commands wait.
 * Receiver and Encoder must be set before the first send, because both paths call them directly.
 */
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace PellaRa.LineGene.Communications
{
    public abstract class AbstractConnection
    {
        protected ILogger _logger = LogManager.GetCurrentClassLogger();
        private object _sendLockObj = new object();
        /// <summary>
        /// Request that is waiting for its reply, or null when none is. It is set only through the
        /// CompareExchange in SendThenWaitReply and cleared in that method's finally block.
        /// </summary>
        private Packet _needReplySendingPacket = null;

        /// <summary>
        /// Minimum milliseconds from the end of one write to the start of the next.
        /// </summary>
        public int IntervalMillsecondsBetweenSend = 100;
        /// <summary>
        /// Quiet-time limit rather than a total limit: the wait restarts whenever any byte arrives.
        /// </summary>
        public int MaxReceiveTimeoutMillseconds = 6000;
        protected internal DataReceiver Receiver { get; set; }
        protected internal PacketEncoder Encoder { get; set; }
        public InstrumentFeature InstFeature { get; set; }
        protected DateTime LastSendPacketTime { get; private set; }

        protected abstract void SendBuffer(byte[] buffer);
        public abstract ILogger GetLogger();

        /// <summary>
        /// Virtual so a subclass can give slow commands a longer quiet-time limit.
        /// </summary>
        public virtual int GetMaxReceiveTimeoutMillseconds(char command)
        {
            return MaxReceiveTimeoutMillseconds;
        }
        public virtual void Send(Packet packet)
        {
            // A send for another command waits while a reply-awaited request is outstanding; a
            // send for the same command goes straight through.
            // The slot is read once, as another thread may release it between two reads.
            while ((_needReplySendingPacket?.Command ?? packet.Command) != packet.Command)
                Thread.Sleep(10);
            // The lock covers the gap check, the encoding, the write and the timestamp, so two
            // threads cannot interleave frames on the wire.
            lock (_sendLockObj)
            {
                // Polled in 50 ms steps, so the real gap can overshoot. For example, with an
                // interval of 100 and a last send at t=0, checks at 50 and 100 ms fail and the
                // send goes out at about 150 ms.
                while (LastSendPacketTime.AddMilliseconds(IntervalMillsecondsBetweenSend) > DateTime.Now)
                {
                    // If the clock has moved backwards, the stored time is pulled back to now so
                    // the loop ends within one interval.
                    if (LastSendPacketTime > DateTime.Now)
                    {
                        LastSendPacketTime = DateTime.Now; //dec 24, 2019, when ev500 close suddenly, computer time will rollback.
                    }
                    Thread.Sleep(50);
                }
                var buffer = Encoder.Encode(packet);
                SendBuffer(buffer);
                // Logs the command as its number and its ProtocolTypes name, followed by the frame
                // in two-digit hex.
                _logger.Info(string.Format("SSSend = Command : [({0}){1}], Content : {2}", packet.Command,
                    (ProtocolTypes)packet.Command,
                    string.Join(" ", buffer.Select(x => x.ToString("X").PadLeft(2, '0')))));
                // Stamped after the write, so the gap is measured from when the send finished.
                LastSendPacketTime = DateTime.Now;
            }
        }
        public Packet SendThenWaitReply(Packet packet,int maxSendTimes=-1)
        {
            // The pending slot is claimed atomically, so two callers cannot both take it.
            while (Interlocked.CompareExchange(ref _needReplySendingPacket, packet, null) != null)
                Thread.Sleep(10);
            try
            {
                // Clears queued replies for this command so that a late answer to an earlier
                // request is not returned for this one.
                Receiver.RemovePackets(x => x.Command == packet.Command);
                // Any value below 1, including the default of -1, means a single attempt.
                int restTimes = (maxSendTimes<1?1:maxSendTimes);
                while (restTimes-- > 0)
                {
                    try
                    {
                        Send(packet);
                        // Any new byte on the line, even one for another command, resets the
                        // countdown. With a 6000 ms limit, the call returns a timeout only after
                        // about 600 idle 10 ms polls in a row.
                        long lastReceivedByteCount = Receiver.ReceivedByteCount;
                        int noResponseTime = GetMaxReceiveTimeoutMillseconds(packet.Command);
                        while (noResponseTime > 0)
                        {
                            Thread.Sleep(10);
                            var recvPacket = Receiver.ReadReceivedPacket(packet.Command);
                            if (recvPacket != null)
                            {
                                // The reply is re-encoded only to produce the hex in the log line.
                                var buffer = Encoder.Encode(recvPacket);
                                _logger.Info(string.Format("RRRecv = Command : [({0}){1}], Content : {2}", packet.Command,
                                    (ProtocolTypes)packet.Command,
                                    string.Join(" ", buffer.Select(x => x.ToString("X").PadLeft(2, '0')))));
                                return recvPacket;
                            }

                            if (lastReceivedByteCount == Receiver.ReceivedByteCount)
                            {
                                noResponseTime -= 10;
                            }
                            else
                            {
                                lastReceivedByteCount = Receiver.ReceivedByteCount;
                                noResponseTime = GetMaxReceiveTimeoutMillseconds(packet.Command);
                            }
                        }
                    }
                    catch (TimeoutException ex)
                    {
                        // restTimes was decremented at the loop test, so it is 0 on the last
                        // attempt. Timeouts from earlier attempts are swallowed and the packet is
                        // sent again.
                        if (restTimes == 0)
                            throw ex;
                    }
                }
                // Reached when every attempt ran out its quiet time without a matching reply.
                throw new TimeoutException("No response for " + packet.Command.ToString());
            }
            finally
            {
                // Frees the slot on both return and throw, so sends for other commands waiting in
                // Send can go ahead.
                _needReplySendingPacket = null;
            }
        }
        /// <summary>
        /// Hands back every queued packet that matches; unless keepPacket is true, they are removed
        /// from the queue.
        /// </summary>
        public IList<Packet> ReadReceivedPackets(Predicate<Packet> filter, bool keepPacket = false)
        {
            return Receiver.ReadReceivedPackets(filter, keepPacket);
        }
        /// <summary>
        /// The protocol needs a public parameterless constructor. The cast throws
        /// InvalidCastException if the concrete connection does not implement IConnection.
        /// </summary>
        public T CreateProtocol<T>() where T : IProtocol
        {
            T t = Activator.CreateInstance<T>();
            t.Connection = (IConnection)this;
            return t;
        }

        public long ReceivedPacketCount => Receiver.ReceivedPacketCount;
    }
}
