using System;
using System.Data;
using System.Data.SqlClient;
using Melretro.SQLsafe.Common.Helpers;

namespace Melretro.SQLsafe.Common.Extensions
{
    internal static class SqlDataReaderExtensions
    {
        /// <summary>
        /// Uses the specified datareader to extract a typed value from the given column.  If DBNull, and the Nullable type is IConvertible,
        /// then the return value will be null.  If the Nullable type is non-nullable IConvertible then the return value for DBNull is 
        /// default(Type).
        /// </summary>
        /// <typeparam name="T">Value type for reader[colName] - NULLABLE.</typeparam>
        /// <param name="reader">SqlDataReader</param>
        /// <param name="colName">column name</param>
        /// <returns>Returns null (if DBNull and Nullable) or a strong-type value for the specified column.</returns>
        public static T ReadColumn<T>(this SqlDataReader reader, string colName) where T : IConvertible
        {
            T returnValue = default(T);

            try
            {
                if (!IsDBNull(reader, colName))
                {
                    object result = reader[colName];
                    // Enums are cast directly because Convert.ChangeType cannot produce an enum
                    // type.
                    if (typeof(T).IsEnum)
                    {
                        returnValue = (T)result;
                    }
                    else
                    {
                        returnValue = (T)Convert.ChangeType(result, typeof(T));
                    }
                }
            }
            catch  // in case conversion is invalid ...
            {
                try
                {
                    // If this cast also fails, returnValue keeps default(T).
                    returnValue = (T)reader[colName];
                }
                catch (Exception)
                {
                }
            }

            return DateTimeHelper.SpecifyKind(returnValue, DateTimeKind.Utc);
        }

        public static bool IsDBNull(this SqlDataReader reader, string colName)
        {
            try
            {
                if (reader == null) return true;
                if (reader[colName] == null) return true;
                if (reader[colName] is DBNull) return true;

                // An unknown column throws in the lines above and is caught below, so it reads as
                // null.
                return reader.IsDBNull(reader.GetOrdinal(colName));
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
