/*
 * Serializable shapes for a wizard's job schedule and for a secondary database's restore settings.
 * A Schedule holds an occurrence part (which days) and a frequency part (which times within a
 * day), plus an active date range stored in the serialized ActiveStartDate and ActiveEndDate. The
 * Local properties read and write that same range but change only the DateTime kind, with an extra
 * midnight adjustment on the start date. ScheduleOccurence serializes its day-of-week value
 * through a list property, and SecoundaryDatabase embeds a Schedule for its restore job.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Application.ManagementConsole;
using Melretro.SQLsafe.Common.Extensions;
using Melretro.SQLsafe.Shared.Application.Policy;
using Melretro.SQLsafe.Shared.Service.Backup;
using Melretro.SQLsafe.Application.ManagementConsole.LogShippingWizardModel;
using DayOfWeek = Melretro.SQLsafe.Shared.Application.Policy.DayOfWeek;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    [DataContract]
    public class Schedule
    {
        [DataMember]
        public ScheduleOccurence ScheduleOccurence { get; set; }

        [DataMember]
        public ScheduleFrequency ScheduleFrequency { get; set; }

        [DataMember]
        public bool HasEndDate { get; set; }

        [DataMember]
        public DateTime? ActiveStartDate { get; set; }

        /// <summary>
        /// Reads and writes ActiveStartDate through kind conversions; a null stored value reads
        /// back as null.
        /// </summary>
        public DateTime? ActiveStartDateLocal
        {
            get
            {
                //following is a patch for the web schedule DateTimePicker (Local) that returns a UTC date
                // with only the month,day and year, ignoring it's time.
                if (ActiveStartDate.HasValue)
                {
                    var localDate = ActiveStartDate;
                    DateTime nowDate = DateTime.Now;
                    // Only a value on today's local date at exactly 00:00:00.000 is changed. For
                    // example, a stored today-at-midnight read at 14:05:30 comes back as today at
                    // 14:05:30, while any other date or any nonzero time passes through unchanged.
                    if (localDate.Value.Date.Equals(nowDate.Date) && localDate.Value.Hour == 0 &&
                        localDate.Value.Minute == 0 && localDate.Value.Second == 0 &&
                        localDate.Value.Millisecond == 0)
                    {
                        localDate = localDate.Value.AddHours(nowDate.Hour).AddMinutes(nowDate.Minute).AddSeconds(nowDate.Second);
                    }

                   

                    // Each conversion here receives a value that is already of the kind it
                    // converts to, so the clock fields stay as they were and only Kind ends as
                    // Local. For example, a stored 09:30 comes back as 09:30 Local.
                    localDate = DateTime.SpecifyKind(localDate.Value, DateTimeKind.Utc);
                    localDate = localDate.Value.ToUniversalTime();
                    localDate = DateTime.SpecifyKind(localDate.Value, DateTimeKind.Local);
                    localDate = localDate.Value.ToLocalTime();
                    return localDate;
                }
                return ActiveStartDate;
            }
            set
            {
                if (value != null)
                {
                    // The value keeps its clock fields and is marked Utc, so ToUniversalTime on
                    // the next line leaves it unchanged; a null clears the stored date.
                    value = DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
                    value = value.Value.ToUniversalTime();
                }
                ActiveStartDate = value;
            }
        }

        [DataMember]
        public DateTime? ActiveEndDate { get; set; }

        public DateTime? ActiveEndDateLocal
        {
            get
            {
                if (ActiveEndDate.HasValue)
                {
                    var localDate = ActiveEndDate;
                    // Same relabelling as the start date, without the midnight adjustment: the
                    // clock value is returned as-is with Kind set to Local.
                    localDate = DateTime.SpecifyKind(localDate.Value, DateTimeKind.Utc);
                    localDate = localDate.Value.ToUniversalTime();
                    localDate = DateTime.SpecifyKind(localDate.Value, DateTimeKind.Local);
                    localDate = localDate.Value.ToLocalTime();
                    return localDate;
                }
                return ActiveEndDate;
            }
            set
            {
                if (value != null)
                {
                    // Stored as the same clock value marked Utc; null clears the end date.
                    value = DateTime.SpecifyKind(value.Value, DateTimeKind.Utc);
                    value = value.Value.ToUniversalTime();
                }
                ActiveEndDate = value;
            }
        }
    }

    [DataContract]
    public class ScheduleFrequency
    {
        /// <summary>
        /// When true, PolicyOperationScheduleWrapper sets only a once-a-day subday type and ignores
        /// EndTime, TimesPerDay and TimesPerDayTimeframe.
        /// </summary>
        [DataMember]
        public bool OncePerDay { get; set; }

        [DataMember]
        public SqlJobScheduleDailyFrequencyTimeframe TimesPerDayTimeframe { get; set; }

        [DataMember]
        public int TimesPerDay { get; set; }

        /// <summary>
        /// Null start and end times are read by PolicyOperationScheduleWrapper as the DateTime
        /// default, so they format as 000000.
        /// </summary>
        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }
    }

    [DataContract]
    public class ScheduleOccurence
    {
        #region Simple Fields

        [DataMember]
        public SqlJobScheduleOccurrenceType OccurrenceType { get; set; }

        [DataMember]
        public int Every { get; set; }

        #endregion

        #region Complex Fields

        /// <summary>
        /// Not serialized directly; SelectedDaysOfWeek below carries this value over the wire.
        /// </summary>
        public DayOfWeek DaysOfWeek { get; set; }

        [DataMember]
        public IEnumerable<DayOfWeek> SelectedDaysOfWeek
        {
            // The getter and setter convert between the single DaysOfWeek value and a sequence of
            // DayOfWeek values through extension helpers, so a client exchanges a list while the
            // model keeps one combined value.
            get { return DaysOfWeek.GetSeparatedSelectedValues<DayOfWeek>(); }
            set { DaysOfWeek = value.ToFluggedEnum<DayOfWeek>(); }
        }

        #endregion

        #region Monthly-Specific

        /// <summary>
        /// Selects between DayOfMonth (true) and MonthlyOccurrenceOrdinal with
        /// MonthlyOccurrenceOrdinalType (false); the wrapper emits frequency type 16 or 32
        /// respectively.
        /// </summary>
        [DataMember]
        public bool UseSameDayPerMonth { get; set; }

        //if UseSameDayMonthly is true
        [DataMember]
        public int DayOfMonth { get; set; }

        //if UseSameDayMonthly is false
        [DataMember]
        public SqlJobScheduleMonthlyOccurrenceOrdinal MonthlyOccurrenceOrdinal { get; set; }

        [DataMember]
        public SqlJobScheduleMonthlyOccurrenceOrdinalType MonthlyOccurrenceOrdinalType { get; set; }

        #endregion
    }

    /// <summary>
    /// Settings for one secondary database: its identity, how it is initialized and restored, the
    /// restore job's schedule and enablement, and the account used.
    /// </summary>
    [DataContract]
    public class SecoundaryDatabase
    {
        [DataMember]
        public int ServerId { get; set; }

        [DataMember]

        public int DatabaseId { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public string DatabaseName { get; set; }

        [DataMember]
        public DatabaseInitializationModel DatabaseInitialization { get; set; }

        [DataMember]
        public RecoveryMode RecoveryMode { get; set; }

        [DataMember]
        public bool DisconnectUsers { get; set; }

        [DataMember]
        public Schedule Schedule { get; set; }

        /// <summary>
        /// Delay amount and unit are held together in a TimeInterval.
        /// </summary>
        [DataMember]
        public TimeInterval DelayRestores { get; set; }

        [DataMember]
        public bool SameLocationAsBackup { get; set; }

        [DataMember]
        public string DifferentLocation { get; set; }

        [DataMember]
        public string UndoFileLocation { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool UseBackupAgentAccount { get; set; }

        [DataMember]
        public InitializationType InitializeDatabase { get; set; }

        [DataMember]
        public bool RestoreJobEnabled { get; set; }

        [DataMember]
        public string RestoreAlternateDataFileLocation { get; set; }

        [DataMember]
        public string RestoreAlternateLogFileLocation { get; set; }

        [DataMember]
        public TimeSpan TLogRestoreGracePeriod { get; set; }


        [DataMember]
        public System.Guid JobGuid { get; set; }

        [DataMember]
        public bool InitializeDatabaseCopyOnly { get; set; }

        /// <summary>
        /// DataLocation and LogLocation are excluded from serialization, so they don't travel with
        /// the contract and arrive at their default null on the other side.
        /// </summary>
        [IgnoreDataMember]
        public string DataLocation { get; set; }

        [IgnoreDataMember]
        public string LogLocation { get; set; }
    }
}
