/*
 * Builds the wire frame for a packet, byte for byte the same as Packet.Serialize: the "{|" marker,
 * a two-byte length of body plus one, the command, the body, an XOR checksum and the "|}" marker.
 * DataLengthByteCount is stored but does not change the two-byte length written.
 */
namespace PellaRa.LineGene.Communications
{
    public class PacketEncoder
    {
        public readonly int DataLengthByteCount;
        public PacketEncoder(int dataLengthByteCount)
        {
            DataLengthByteCount = dataLengthByteCount;
        }

        public byte[] Encode(Packet packet)
        {
            PacketSerializer serializer = new PacketSerializer();
            serializer.WriteString("{|", 2);
            serializer.WriteUInt16((ushort)(packet.Body.Length + 1));
            serializer.WriteChar(packet.Command);
            if (packet.Body.Length > 0)
                serializer.WriteBytes(packet.Body);
            byte checkSum = 0;
            // The checksum covers only the command and body, not the marker or length bytes,
            // matching what PacketDecoder recomputes.
            checkSum ^= (byte)packet.Command;
            for(int i = 0; i < packet.Body.Length; ++i)
            {
                checkSum ^= packet.Body[i];
            }
            serializer.WriteByte(checkSum);
            serializer.WriteString("|}", 2);
            return serializer.GetSerializedData();
        }
    }
}
