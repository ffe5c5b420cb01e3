using System;
using System.Data.SqlClient;

namespace Melretro.CoreServices.Common.Extensions
{
    public static class SqlDataReaderExtensions
    {
        /// <summary>
        /// The column's value converted to T; default(T) when it is NULL, missing or not
        /// convertible. DateTime values are marked as UTC.
        /// </summary>
        public static T ReadColumn<T>(this SqlDataReader reader, string colName) where T : IConvertible
        {
            T returnValue = default(T);

            try
            {
                if (!IsDBNull(reader, colName))
                {
                    object result = reader[colName];
                    // Convert.ChangeType cannot produce an enum type.
                    if (typeof(T).IsEnum)
                        returnValue = (T)result;
                    else
                        returnValue = (T)Convert.ChangeType(result, typeof(T));
                }
            }
            catch
            {
                try
                {
                    returnValue = (T)reader[colName];
                }
                catch (Exception)
                {
                }
            }

            if (returnValue is DateTime)
                return (T)(object)DateTime.SpecifyKind((DateTime)(object)returnValue, DateTimeKind.Utc);
            return returnValue;
        }

        /// <summary>
        /// The column's text, or null when it is NULL or missing.
        /// </summary>
        public static string SafeString(this SqlDataReader reader, string colName)
        {
            return IsDBNull(reader, colName) ? null : Convert.ToString(reader[colName]);
        }

        /// <summary>
        /// True when the column is NULL; an unknown column also reads as NULL.
        /// </summary>
        public static bool IsDBNull(this SqlDataReader reader, string colName)
        {
            try
            {
                if (reader == null) return true;
                if (reader[colName] == null) return true;
                if (reader[colName] is DBNull) return true;

                return reader.IsDBNull(reader.GetOrdinal(colName));
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
