/*
 * Appends values to an in-memory stream and hands them out through ToArray, which copies all bytes
 * written so far. Numbers are byte-reversed on a big-endian host, so output is always
 * little-endian, and strings take exactly their field width. BeginCrcSection marks the stream
 * position and EndCrcSection appends the CRC-32 of the bytes since then, in the layout ByteReader
 * checks.
 */
using System;
using System.IO;
using System.Text;

namespace MineTra.Utilities
{
    /// <summary>
    /// Writes little-endian values into a growing byte array. Fixed-width strings are cut or
    /// padded with NUL; null writes padding only.
    /// </summary>
    public class ByteWriter : IDisposable
    {
        private readonly MemoryStream m_Stream = new MemoryStream();
        private long m_CrcStart;

        public void WriteByte(byte value)
        {
            m_Stream.WriteByte(value);
        }

        public void WriteBytes(byte value, int count)
        {
            // Zero or a negative count writes nothing.
            for (int i = 0; i < count; i++)
                m_Stream.WriteByte(value);
        }

        public void WriteBytes(byte[] data)
        {
            m_Stream.Write(data, 0, data.Length);
        }

        public void WriteWithPadding(byte[] data, int length, byte pad)
        {
            // Shorter data is followed by pad bytes up to length; longer data is cut to length.
            WriteBytes(BufferUtil.Pad(data, length, pad));
        }

        public void WriteUint16(ushort value)
        {
            WriteLittleEndian(BitConverter.GetBytes(value));
        }

        public void WriteUint32(uint value)
        {
            WriteLittleEndian(BitConverter.GetBytes(value));
        }

        public void WriteInt32(int value)
        {
            WriteLittleEndian(BitConverter.GetBytes(value));
        }

        public void WriteFloat(float value)
        {
            WriteLittleEndian(BitConverter.GetBytes(value));
        }

        public void WriteASCIIString(string value, int length)
        {
            WriteString(Encoding.ASCII, value, length);
        }

        public void WritePackedASCIIString(string value, int length)
        {
            WriteString(Encoding.ASCII, value, length);
        }

        public void WriteLatin1String(string value, int length)
        {
            WriteString(Encoding.Latin1, value, length);
        }

        public void BeginCrcSection()
        {
            m_CrcStart = m_Stream.Position;
        }

        /// <summary>
        /// Appends the 4-byte CRC of what was written since BeginCrcSection.
        /// </summary>
        public void EndCrcSection()
        {
            var data = m_Stream.ToArray();
            // The copy is taken before the CRC is appended, so the CRC covers only the section.
            WriteUint32(Crc32.Compute(data, (int)m_CrcStart, data.Length - (int)m_CrcStart));
        }

        public byte[] ToArray()
        {
            return m_Stream.ToArray();
        }

        public void Dispose()
        {
            m_Stream.Dispose();
        }

        private void WriteLittleEndian(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            WriteBytes(bytes);
        }

        private void WriteString(Encoding encoding, string value, int length)
        {
            // A null value writes length zero bytes, as Pad treats null as empty.
            var bytes = value == null ? null : encoding.GetBytes(value);
            // Cut to length bytes, so "ABCDEFGHIJ" at length 8 writes "ABCDEFGH" with no NUL,
            // while "AB" writes AB and six zero bytes.
            if (bytes != null && bytes.Length > length)
                Array.Resize(ref bytes, length);
            WriteWithPadding(bytes, length, 0);
        }
    }
}
