using System;

namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// When within a day a policy job runs.
    /// </summary>
    public class SqlJobScheduleFrequency
    {
        public bool OncePerDay { get; set; }

        public int TimesPerDay { get; set; }

        public SqlJobScheduleDailyFrequencyTimeframe TimesPerDayTimeframe { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }
}
