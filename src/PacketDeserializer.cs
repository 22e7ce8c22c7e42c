/*
 * Reads fields in order from a packet body by moving one offset forward. It handles
 * zero-terminated fixed-width strings, single bytes and characters, big-endian 16-bit values, and
 * signed values in which an ASCII '+' or '-' comes before the magnitude, matching the layouts
 * PacketSerializer writes. There are no bounds checks, so reading past the array end throws
 * IndexOutOfRangeException.
 */
using System;

namespace PellaRa.LineGene.Communications
{
    public class PacketDeserializer
    {
        private static readonly System.Text.Encoding Encoding = System.Text.Encoding.ASCII;

        private byte[] SerializedData;
        private int offset;
        public PacketDeserializer(byte[] value)
        {
            SerializedData = value;
        }
        #region Seek
        public void SeekToBegin()
        {
            offset = 0;
        }
        /// <summary>
        /// A negative position counts back from the end: with Length 10, Seek(-2) sets the offset
        /// to 8.
        /// </summary>
        public void Seek(int position)
        {
            if (position >= 0)
                offset = position;
            else
                offset = SerializedData.Length + position;
        }
        public int Length => SerializedData.Length;
        public int Offset => offset;
        public bool IsEnd()
        {
            return offset == SerializedData.Length;
        }
        #endregion
        #region Read
        public string ReadString(int length)
        {
            int actualLength = -1;
            // Stops at the first zero byte or at length. For bytes 41 42 00 43 with length 4, the
            // result is "AB" and the offset still advances by 4.
            for (int i = ++actualLength; i < length && SerializedData[offset + actualLength] != 0; i = ++actualLength) { }
            string str = Encoding.GetString(SerializedData, offset, actualLength);
            offset += length;
            return str;
        }
        public string ReadU8Bytes(int length) //UTF8
        {
            int actualLength = -1;
            for (int i = ++actualLength; i < length && SerializedData[offset + actualLength] != 0; i = ++actualLength) { }
            // Same as ReadString, but the bytes are decoded as UTF-8.
            string str = System.Text.Encoding.UTF8.GetString(SerializedData, offset, actualLength);
            offset += length;
            return str;
        }
        public char ReadChar()
        {
            offset += 1;
            return (char)SerializedData[offset - 1];
        }
        public byte ReadByte()
        {
            offset += 1;
            return SerializedData[offset - 1];
        }
        /// <summary>
        /// High byte first: 01 2C gives 300.
        /// </summary>
        public UInt16 ReadUInt16()
        {
            byte high = SerializedData[offset], low = SerializedData[offset + 1];
            offset += 2;
            return (ushort)(high * 0x100 + low);
        }
        public short ReadInt16()
        {
            char sign = ReadChar();
            ushort value = ReadUInt16();
            // Any sign character other than '-' counts as positive: '-' 00 05 gives -5.
            return (short)(sign == '-' ? -value : value);
        }
        /// <summary>
        /// Same scheme with a one-byte magnitude, returned as a short so that -255 to 255 fits.
        /// </summary>
        public short ReadInt8()
        {
            char sign = ReadChar();
            byte value = ReadByte();
            return (short)(sign == '-' ? -value : value);
        }
        #endregion
    }
}
