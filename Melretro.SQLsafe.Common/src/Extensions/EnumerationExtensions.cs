/*
 * Null-tolerant sequence helpers: IsNullOrEmpty checks for no items, and ToDelimitedString uses it
 * to return an empty string early before joining the text of each non-null item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melretro.SQLsafe.Common.Extensions
{
    internal static class EnumerationExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                return true;

            // Collections report Count directly, so only other sequences are enumerated through
            // Any, which reads at most one item.
            ICollection<T> collection = enumerable as ICollection<T>;

            if (collection != null)
                return collection.Count < 1;

            return enumerable.Any() == false;
        }

        /// <summary>
        /// Concatenates the elements of an object to string, separated by the seperator delimiter
        /// </summary>
        /// <param name="enumerable">items to concatenate</param>
        /// <param name="delimiter">Seperator for concatenation</param>
        /// <returns>concatenated string</returns>
        public static string ToDelimitedString<T>(this IEnumerable<T> enumerable, string delimiter)
        {
            if (IsNullOrEmpty(enumerable))
                return String.Empty;

            StringBuilder retValue = new StringBuilder();

            foreach (T value in enumerable)
            {
                // Null items are skipped and leave no delimiter, so { "a", null, "b" } with ","
                // gives "a, b"; the delimiter is always followed by a space.
                if (value != null)
                {
                    if (retValue.Length > 0)
                        retValue.Append(delimiter + " ");
                    retValue.Append(value.ToString());
                }
            }

            return retValue.ToString();
        }
    }
}
