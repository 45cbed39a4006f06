using System;

namespace MineTra.Utilities
{
    public static class BufferUtil
    {
        /// <summary>
        /// A new array of length bytes: data (null counts as empty), then pad.
        /// </summary>
        public static byte[] Pad(byte[] data, int length, byte pad)
        {
            var result = new byte[length];
            var count = Math.Min(data?.Length ?? 0, length);
            if (count > 0)
                Array.Copy(data, result, count);
            Fill(result, count, length, pad);
            return result;
        }

        /// <summary>
        /// Sets array[from] up to, not including, array[toExclusive] to value.
        /// </summary>
        public static void Fill(byte[] array, int from, int toExclusive, byte value)
        {
            for (int i = from; i < toExclusive; i++)
                array[i] = value;
        }

        /// <summary>
        /// first followed by second; a null first counts as empty.
        /// </summary>
        public static byte[] Concat(byte[] first, byte[] second)
        {
            first = first ?? new byte[0];
            var result = new byte[first.Length + second.Length];
            Array.Copy(first, result, first.Length);
            Array.Copy(second, 0, result, first.Length, second.Length);
            return result;
        }
    }
}
