/*
 * String and string-array helpers that compare case-insensitively under the current culture and
 * treat null and empty as equal. StringComparerNullIsEmpty builds on IsEqualTo so strings can key
 * hashed collections under the same rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Melretro.SQLsafe.Common.Extensions
{
    internal static class StringExtensions
    {
        public static bool IsBlank(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return true;
            }
            // Whitespace-only text counts as blank, e.g. "   " trims to length 0.
            return 0 == s.Trim().Length;
        }

        public static MemoryStream ToStream(this string s)
        {
            var stream = new MemoryStream();

            // The bytes are UTF-8 with no byte-order mark, and the caller owns the returned
            // stream, which is rewound to position 0 so it can be read at once.
            byte[] b = Encoding.UTF8.GetBytes(s);
            stream.Write(b, 0, b.Length);

            // Reset stream position to start.
            if (stream.Position > 0)
            {
                stream.Position = 0;
            }

            return stream;
        }

        public static int IndexOf(this string[] strings, string s)
        {
            // The first case-insensitive match wins, so { "A", "a" } searched for "a" gives 0.
            for (int i = 0; i < strings.Length; i++)
            {
                if (string.Compare(strings[i], s, true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool IsValidIndex(this string[] strings, int index)
        {
            // Verify we have values to search
            if (strings.IsNullOrEmpty())
            {
                return false;
            }

            // Verify ordinal is found in the array
            return index >= 0 && index < strings.Length;
        }

        public static bool IsEqualTo(this string s1, string s2)
        {
            if (string.IsNullOrEmpty(s1))
            {
                return string.IsNullOrEmpty(s2);
            }
            // A null or empty s1 equals only a null or empty s2; otherwise a null s2 compares
            // unequal.
            return 0 == string.Compare(s1, s2, true);
        }

        /// <summary>
        /// A string comparer to compare strings, treating null as empty and ignoring case.
        /// </summary>
        public class StringComparerNullIsEmpty : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return x.IsEqualTo(y);
            }

            public int GetHashCode(string obj)
            {
                // Null and empty hash to 0.
                if (string.IsNullOrEmpty(obj))
                {
                    return 0;
                }
                // This uses the same culture and case rules as Equals, so equal strings such as
                // "Abc" and "ABC" get the same hash.
                return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj);
            }
        }
    }
}
