/*
 * Fits text into fixed-width protocol fields by padding with spaces and cutting to exactly the
 * given width, and overwrites text in place.
 */
namespace ELVAZO.NetworkClient
{
    public static class StringExtender
    {
        /// <summary>
        /// Pads a string to a total width with whitespaces, left justified and cut after totalWidth.
        /// </summary>
        /// <param name="str">string to pad</param>
        ///<param name="totalWidth">Total width of the output string</param>
        /// <returns>A string containing padded whitespaces of totalWidth length</returns>
        public static string PadExactLeft(this string str, int totalWidth)
        {
            if (str == null)
            {
                str = string.Empty;
            }

            // Pads on the left but cuts from the right: "abc" with width 5 gives "  abc", and
            // "abcdef" with width 3 gives "abc". Null gives all spaces, and a negative width
            // throws.
            return str.PadLeft(totalWidth).Substring(0, totalWidth);
        }

        /// <summary>
        /// Pads a string to a total width with whitespaces, right justified and cut after totalWidth.
        /// </summary>
        /// <param name="str">string to pad</param>
        /// <param name="totalWidth">Total width of the output string</param>
        /// <returns>A string containing padded whitespaces of totalWidth length</returns>
        public static string PadExactRight(this string str, int totalWidth)
        {
            if (str == null)
            {
                str = string.Empty;
            }

            // "abc" with width 5 gives "abc  ". Longer text is cut to its first totalWidth
            // characters.
            return str.PadRight(totalWidth).Substring(0, totalWidth);
        }

        /// <summary>
        /// Replaces a text at the given string position
        /// </summary>
        /// <param name="str">String to replace text in</param>
        /// <param name="position">Position where text should be replaced</param>
        /// <param name="replaceText">Text to replace at position</param>
        /// <returns>New string with text replaced at given position</returns>
        public static string ReplaceText(this string str, int position, string replaceText)
        {
            // The length stays the same: "ABCDEF" with position 2 and "xy" gives "ABxyEF". If
            // position plus the replacement length exceeds the string length, Substring throws.
            return str.Substring(0, position) + replaceText + str.Substring(position + replaceText.Length);
        }
    }
}
