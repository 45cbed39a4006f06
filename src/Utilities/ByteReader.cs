/*
 * Reads values in order from a fixed byte array, moving one shared position; every typed read goes
 * through ReadBytes, which throws EndOfStreamException before moving when too few bytes remain.
 * Numbers are reversed on a big-endian host, so the data is always read as little-endian.
 * BeginCrcSection marks the position and EndCrcSection checks the bytes since then against the
 * CRC-32 stored right after them, so the two must bracket the section in that order.
 */
using System;
using System.IO;
using System.Text;

namespace MineTra.Utilities
{
    /// <summary>
    /// Reads little-endian values from a byte array. A read past the end throws.
    /// Fixed-width strings come back without their NUL padding.
    /// </summary>
    public class ByteReader : IDisposable
    {
        private readonly byte[] m_Data;
        private int m_Position;
        private int m_CrcStart;

        public ByteReader(byte[] data)
        {
            m_Data = data;
        }

        public byte ReadByte()
        {
            return ReadBytes(1)[0];
        }

        public byte[] ReadBytes(int count)
        {
            // The position does not move on a failed read; e.g. at position 6 of 8 bytes a 4-byte
            // read throws and the position stays 6.
            if (count < 0 || m_Position + count > m_Data.Length)
                throw new EndOfStreamException();
            var result = new byte[count];
            Array.Copy(m_Data, m_Position, result, 0, count);
            m_Position += count;
            return result;
        }

        public ushort ReadUint16()
        {
            return BitConverter.ToUInt16(ReadLittleEndian(2), 0);
        }

        public short ReadInt16()
        {
            return BitConverter.ToInt16(ReadLittleEndian(2), 0);
        }

        public uint ReadUint32()
        {
            return BitConverter.ToUInt32(ReadLittleEndian(4), 0);
        }

        public int ReadInt32()
        {
            return BitConverter.ToInt32(ReadLittleEndian(4), 0);
        }

        public float ReadFloat()
        {
            return BitConverter.ToSingle(ReadLittleEndian(4), 0);
        }

        public string ReadASCIIString(int length)
        {
            return ReadString(Encoding.ASCII, length);
        }

        public string ReadPackedASCIIString(int length)
        {
            return ReadString(Encoding.ASCII, length);
        }

        public string ReadLatin1String(int length)
        {
            return ReadString(Encoding.Latin1, length);
        }

        public void BeginCrcSection()
        {
            m_CrcStart = m_Position;
        }

        /// <summary>
        /// Reads the 4-byte CRC that follows the section and tells whether it matches the section.
        /// </summary>
        public bool EndCrcSection()
        {
            // Computed before ReadUint32 moves past the stored value, so the CRC bytes are not
            // part of the check.
            var computed = Crc32.Compute(m_Data, m_CrcStart, m_Position - m_CrcStart);
            return ReadUint32() == computed;
        }

        public void Dispose()
        {
        }

        private byte[] ReadLittleEndian(int count)
        {
            var bytes = ReadBytes(count);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        private string ReadString(Encoding encoding, int length)
        {
            var bytes = ReadBytes(length);
            // Text ends at the first NUL but all length bytes are consumed; e.g. the bytes A, B,
            // 0, 0 with length 4 give "AB" and move 4.
            var end = Array.IndexOf(bytes, (byte)0);
            return encoding.GetString(bytes, 0, end < 0 ? length : end);
        }
    }
}
