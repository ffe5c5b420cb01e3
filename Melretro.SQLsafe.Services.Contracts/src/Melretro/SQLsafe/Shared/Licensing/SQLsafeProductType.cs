namespace Melretro.SQLsafe.Shared.Licensing
{
    /// <summary>
    /// Product type of a backup agent, received as an Int16 (BackupAgentInfo.SqLsafeProductType). Sent as its number; the code names no member, and the numbers are the management service's.
    /// </summary>
    public enum SQLsafeProductType : short
    {
    }
}
