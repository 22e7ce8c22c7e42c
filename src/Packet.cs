/*
 * Defines the command packet and turns a byte stream back into packets. A frame is the marker "{|"
 * (7B 7C), a big-endian length equal to the body length plus one, the command byte, the body, an
 * XOR checksum of the command and body, and the marker "|}". Serialize builds that frame.
 * PacketDecoder buffers incoming bytes, resynchronises on "{|", reads the length, checks the
 * checksum, and passes each good packet, stamped with a running ID, to the callback registered
 * with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Communications
{
    public class Packet
    {
        public readonly char Command;
        public readonly byte[] Body;
        public readonly int ID;
        public Packet(char command, byte[] body) : this(command, body, 0) { }
        public Packet(char command, byte[] body, int id)
        {
            Command = command;
            // A null body becomes empty, so Body.Length can be read without a null check.
            Body = body ?? new byte[0];
            ID = id;
        }

        public byte[] Serialize()
        {
            PacketSerializer serializer = new PacketSerializer();
            serializer.WriteString("{|", 2);
            // The length field is always two bytes here. For example, command 'A' (41) with body
            // 01 02 gives 7B 7C 00 03 41 01 02 42 7C 7D, where 42 = 41^01^02.
            serializer.WriteUInt16((ushort)(Body.Length + 1));
            serializer.WriteChar(Command);
            if (Body.Length > 0)
                serializer.WriteBytes(Body);
            byte checkSum = 0;
            checkSum ^= (byte)Command;
            for (int i = 0; i < Body.Length; ++i)
            {
                checkSum ^= Body[i];
            }
            serializer.WriteByte(checkSum);
            serializer.WriteString("|}", 2);
            return serializer.GetSerializedData();
        }
    }

    public class PacketDecoder
    {
        /// <summary>
        /// Bytes not yet consumed into a packet; the list also serves as the lock for Write and
        /// Clear.
        /// </summary>
        List<byte> _receivedBytes;
        /// <summary>
        /// Length field of the frame at the head of the buffer, counting the command byte and the
        /// body; 0 means the header has not been read yet.
        /// </summary>
        int _dataLength;
        /// <summary>
        /// Increments once per accepted packet and is not reset by Clear; DataReceiver uses these
        /// IDs to age out old packets.
        /// </summary>
        int _packetId;
        public readonly int DataLengthByteCount;
        private readonly Commons.Log.ILogger _logger;
        private Action<Packet> _packetReceived;
        public long ReceivedByteCount { get; private set; }
        public PacketDecoder(Commons.Log.ILogger logger, int dataLengthByteCount)
        {
            _logger = logger;
            DataLengthByteCount = dataLengthByteCount;
            ReceivedByteCount = 0;
            _receivedBytes = new List<byte>();
        }

        public void SetPacketReceivedAction(Action<Packet> packetReceived)
        {
            _packetReceived = packetReceived;
        }

        public void Clear()
        {
            lock (_receivedBytes)
                _receivedBytes.Clear();
        }
        public void Write(byte[] values)
        {
            lock (_receivedBytes)
            {
                ReceivedByteCount += values.Length;
                _receivedBytes.AddRange(values);
                // Counts "{|" markers in the buffer. A 7B as the last byte ends the scan and
                // zeroes the count. With two or more markers present, the stored length is
                // discarded and the header is read again from the buffer head.
                var index = _receivedBytes.IndexOf(0x7b);
                int count = 0;
                while (index >= 0)
                {
                    if (index == _receivedBytes.Count() - 1)
                    {
                        count = 0;
                        break;
                    }
                    if (_receivedBytes[index + 1] == 0x7c)
                        ++count;
                    index = _receivedBytes.IndexOf(0x7b, index + 1);
                }
                if(count>1)
                {
                    _dataLength = 0;
                }
                if (_dataLength == 0 && _receivedBytes.Count >= 2 + DataLengthByteCount)
                {
                    var headerLength = 2 + DataLengthByteCount;
                    // Discards leading bytes until the buffer starts with 7B 7C or fewer than a
                    // header's worth of bytes remain.
                    while (_receivedBytes.Count >= headerLength)
                    {
                        if (_receivedBytes[0] != 0x7b || _receivedBytes[1] != 0x7c)
                        {
                            _receivedBytes.RemoveAt(0);
                        }
                        else
                            break;
                    }
                    if (_receivedBytes.Count >= headerLength)
                    {
                        _dataLength = 0;
                        for (int i = 0; i < DataLengthByteCount; ++i)
                        {
                            // Big-endian: with two length bytes, 00 03 gives 3 and 01 2C gives
                            // 300.
                            _dataLength = (_dataLength * 256) + _receivedBytes[2 + i];
                        }
                    }
                }
                // A full frame takes marker (2) + length field + command and body (_dataLength) +
                // checksum (1) + end marker (2) bytes. For length 3 with a two-byte field, that is
                // 3+2+5 = 10.
                if (_dataLength > 0
                    && _receivedBytes.Count >= _dataLength + DataLengthByteCount + 5)
                {
                    ReceivedBytesToReceivedPacket();
                    _dataLength = 0;
                    // Takes out any further frame already in the buffer.
                    Write(new byte[0]);
                }
            }
        }

        private void ReceivedBytesToReceivedPacket()
        {
            // Strips the marker and length field, so index 0 is the command byte.
            _receivedBytes.RemoveRange(0, 2 + DataLengthByteCount);
            var command = (char)_receivedBytes[0];
            // The checksum follows the command and body, so it sits at index _dataLength.
            var orgChecksum = _receivedBytes[_dataLength];
            byte newChecksum = 0;
            for (int j = 0; j < _dataLength; ++j)
                newChecksum ^= _receivedBytes[j];
            if (newChecksum == orgChecksum)
            {
                var body = _receivedBytes.Skip(1).Take(_dataLength - 1).ToArray();
                // Removes the command, the body, the checksum and the two end-marker bytes; the
                // end marker's value is not checked.
                _receivedBytes.RemoveRange(0, _dataLength + 3);
                var packet = new Packet(command, body, _packetId++);
                OnPacketReceived(packet);
            }
            else
            {
                _logger.Error("Received wrong data (invalid checksum)", _receivedBytes.ToArray());
                // Remove data to next frame. frame pattern is 7B ..... 7C 7D
                int end = -1;
                for (var i = _receivedBytes.IndexOf(0x7d); i > 0; i = _receivedBytes.IndexOf(0x7d, i + 1))
                {
                    if (_receivedBytes[i - 1] == 0x7c)
                    {
                        end = i;
                        break;
                    }
                }
                // When no "|}" follows, nothing is removed here; the next header scan then
                // discards bytes up to the following "{|".
                if (end > 0)
                {
                    _receivedBytes.RemoveRange(0, end + 1);
                }
            }
        }

        /// <summary>
        /// Formats the bytes as hex only when debug logging is on, which avoids building the string
        /// otherwise.
        /// </summary>
        protected void DebugLog(string message, byte[] bytes)
        {
            if (_logger.IsDebugEnabled)
                _logger.Debug(message + " " + string.Join(" ", bytes.Select(x => x.ToString("X").PadLeft(2, '0'))));
        }

        /// <summary>
        /// Does nothing when no callback has been set with SetPacketReceivedAction.
        /// </summary>
        protected virtual void OnPacketReceived(Packet packet)
        {
            if (_packetReceived != null)
                _packetReceived(packet);
        }
    }
}
