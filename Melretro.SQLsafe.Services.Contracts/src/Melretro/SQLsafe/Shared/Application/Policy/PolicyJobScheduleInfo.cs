namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// A SQL Server Agent job schedule as sp_add_schedule takes it: dates as yyyyMMdd and times as
    /// HHmmss integers, frequency codes as Agent defines them.
    /// </summary>
    public class PolicyJobScheduleInfo
    {
        public string Name { get; set; }

        public int ActiveStartDate { get; set; }

        public int ActiveStartTime { get; set; }

        public int ActiveEndDate { get; set; }

        public int ActiveEndTime { get; set; }

        public int Frequencytype { get; set; }

        public int FrequencyInterval { get; set; }

        public int FrequencyRecurrenceFactor { get; set; }

        public int FrequencyRelativeInterval { get; set; }

        public int FrequencySubdayInterval { get; set; }

        public int FrequencySubdayType { get; set; }
    }
}
