/*
 * Helpers that check DateTime values against fixed bounds, turning out-of-range values into DBNull
 * for stored-procedure parameters.
 */
using System;

namespace Melretro.SQLsafe.Common.Extensions
{
    internal static class DateTimeExtensions
    {
        private static DateTime StoredProcedureMin = new DateTime(1753, 1, 1);
        private static DateTime StoredProcedureMax = new DateTime(9999, 12, 31);
        
        public static object ToStoredProcedure(this DateTime value)
        {
            // Both bounds are exclusive, so exactly 1753-01-01 00:00 and any moment from
            // 9999-12-31 00:00 onward return DBNull.Value.
            if (value > StoredProcedureMin && value < StoredProcedureMax)
                return value;

            return System.DBNull.Value;
        }

        /// <summary>
        /// default(DateTime) equals MinValue and so counts as invalid.
        /// </summary>
        public static bool IsValid(this DateTime value)
        {
            return value > DateTime.MinValue && value < DateTime.MaxValue;
        }
    }
}
