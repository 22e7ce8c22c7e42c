/*
 * Appends fields to a growing byte list in wire order; GetSerializedData then returns them as an
 * array. Multi-byte integers are written big-endian. The fixed-count writers pad missing entries
 * with a default value and drop any beyond the count. The signed writers put an ASCII '+' or '-'
 * before the magnitude. PacketDeserializer reads back the same layouts.
 */
using System;
using System.Collections.Generic;

namespace PellaRa.LineGene.Communications
{
    public class PacketSerializer
    {
        private static readonly System.Text.Encoding Encoding = System.Text.Encoding.ASCII;
        private readonly List<byte> SerializedData;
        public PacketSerializer()
        {
            SerializedData = new List<byte>();
        }

        #region Write
        /// <summary>
        /// Pads with zeros or cuts the string to exactly length bytes, so "AB" with length 4 gives
        /// 41 42 00 00. A null value writes only zeros.
        /// </summary>
        public void WriteString(string value, int length)
        {
            if (value == null)
                value = string.Empty;
            var values = Encoding.GetBytes(value);
            for (int i = 0; i < length; i++)
            {
                if (i < values.Length)
                    SerializedData.Add(values[i]);
                else
                    SerializedData.Add(0);
            }
        }
        /// <summary>
        /// Values 128 to 255 are written as the raw byte rather than being ASCII-encoded; anything
        /// above 255 throws.
        /// </summary>
        public void WriteChar(char value)
        {
            if (value > byte.MaxValue)
                throw new System.ArgumentOutOfRangeException("value > 255");
            SerializedData.Add((byte)value);
        }
        public void WriteByte(byte value)
        {
            SerializedData.Add(value);
        }
        public void WriteBytes(byte[] value)
        {
            SerializedData.AddRange(value);
        }
        /// <summary>
        /// Values {1,2} with count 4 give 01 02 00 00.
        /// </summary>
        public void WriteBytes(byte[] values, int count, byte defaultValue = 0)
        {
            for (int i = 0; i < count; ++i)
            {
                if (i < values.Length)
                    WriteByte(values[i]);
                else
                    WriteByte(defaultValue);
            }
        }
        /// <summary>
        /// 300 gives 01 2C.
        /// </summary>
        public void WriteUInt16(ushort value)
        {
            byte high = (byte)(value / 0x100), low = (byte)(value % 0x100);
            SerializedData.Add(high);
            SerializedData.Add(low);
        }
        public void WriteUInt16s(ushort[] values, int count, ushort defaultValue = 0)
        {
            for (int i = 0; i < count; ++i)
            {
                if (i < values.Length)
                    WriteUInt16(values[i]);
                else
                    WriteUInt16(defaultValue);
            }
        }
        /// <summary>
        /// 70000 (0x11170) gives 01 11 70.
        /// </summary>
        public void WriteUInt24(int value)
        {
            SerializedData.Add((byte)(value / 0x10000));
            SerializedData.Add((byte)(value % 0x10000 / 0x100));
            SerializedData.Add((byte)(value % 0x100));
        }
        public void WriteUInt24s(int[] values, int count, int defaultValue = 0)
        {
            for (int i = 0; i < count; ++i)
            {
                if (i < values.Length)
                    WriteUInt24(values[i]);
                else
                    WriteUInt24(defaultValue);
            }
        }
        /// <summary>
        /// -5 gives 2D 00 05, and 5 gives 2B 00 05.
        /// </summary>
        public void WriteInt16(Int16 value)
        {
            if (value >= 0)
            {
                SerializedData.Add((byte)'+');
                WriteUInt16((ushort)value);
            }
            else if (value < 0)
            {
                SerializedData.Add((byte)'-');
                WriteUInt16((ushort)-value);
            }
        }

        /// <summary>
        /// The magnitude is cast to a byte, so only its low 8 bits are kept: 300 is written as '+'
        /// then 2C.
        /// </summary>
        public void WriteInt8(int value)
        {
            if (value >= 0)
            {
                SerializedData.Add((byte)'+');
                WriteByte((byte)value);
            }
            else if (value < 0)
            {
                SerializedData.Add((byte)'-');
                WriteByte((byte)-value);
            }
        }
        #endregion
        #region Serialize
        public byte[] GetSerializedData()
        {
            return SerializedData.ToArray();
        }
        /// <summary>
        /// Empties the buffer so the same serializer can build another frame.
        /// </summary>
        public void Clear()
        {
            SerializedData.Clear();
        }
        #endregion
    }
}
