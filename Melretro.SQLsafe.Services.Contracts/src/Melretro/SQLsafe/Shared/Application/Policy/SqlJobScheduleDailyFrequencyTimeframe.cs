namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// Unit of the repeat interval within a day (SQL Agent subday type 4 minutes, 8 hours).
    /// </summary>
    public enum SqlJobScheduleDailyFrequencyTimeframe
    {
        Minutes,
        Hours
    }
}
