using System.Globalization;

namespace MineTra.Utilities
{
    /// <summary>
    /// Parses and formats a number entered as text with a fixed count of decimals.
    /// </summary>
    public class FormattedDoubleValidator
    {
        private readonly int m_Decimals;

        public FormattedDoubleValidator(int decimals)
        {
            m_Decimals = decimals;
        }

        /// <summary>
        /// The value with the fixed decimals, so 12 reads "12.00"; without them, as short as it goes.
        /// </summary>
        public string ToString(double value, bool fixedDecimals)
        {
            return value.ToString(fixedDecimals ? "F" + m_Decimals : "G", CultureInfo.CurrentCulture);
        }

        public bool TryUpdate(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }
}
