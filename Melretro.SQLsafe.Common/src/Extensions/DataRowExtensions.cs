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
        /// <typeparam name="T">Value type for row[col].</typeparam>
        /// <param name="row">DataRow</param>
        /// <param name="col">column index</param>
        /// <returns>Returns null (if DBNull and Nullable) or a strong-type value for the specified column.</returns>
        public static T ReadColumn<T>(this DataRow row, int col) where T : IConvertible
        {
            // Stays default when the cell is null or both conversions fail; errors are swallowed.
            T returnValue = default(T);

            try
            {
                if (!IsDBNull(row, col))
                {
                    returnValue = (T)Convert.ChangeType(row[col], typeof(T));
                }
            }
            catch  // in case conversion is invalid ...
            {
                try
                {
                    // Fallback direct cast for targets ChangeType cannot produce, such as an enum
                    // from its stored integer.
                    returnValue = (T)row[col];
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
        /// <typeparam name="T">Value type for row[col].</typeparam>
        /// <param name="row">DataRow</param>
        /// <param name="colName">column name</param>
        /// <returns>Returns null (if DBNull and Nullable) or a strong-type value for the specified column.</returns>
        public static T ReadColumn<T>(this DataRow row, string colName) where T : IConvertible
        {
            T returnValue = default(T);

            try
            {
                if (!IsDBNull(row, colName))
                {
                    returnValue = (T)Convert.ChangeType(row[colName], typeof(T));
                }
            }
            catch  // in case conversion is invalid ...
            {
                try
                {
                    returnValue = (T)row[colName];
                }
                catch (Exception)
                {
                    returnValue = default(T);
                }
            }

            return DateTimeHelper.SpecifyKind(returnValue, DateTimeKind.Utc);
        }

        public static bool IsDBNull(this DataRow row, string colName)
        {
            try
            {
                if (row == null) return true;
                // A missing column throws and is caught below, so an unknown column reads as null.
                if (row[colName] == null) return true;
                if (row[colName] is DBNull) return true;

                return row.IsNull(colName);
            }
            catch (Exception)
            {
                return true;
            }
        }

        public static bool IsDBNull(this DataRow row, int col)
        {
            try
            {
                if (row == null) return true;
                // A bad index throws and is caught below, so it reads as null.
                if (row[col] == null) return true;
                if (row[col] is DBNull) return true;

                return row.IsNull(col);
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
