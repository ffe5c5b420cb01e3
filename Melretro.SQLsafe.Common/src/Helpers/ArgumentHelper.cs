using System;
using System.IO;
using System.Security.Permissions;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Principal;
using Melretro.SQLsafe.Common.Extensions;

namespace Melretro.SQLsafe.Common.Helpers
{
	/// <summary>
	/// Static helpers for clamping values, checking arguments, matching strings, cloning objects
	/// and combining hash codes. None of them keep state.
	/// </summary>
	public static class ArgumentHelper
	{
		#region Clamp Functions

		/// <summary>
		/// Returns the provided value, within the specified range (inclusive). 
		/// </summary>
		public static int GetWithinRange(int value, int min, int max)
		{
			// Max is applied before Min, so when min > max the result is always max. Example:
			// value 5, min 10, max 3 gives 3.
			return Math.Min(Math.Max(value, min), max);
		}

		/// <summary>
		/// Returns the provided value, within the specified range (inclusive). 
		/// </summary>
		public static long GetWithinRange(long value, long min, long max)
		{
		    return Math.Min(Math.Max(value, min), max);
		}

		/// <summary>
		/// Returns the provided value, within the specified range (inclusive). 
		/// </summary>
    	public static decimal GetWithinRange(decimal value, decimal min, decimal max)
		{
			return Math.Min(Math.Max(value, min), max);
		}

		#endregion Clamp Functions
	
		/// <summary>
		/// Returns all messages from this exception and all inner exceptions, including the message text from each.
		/// </summary>
		public static string GetAllExceptionMessages(Exception e)
		{
			// Null gives an empty string, and this also ends the recursion at the innermost
			// exception.
			if (e == null)
				return string.Empty;

			StringBuilder builder = new StringBuilder();

			builder.Append(e.Message);
			// Every message is followed by a blank line, so a non-null input always ends with two
			// line breaks.
			builder.Append("\r\n\r\n");

			// Recurses once per inner exception, so the depth equals the length of the chain.
			if (e.InnerException != null)
				builder.Append(GetAllExceptionMessages(e.InnerException));

			return builder.ToString();
		}

		#region Assertions
		/// <summary>
		/// Performs an assertion that ensures the specified object (of any type) 
		/// is not null. If the assertion fails, an <see cref="ArgumentNullException"/> 
		/// is thrown with the specified argument name.
		/// </summary>
		/// <typeparam name="T">the type of the object</typeparam>
		/// <param name="arg">a reference to an object</param>
		/// <param name="argName">the name of the argument being checked</param>
		/// <exception cref="ArgumentNullException">argument is null</exception>
        public static void AssertNotNull<T>(T arg, string argName) where T : class
        {
            if (arg == null)
                throw new ArgumentNullException(argName);
        }

		/// <summary>
		/// Performs an assertion that ensures the specified string is
		/// not null or empty. If the assertion fails, an
		/// <see cref="ArgumentException"/> is thrown with the specified
		/// argument name.
		/// </summary>
		/// <param name="arg">an string</param>
		/// <param name="argName">the name of the argument being checked</param>
		/// <exception cref="ArgumentException">argument is null or empty string</exception>
		public static void AssertNotNullOrEmpty(string arg, string argName)
		{
			if (string.IsNullOrEmpty(arg))
				throw new ArgumentException("Cannot be null or empty.", argName);
		}

		/// <summary>
		/// Performs an assertion that ensures the specified integer value is
		/// between the specified (inclusive) minimum and maximum values.
		/// If the assertion fails, an <see cref="ArgumentOutOfRangeException" />
		/// is thrown with the specified name of the out-of-range argument.
		/// </summary>
		/// <param name="value">the value being tested</param>
		/// <param name="min">the minimum value of the range (inclusive)</param>
		/// <param name="max">the maximum value of the range (inclusive)</param>
		/// <param name="name">the name of the value being tested</param>
		/// <exception cref="ArgumentOutOfRangeException">value is not in the specified range</exception>
		public static void AssertNotOutOfRange(int value, int min, int max, string name)
		{
			if (value < min)
				throw new ArgumentOutOfRangeException(name, value, string.Format("{0} ({1}) cannot be less than {2}.", name, value, min));

			if (value > max)
				throw new ArgumentOutOfRangeException(name, value, string.Format("{0} ({1}) cannot be greater than {2}.", name, value, max));
		}

