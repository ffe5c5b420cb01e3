namespace Melretro.SQLsafe.Shared.Application.Policy
{
    /// <summary>
    /// Policy kind; the numbers are the ones ShortPolicy.Type documents: backup (1), restore (2), log shipping (4).
    /// </summary>
    public enum PolicyType
    {
        Backup = 1,
        Restore = 2,
        LogShipping = 4
    }
}
