using System;
using System.Linq;

namespace Minetra.Util.Shared
{
    public static class StringUtils
    {
        /// <summary>
        /// s cut to at most max characters; null stays null.
        /// </summary>
        public static string Truncate(this string s, int max)
        {
            return s == null || s.Length <= max ? s : s.Substring(0, max);
        }

        /// <summary>
        /// Case-insensitive; null counts as empty (a string never set reads back from a tag as empty).
        /// </summary>
        public static bool EqualsNoCase(string a, string b)
        {
            return string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsAscii(string s)
        {
            return s == null || s.All(c => c < 128);
        }

        /// <summary>
        /// s cut to max characters, the last three of them dots, when it is longer.
        /// </summary>
        public static string TruncateWithDots(string s, int max)
        {
            return s == null || s.Length <= max ? s : s.Substring(0, Math.Max(0, max - 3)) + "...";
        }
    }
}
