using System;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Shared.Application.Policy;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies
{

    /// <summary>
    /// Used wherever policy information needs to be returned to client
    /// </summary>
    [DataContract]
    public class BackupPolicyLocationInformation
    {
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        [DataMember]
        public string Location { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the active end date.
        /// </summary>
        /// <value>The active end date.</value>
        [DataMember]
        public DateTime ActiveEndDate { get; set; }
        /// <summary>
        /// Gets or sets the every.
        /// </summary>
        /// <value>The every.</value>
        [DataMember]
        public int Every { get; set; }
        /// <summary>
        /// Gets or sets the days of week.
        /// </summary>
        /// <value>The days of week.</value>
        [DataMember]
        public Melretro.SQLsafe.Shared.Application.Policy.DayOfWeek DaysOfWeek { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [use same day per month].
        /// </summary>
        /// <value><c>true</c> if [use same day per month]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool UseSameDayPerMonth { get; set; }
        /// <summary>
        /// Gets or sets the day of month.
        /// </summary>
        /// <value>The day of month.</value>
        [DataMember]
        public int DayOfMonth { get; set; }
        /// <summary>
        /// Gets or sets the monthly occurnce ordinal.
        /// </summary>
        /// <value>The monthly occurnce ordinal.</value>
        [DataMember]
        public SqlJobScheduleMonthlyOccurrenceOrdinal MonthlyOccurnceOrdinal { get; set; }
        /// <summary>
        /// Gets or sets the type of the monthly occurrence ordinal.
        /// </summary>
        /// <value>The type of the monthly occurrence ordinal.</value>
        [DataMember]
        public SqlJobScheduleMonthlyOccurrenceOrdinalType MonthlyOccurrenceOrdinalType { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [once per day].
        /// </summary>
        /// <value><c>true</c> if [once per day]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool OncePerDay { get; set; }
        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        [DataMember]
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        [DataMember]
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Gets or sets the times per day.
        /// </summary>
        /// <value>The times per day.</value>
        [DataMember]
        public int TimesPerDay { get; set; }
        /// <summary>
        /// Gets or sets the times per day timeframe.
        /// </summary>
        /// <value>The times per day timeframe.</value>
        [DataMember]
        public SqlJobScheduleDailyFrequencyTimeframe TimesPerDayTimeframe { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance has end day.
        /// </summary>
        /// <value><c>true</c> if this instance has end day; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool HasEndDay { get; set; }
        /// <summary>
        /// Gets or sets the active start date.
        /// </summary>
        /// <value>The active start date.</value>
        [DataMember]
        public DateTime ActiveStartDate { get; set; }

        /// <summary>
        /// Gets or sets the shedulle Id
        /// </summary>
        [DataMember]
        public int SheduleId { get; set; }

        /// <summary>
        /// Gets or sets the type of the scheduleoccurrence
        /// </summary>
        [DataMember]
        public SqlJobScheduleOccurrenceType OccurrenceType { get; set; }


    }
}
