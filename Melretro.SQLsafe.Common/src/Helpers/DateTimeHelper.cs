/*
 * Sets a DateTimeKind on DateTime values in generic code and passes every other type through
 * unchanged.
 */
using System;

namespace Melretro.SQLsafe.Common.Helpers
{
    internal static class DateTimeHelper
    {
        public static T SpecifyKind<T>(T dt, DateTimeKind dtk)
        {
            T returnValue = dt;

            try
            {
                if (returnValue is DateTime)
                {
                    // Only the kind changes and the ticks stay the same, so no time-zone shift
                    // happens; on failure the value returns as given.
                    returnValue = (T)Convert.ChangeType(DateTime.SpecifyKind((DateTime)(object)dt, dtk), typeof(DateTime));
                }
            }
            catch (Exception) // in case conversion is invalid ...
            {
            }

            return returnValue;
        }
    }
}
