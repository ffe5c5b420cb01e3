using System;

namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// Days a weekly schedule runs on. The value is sent as the SQL Agent weekly day mask
    /// (PolicyOperationScheduleWrapper), the same numbers as Melretro.SQLsafe.Common.Flags.DaysOfWeek.
    /// </summary>
    [Flags]
    public enum DayOfWeek
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }
}
