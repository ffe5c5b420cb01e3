/*
 * Bit flags for weekdays, Sunday lowest; days combine with OR, and All holds all seven bits.
 */
using System;

namespace Melretro.SQLsafe.Common.Flags
{
    [Flags]
    internal enum DaysOfWeek
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        All = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday
    }
}
