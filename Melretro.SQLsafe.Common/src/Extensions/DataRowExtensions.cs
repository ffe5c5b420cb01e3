using System;
using System.Data;
using Melretro.SQLsafe.Common.Helpers;

namespace Melretro.SQLsafe.Common.Extensions
{
    /// <summary>
    /// Typed reads from DataRow cells. Nulls, missing columns and failed conversions all yield
    /// default(T) instead of throwing.
    /// </summary>
    internal static class DataRowExtensions
    {
        /// <summary>
        /// Uses the specified datarow to extract a typed value from the given column.  If DBNull, and the Nullable type is IConvertible,
        /// then the return value will be null.  If the Nullable type is non-nullable IConvertible then the return value for DBNull is 
        /// default(Type).
        /// </summary>
        /// <typeparam name="T">Value type for reader[col].</typeparam>
        /// <param name="reader">DataRow</param>
        /// <param name="col">column index</param>
        /// <returns>Returns null (if DBNull and Nullable) or a strong-type value for the specified column.</returns>
        public static T ReadColumn<T>(this DataRow reader, int col) where T : IConvertible
        {
            // Stays default when the cell is null or both conversions fail; errors are swallowed.
            T returnValue = default(T);

            try
            {
                if (!IsDBNull(reader, col))
                {
                    returnValue = (T)Convert.ChangeType(reader[col], typeof(T));
                }
            }
            catch  // in case conversion is invalid ...
            {
                try
                {
                    // Fallback direct cast for targets ChangeType cannot produce, such as an enum
                    // from its stored integer.
                    returnValue = (T)reader[col];
                }
                catch (Exception)
                {
                    returnValue = default(T);
                }
            }

            // DateTime results are relabelled as UTC without shifting the clock value. Other types
            // pass through unchanged.
            return DateTimeHelper.SpecifyKind(returnValue, DateTimeKind.Utc);
        }

        /// <summary>
        /// Uses the specified datarow to extract a typed value from the given column.  If DBNull, and the Nullable type is IConvertible,
        /// then the return value will be null.  If the Nullable type is non-nullable IConvertible then the return value for DBNull is 
        /// default(Type).
        /// </summary>
        /// <typeparam name="T">Value type for reader[col].</typeparam>
        /// <param name="reader">DataRow</param>
        /// <param name="colName">column name</param>
        /// <returns>Returns null (if DBNull and Nullable) or a strong-type value for the specified column.</returns>
        public static T ReadColumn<T>(this DataRow reader, string colName) where T : IConvertible
        {
            T returnValue = default(T);

            try
            {
                if (!IsDBNull(reader, colName))
                {
                    returnValue = (T)Convert.ChangeType(reader[colName], typeof(T));
                }
            }
            catch  // in case conversion is invalid ...
            {
                try
                {
                    returnValue = (T)reader[colName];
                }
                catch (Exception)
                {
                    returnValue = default(T);
                }
            }

            return DateTimeHelper.SpecifyKind(returnValue, DateTimeKind.Utc);
        }

        public static bool IsDBNull(this DataRow reader, string colName)
        {
            try
            {
                if (reader == null) return true;
                // A missing column throws and is caught below, so an unknown column reads as null.
                if (reader[colName] == null) return true;
                if (reader[colName] is DBNull) return true;

                return reader.IsNull(colName);
            }
            catch (Exception)
            {
                return true;
            }
        }

        public static bool IsDBNull(this DataRow reader, int col)
        {
            try
            {
                if (reader == null) return true;
                // A bad index throws and is caught below, so it reads as null.
                if (reader[col] == null) return true;
                if (reader[col] is DBNull) return true;

                return reader.IsNull(col);
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
