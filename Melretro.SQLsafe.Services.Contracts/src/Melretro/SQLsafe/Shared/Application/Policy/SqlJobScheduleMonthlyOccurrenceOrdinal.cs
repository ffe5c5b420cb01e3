namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// Which occurrence of the day in the month, zero-based: PolicyOperationScheduleWrapper sends
    /// 2^value as the SQL Agent relative interval (1 first ... 16 last). The code names no member.
    /// </summary>
    public enum SqlJobScheduleMonthlyOccurrenceOrdinal
    {
    }
}