		/// <summary>
		/// Performs an assertion that ensures the specified index value is valid
		/// for the given collection.
		/// If the assertion fails, an <see cref="ArgumentOutOfRangeException" />
		/// is thrown with the specified name of the out-of-range argument.
		/// </summary>
		/// <param name="collection">the collection being accessed</param>
		/// <param name="index">the index being tested</param>
		/// <param name="name">the name of the index being tested</param>
		/// <exception cref="ArgumentOutOfRangeException">value is not in the specified range</exception>
		public static void AssertNotOutOfRange(ICollection collection, int index, string name)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");

			if (index < 0)
				throw new ArgumentOutOfRangeException(name, index, string.Format("{0} ({1}) cannot be less than 0.", name, index));

			if (index >= collection.Count)
				throw new ArgumentOutOfRangeException(name, index, string.Format("{0} ({1}) cannot be greater than {2}.", name, index, collection.Count - 1));
		}

		/// <summary>
		/// Performs an assertion that ensures the specified value is a defined
		/// enumeration member. If the assertion fails, an <see cref="ArgumentException" />
		/// is thrown.
		/// </summary>
		/// <param name="enumValue">the value being tested</param>
		public static void AssertEnumMember<T>(T enumValue) where T : struct // # can't limit to an enum so valid on Nullable
		{
			// Enum.IsDefined accepts only declared member values, so a combined flag value that is
			// not itself declared fails here. A null Nullable has no runtime type, so GetType
			// throws before the check.
			if (!Enum.IsDefined(enumValue.GetType(), enumValue))
				throw new ArgumentException(string.Format("Enum value {0} is not defined for enumeration {1}.", enumValue, enumValue.GetType().FullName));
		}

		#endregion

		/// <summary>
		/// Compares two objects of type T, returning true if objects are equal and false otherwise.  
		/// </summary>
		/// <typeparam name="T">the type of the objects</typeparam>
		/// <param name="x">x value</param>
		/// <param name="y">y value</param>
		/// <returns>true if the x and y objects are equal, false otherwise</returns>
        public static bool AreEqual<T>(T x, T y) where T : class
        {
            // Two nulls count as equal; a null and a non-null never do.
            if (x == null)
                return y == null;
            else
            {
                // The default comparer uses IEquatable<T> when T implements it, and Object.Equals
                // otherwise.
                return EqualityComparer<T>.Default.Equals(x, y);
            }
        }

		/// <summary>
		/// Returns whether the provided match (if not null or empty) is found in the array (inclusive search, not case sensitive).
		/// Example:
		/// <code>
		/// if(ArgumentHelper.AnyMatch("DB2", "DB2", "MQ", "WebSphere"))
		/// {
		///    // this will be true as DB2 is present in the search strings
		/// }
		/// </code>
		/// </summary>
		/// <param name="match">Text to locate</param>
		/// <param name="tests">Array to search.</param>
		/// <returns>True if the match (if not null or empty) is found in the array.</returns>
		public static bool AnyMatch(string match, params string[] tests)
		{
			// Case-insensitive overload.
			return AnyMatch(match, false, tests);
		}

