using System;

namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// Schedule of a policy operation, written out as SQL Server Agent job schedule values. The
    /// members are those PolicyOperationScheduleWrapper implements.
    /// </summary>
    public interface IPolicyOperationSchedule
    {
        SqlJobScheduleOccurrence Occurrence { get; set; }

        SqlJobScheduleFrequency Frequency { get; set; }

        bool HasEndDate { get; set; }

        DateTime ActiveStartDate { get; set; }

        DateTime ActiveEndDate { get; set; }

        void UpdateJobScheduleInfo(PolicyJobScheduleInfo info);
    }
}
