using System;
using System.Globalization;

namespace Melretro.CoreServices.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The date the text holds, read as UTC unless it names its own offset; null for null,
        /// empty or unreadable text.
        /// </summary>
        public static DateTime? ParseDateTime(this string s)
        {
            DateTime result;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result))
                return result;
            return null;
        }

        /// <summary>
        /// True only for "true" in any case (surrounding blanks allowed); null and any other text
        /// give false.
        /// </summary>
        public static bool ToBool(this string s)
        {
            bool result;
            return bool.TryParse(s, out result) && result;
        }
    }
}