		/// <summary>
		/// Returns whether the provided match (if not null or empty) is found in the array (inclusive search). 
		/// Example:
		/// <code>
		/// if(ArgumentHelper.AnyMatch("DB2", true, "DB2", "MQ", "WebSphere"))
		/// {
		///    // this will be true as DB2 is present in the search strings. 
		///    // match is case sensitive (ie: would not match if the "db2" string was passed in as the match.
		/// }
		/// </code>
		/// </summary>
		/// <param name="match">Text to locate</param>
		/// <param name="caseSensitive">CaseSensitive search (true) versus case insensitive.</param>
		/// <param name="tests">Array to search.</param>
		/// <returns>True if the match (if not null or empty) is found in the array.</returns>
		public static bool AnyMatch(string match, bool caseSensitive, params string[] tests)
		{
			// A null match always returns false. An empty match is still compared and matches an
			// empty item.
			if (match != null &&
				tests.Length > 0)
			{
				foreach (string item in tests)
				{
					// With ignoreCase true the comparison uses the current culture. Because match
					// is not null here, null items never match.
					if (string.Compare(item, match, !caseSensitive) == 0)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns whether ANY of the matches are found in the tests array (inclusive search, not case sensitive).
		/// Example:
		/// <code>
		/// if (ArgumentHelper.AnyMatch(new string[]{"DB2", "Oracle"}, "DB2", "MQ", "WebSphere"))
		/// {
		///   // this will be true as match "DB2" IS present in the tests (case insensitive)
		/// )
		/// </code>
		/// </summary>
		/// <param name="matches">Array of elements to be matched (each to determine if ANY is present).</param>
		/// <param name="tests">Array to search (array of values to match against).</param>
		/// <returns>True if ANY of the desired matches is found in the tests array.</returns>
		public static bool AnyMatch(IEnumerable<string> matches, params string[] tests)
		{
			if (matches != null &&
				tests.Length > 0)
			{
				// Stops at the first match found for any pair, so the order of matches only
				// affects speed.
				foreach (string matchItem in matches)
				{
					foreach (string testItem in tests)
					{
						// Same culture-based, case-insensitive comparison as the single-match
						// overload.
						if (string.Compare(testItem, matchItem, true) == 0) // return true if ANY single match is found. (caseInsensitive)
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns a new string that is a list based on the enumeration of T.
		/// </summary>
        /// <typeparam name="T">the type of data to be converted</typeparam>
		/// <param name="items">an enumeration on objects of type T that will be converted to a string</param>
        /// <param name="seperator">the seperator string</param>
		/// <returns>A new string that is a list of the objects.</returns>
        public static string GetStringList<T>(IEnumerable<T> items, string seperator)
		{
			// The separator must be non-empty; null or "" throws ArgumentException before any item
			// is read.
			ArgumentHelper.AssertNotNullOrEmpty(seperator, "seperator");

			StringBuilder result = new StringBuilder();
			int count = 0;

			foreach (T item in items)
			{
				// The separator goes only between items: "a","b","c" with ", " gives "a, b, c". No
				// items gives an empty string.
				if (count > 0)
					result.Append(seperator);
				result.Append(item.ToString());
				count++;
			}
			return result.ToString();
		}

        /// <summary>
        /// Tries to parse the supplied enum name (value) and outputs the values
        /// enum (caseInsensitive).
        /// </summary>
        /// <typeparam name="T">Type that implements IEnum</typeparam>
        /// <param name="enumName">Name of enum to find</param>
        /// <param name="value">Output value of the enum (AS T)</param>
        /// <returns>True if the enum was found.</returns>
        public static bool TryParseEnum<T>(string enumName, out T value)
        {
            // Hyphens become underscores because enum member names cannot contain '-'. Example:
            // "Full-Backup" is looked up as "Full_Backup". A null enumName throws here.
            enumName = enumName.Replace('-', '_');

            // Check the fast route first.
            if (Enum.IsDefined(typeof(T), enumName))
            {
                // IsDefined is case-sensitive, so reaching this line means the exact name matched.
                value = (T)Enum.Parse(typeof(T), enumName, true);
                return true;
            }

            // Slower scan for names that differ from a member only in case.
            foreach (string item in Enum.GetNames(typeof(T)))
            {
                if (item.Equals(enumName, StringComparison.OrdinalIgnoreCase))
                {
                    // Parses with the declared spelling of the member.
                    value = (T)Enum.Parse(typeof(T), item);
                    return true;
                }
            }

            // On failure the output is default(T), which is the zero value for an enum.
            value = default(T);
            return false;
        }

		/// <summary>
		/// Creates a copy of an object, by serializing / deserializing it.
		/// NOTE: The class of this object MUST have the [Serializable] attribute on it.
		/// </summary>
		/// <param name="original">The original object to create a copy of.</param>
		/// <returns>A copy of the object.  Type is T, but CHECK FOR NULLS!</returns>
		public static T CloneSerializableObject<T>(T original)
		{
			// Serialize, then rewind, then deserialize. Without the Seek the read would start at
			// the end of the stream.
			using (MemoryStream memStream = new MemoryStream())
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();

				// BinaryFormatter needs every object in the graph to be [Serializable]; otherwise
				// a SerializationException is thrown.
				binaryFormatter.Serialize(memStream, original);
				memStream.Seek(0, SeekOrigin.Begin);

				return (T)binaryFormatter.Deserialize(memStream);
			}
		}

		/// <summary>
		/// Gets a hashcode based on multiple objects.
		/// </summary>
		/// <param name="fields">The objects that form the hashcode.</param>
		/// <returns>A hashcode generated from all the objects.</returns>
		public static int GetHashCode(params object[] fields)
		{
			// Starts from a seed of 23. Each field shifts left 5 and multiplies by 37 before the
			// XOR, so both position and order matter. Overflow wraps in the default unchecked
			// context. No fields gives 23. One field with hash 0 gives (23<<5)*37 = 27232.
			int hash = 23; //seed
			for (int i = 0; i < fields.Length; i++)
			{
				// A null field adds 0 but still advances the shift and multiply.
				hash = (hash << 5) * 37 ^ (fields[i] != null ? fields[i].GetHashCode() : 0);
			}
			return hash;
		}

    }
}
