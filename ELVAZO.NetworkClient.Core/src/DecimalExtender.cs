/*
 * Renders a decimal as a fixed-width, zero-padded text field for the exchange protocol, using
 * invariant culture so the decimal separator is always a dot. The value is checked first: no
 * rounding is allowed, and the width must be large enough. It is then formatted without a sign and
 * padded on the left with zeros. A negative value gives up its leftmost digit position to a minus
 * sign.
 */
using System;
using System.Globalization;

namespace ELVAZO.NetworkClient
{
    public static class DecimalExtender
    {
        /// <summary>
        /// Converts a decimal value to the DDXP format, using invariant culture and the specifies precision and width. If the decimal value is negative, the first character is replaced by a minus character (-)
        /// </summary>
        /// <param name="value">Decimal value to convert</param>
        /// <param name="decimals">Count of decimal places</param>
        /// <param name="totalWidth">Total width of the value, including the negative sign</param>
        /// <returns>
        /// String containing the value, negative sign if present, and leading zeros, with the length of totalWidth 
        /// </returns>
        public static string ToDDXPField(this decimal value, int decimals, int totalWidth)
        {
            if (decimals < 0)
            {
                throw new ArgumentException("Parameter decimals holds an idiotic value", "decimals");
            }

            // Decimal equality ignores trailing zeros, so 1.20 with decimals 1 passes. By
            // contrast, 1.234 with decimals 2 rounds to 1.23 and is rejected rather than silently
            // cut.
            if (decimal.Round(value, decimals) != value)
            {
                throw new FormatException("Decimals would be truncated");
            }

            bool isnegative = value < 0;

            string zeroPadding = new string('0', totalWidth);
            decimal absValue = value * (isnegative ? -1 : 1);
            // The decimal separator counts toward totalWidth: 12.5 with decimals 2 becomes
            // "12.50", which is five characters.
            string formatSpec = "0" + (decimals > 0 ? "." + new string('0', decimals) : "");

            string valueStr = absValue.ToString(formatSpec, CultureInfo.InvariantCulture);
            string result = zeroPadding + valueStr;

            // Now we truncate the total value in front of the decimal separator, if value was too big for totalWidth
            // If the value is negative, it is still written based on the total width, but the first character is a negative sign

            if (isnegative)
            {
                // The space of at least one character is required for the minus-sign
                if (valueStr.Length + 1 > totalWidth)
                {
                    throw new FormatException(string.Format(CultureInfo.CurrentUICulture, "The width of value exceeds total width of {0}", totalWidth));
                }

                // Example: -12.5 with decimals 2 and width 8. The result is eight zeros plus
                // "12.50", 13 characters in all. Substring(6) keeps "0012.50", and the sign gives
                // "-0012.50".
                result = "-" + result.Substring(result.Length - totalWidth + 1);
            }
            else
            {
                if (valueStr.Length > totalWidth)
                {
                    throw new FormatException(string.Format(CultureInfo.CurrentUICulture, "The width of value exceeds total width of {0}", totalWidth));
                }

                result = result.Substring(result.Length - totalWidth);
            }

            return result;
        }
    }
}
