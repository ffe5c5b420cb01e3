namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// On which days a policy job runs.
    /// </summary>
    public class SqlJobScheduleOccurrence
    {
        public SqlJobScheduleOccurrenceType OccurrenceType { get; set; }

        /// <summary>
        /// Days, weeks or months between runs, by OccurrenceType.
        /// </summary>
        public int Every { get; set; }

        public DayOfWeek DaysOfWeek { get; set; }

        public bool UseSameDayPerMonth { get; set; }

        public int DayOfMonth { get; set; }

        public SqlJobScheduleMonthlyOccurrenceOrdinal MonthlyOccurrenceOrdinal { get; set; }

        public SqlJobScheduleMonthlyOccurrenceOrdinalType MonthlyOccurrenceOrdinalType { get; set; }
    }
}
