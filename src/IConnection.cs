/*
 * Declares the link to one instrument: open it at an address, send a packet or send and wait for
 * the reply, read buffered received packets, create protocol objects bound to it, and reset or
 * close it.
 */
using System;
using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications
{
    public interface IConnection
    {
        PellaRa.LineGene.Commons.Log.ILogger GetLogger();

        void Send(Packet packet);

        Packet SendThenWaitReply(Packet packet, int maxSendTimes = 3);

        IList<Packet> ReadReceivedPackets(Predicate<Packet> filter, bool keepPacket = false);

        T CreateProtocol<T>() where T : IProtocol;

        void Open(InstrumentAddress address);

        void Close();

        bool IsOpen { get; }

        long ReceivedPacketCount { get; }

        void Reset();
        InstrumentFeature InstFeature { get; set; }
    }
}
