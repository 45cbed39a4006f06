/*
 * Converts between numbers and device hex text: integer formats round the value and keep only the
 * digits of the field, while float text carries the raw IEEE-754 single bits.
 */
using System;
using System.Globalization;

namespace MineTra.Utilities
{
    /// <summary>
    /// Hex text of the Bluetooth fields: integers in the width of their format ("X2", "X4", "X8"),
    /// floats as their IEEE-754 bits in eight digits.
    /// </summary>
    public static class HexConverter
    {
        public static string Convert(double value, string format)
        {
            var digits = int.Parse(format.Substring(1), CultureInfo.InvariantCulture);
            // Math.Round rounds halves to even, so 2.5 gives 2.
            var integer = (long)Math.Round(value);
            // For "X4", -1 masks to 0xFFFF and reads "FFFF"; at 16 digits no mask is needed, and
            // 1L << 64 would shift by 0.
            if (digits < 16)
                integer &= (1L << (4 * digits)) - 1;
            return integer.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string Convert(double value, string format, double factor)
        {
            return Convert(value * factor, format);
        }

        public static string ConvertSingle(float value)
        {
            return BitConverter.SingleToInt32Bits(value).ToString("X8", CultureInfo.InvariantCulture);
        }

        public static double Convert(string hex)
        {
            // Parsed as a long, so "FFFF" gives 65535, not -1.
            return long.Parse(hex.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public static double Convert(string hex, double divisor)
        {
            return Convert(hex) / divisor;
        }

        public static float ConvertSingle(string hex)
        {
            return BitConverter.Int32BitsToSingle((int)uint.Parse(hex.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }
}
