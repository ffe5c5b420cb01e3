using System;

using Melretro.SQLsafe.Shared.Application.Policy;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    /// <summary>
    /// Adapts a wizard Schedule to IPolicyOperationSchedule and writes it out as SQL Server Agent
    /// job schedule parameters.
    /// </summary>
    public class PolicyOperationScheduleWrapper : IPolicyOperationSchedule
    {
        private readonly Schedule _schedule;
        private DateTime _activeStartDate;
        private SqlJobScheduleOccurrence _occurrence;
        private SqlJobScheduleFrequency _frequency;

        /// <summary>
        /// A null schedule, occurrence or frequency is replaced with a default instance, so later
        /// getters never need null checks. The caller's schedule object is filled in place.
        /// </summary>
        public PolicyOperationScheduleWrapper(Schedule schedule)
        {
            if (schedule == null)
            {
                schedule = new Schedule();
            }

            if (schedule.ScheduleOccurence == null)
            {
                schedule.ScheduleOccurence = new ScheduleOccurence();
            }

            if (schedule.ScheduleFrequency == null)
            {
                schedule.ScheduleFrequency = new ScheduleFrequency();
            }

            _schedule = schedule;
        }

        public SqlJobScheduleOccurrence Occurrence
        {
            get
            {
                // Built once from the schedule on first read and cached. Changes made to the
                // schedule's occurrence after that are not seen.
                if (_occurrence == null)
                {
                    _occurrence = new SqlJobScheduleOccurrence
                                      {
                                          DaysOfWeek = _schedule.ScheduleOccurence.DaysOfWeek,
                                          DayOfMonth = _schedule.ScheduleOccurence.DayOfMonth,
                                          Every = _schedule.ScheduleOccurence.Every,
                                          MonthlyOccurrenceOrdinal = _schedule.ScheduleOccurence.MonthlyOccurrenceOrdinal,
                                          MonthlyOccurrenceOrdinalType = _schedule.ScheduleOccurence.MonthlyOccurrenceOrdinalType,
                                          OccurrenceType = _schedule.ScheduleOccurence.OccurrenceType,
                                          UseSameDayPerMonth = _schedule.ScheduleOccurence.UseSameDayPerMonth
                                      };
                }
                return _occurrence;
            }
            // Assignments are discarded, so the value always comes from the wrapped schedule.
            set { }
        }

        public SqlJobScheduleFrequency Frequency
        {
            get
            {
                if (_frequency == null)
                {
                    // A missing start or end time becomes DateTime.MinValue, which formats as
                    // 000000.
                    _frequency = new SqlJobScheduleFrequency
                                     {
                                         EndTime = _schedule.ScheduleFrequency.EndTime ?? new DateTime(),
                                         StartTime = _schedule.ScheduleFrequency.StartTime ?? new DateTime(),
                                         OncePerDay = _schedule.ScheduleFrequency.OncePerDay,
                                         TimesPerDay = _schedule.ScheduleFrequency.TimesPerDay,
                                         TimesPerDayTimeframe = _schedule.ScheduleFrequency.TimesPerDayTimeframe,
                                     };
                }
                return _frequency;
            }
            set { }
        }

        public bool HasEndDate
        {
            get { return _schedule.HasEndDate; }
            set { _schedule.HasEndDate = value; }
        }

        /// <summary>
        /// Reads and writes go through the local-time view of the stored UTC value. A missing date
        /// reads as DateTime.MinValue, which gives 10101 below.
        /// </summary>
        public DateTime ActiveStartDate
        {
            get { return _schedule.ActiveStartDateLocal ?? new DateTime(); }
            set { _schedule.ActiveStartDateLocal = value; }
        }

        public DateTime ActiveEndDate
        {
            get { return _schedule.ActiveEndDateLocal ?? new DateTime();}
            set { _schedule.ActiveEndDateLocal = value; }
        }

        /// <summary>
        /// Fills info with SQL Server Agent schedule codes. Dates are written as yyyyMMdd integers
        /// and times as HHmmss integers. For example, 14:05:30 becomes 140530.
        /// </summary>
        public void UpdateJobScheduleInfo(PolicyJobScheduleInfo info)
        {
            info.Name = "Melretro SQL Safe policy job schedule.";
            // Active Start Date as integer - yyyymmdd
            //       "Jun 1 2005 12:00:00:000AM"  => 20050601//
            info.ActiveStartDate = int.Parse(ActiveStartDate.ToString("yyyyMMdd"));
            // Start Time (a 24-hour clock) as an integer hh:mm:ss:000//
            // No colons or milliseconds
            info.ActiveStartTime = int.Parse(Frequency.StartTime.ToString("HHmmss"));

            // With no end date, ActiveEndDate is left as it already was on info.
            if (HasEndDate)
            {
                // Active End Date as integer - yyyymmdd
                //       "Jun 1 2005 12:00:00:000AM"  => 20050601//
                info.ActiveEndDate = int.Parse(ActiveEndDate.ToString("yyyyMMdd"));
            }

            // ====== Occurrence ================ 
            switch (Occurrence.OccurrenceType)
            {
                // Agent frequency type 4 is daily, and Every gives the number of days between
                // runs.
                case SqlJobScheduleOccurrenceType.Daily:
                    // Set recurring daily parameters//
                    info.Frequencytype = 4;
                    info.FrequencyInterval = Occurrence.Every;
                    break;
                // Type 8 is weekly. The interval is the day-of-week flag mask and the recurrence
                // factor is the number of weeks between runs.
                case SqlJobScheduleOccurrenceType.Weekly:
                    info.Frequencytype = 8;
                    info.FrequencyInterval = (int)Occurrence.DaysOfWeek;
                    info.FrequencyRecurrenceFactor = Occurrence.Every;
                    break;
                case SqlJobScheduleOccurrenceType.Monthly:
                    // Type 16 runs on a fixed day of the month. Type 32 runs on a relative day
                    // such as the second Tuesday.
                    if (Occurrence.UseSameDayPerMonth)
                    {
                        // Recurring monthly, same day each month; parameters:
                        info.Frequencytype = 16;
                        info.FrequencyInterval = Occurrence.DayOfMonth;
                        info.FrequencyRecurrenceFactor = Occurrence.Every;
                    }
                    else
                    {
                        // Recurring monthly, relative day each month; parameters:
                        info.Frequencytype = 32;
                        // Shifts the zero-based ordinal type by one to match the one-based Agent
                        // day code.
                        info.FrequencyInterval = (int)Occurrence.MonthlyOccurrenceOrdinalType + 1;
                        // Interval of months that job will run//
                        info.FrequencyRecurrenceFactor = Occurrence.Every;
                        // Relative interval of job to run
                        // 1 (day sepcified in FrequencyInterval)
                        // 2 (second instance of FrequencyInterval)
                        // 4 (third instance of FrequencyInterval)
                        // 8 (fourth instance of FrequencyInterval)
                        // 16 (fifth instance of FrequencyInterval)
                        info.FrequencyRelativeInterval = Convert.ToInt32(Math.Pow(2, (double)Occurrence.MonthlyOccurrenceOrdinal));
                    }
                    break;
                // Type 0 leaves every other frequency field untouched.
                case SqlJobScheduleOccurrenceType.Now:
                    // Run job immediately.
                    info.Frequencytype = 0;
                    break;
            }

            // ======== Frequency ================
            // Frequency represents the run schedule times inside the ActiveStartDate-ActiveEndDate date ranges.
            // You cannot query them with respect to time, so for this reason we only support it when it will
            // never overlap with itself. i.e. 
            // if Frequency is MORE than once per day, and Timeframe is MORE than every 60 minutes
            //    then we will prevent those schedules from running. (Schedule should be disabled)
            // So we don't check for this case anymore, we instead always trust the capabilities validation.

            // If the job will run once within a day, then execute at the start date and start time.
            // No other parameters need to be set.
            if (!Frequency.OncePerDay)
            {
                // The end time is only needed for repeats within a day, and bounds the last run of
                // each day.
                info.ActiveEndTime = int.Parse(Frequency.EndTime.ToString("HHmmss"));

                // Option 2: job will run more than once per day between start and end dates.
                // How often job will repeat
                info.FrequencySubdayInterval = Frequency.TimesPerDay;
                // Measure of interval
                if (Frequency.TimesPerDayTimeframe == SqlJobScheduleDailyFrequencyTimeframe.Minutes)
                {
                    // Agent subday type 4 is minutes and 8 is hours. Any other timeframe leaves
                    // FrequencySubdayType unset.
                    info.FrequencySubdayType = 4;
                }
                else if (Frequency.TimesPerDayTimeframe == SqlJobScheduleDailyFrequencyTimeframe.Hours)
                {
                    info.FrequencySubdayType = 8;
                }
            }
            else
            {
                // Option 1: job will run once per day
                info.FrequencySubdayType = 1;
            }
        }
    }
}
