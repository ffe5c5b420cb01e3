namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// Kind of day of a relative monthly schedule, zero-based: PolicyOperationScheduleWrapper sends
    /// value + 1 as the SQL Agent frequency interval (1 Sunday ...). The code names no member.
    /// </summary>
    public enum SqlJobScheduleMonthlyOccurrenceOrdinalType
    {
    }
}
