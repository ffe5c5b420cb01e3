namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// How often a policy job runs; PolicyOperationScheduleWrapper turns it into the SQL Agent frequency type.
    /// </summary>
    public enum SqlJobScheduleOccurrenceType
    {
        Now,
        Daily,
        Weekly,
        Monthly
    }
}
