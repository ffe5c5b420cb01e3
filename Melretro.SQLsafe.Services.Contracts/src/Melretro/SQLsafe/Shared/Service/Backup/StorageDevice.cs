namespace Melretro.SQLsafe.Shared.Service.Backup
{
    /// <summary>
    /// Where a backup is stored. FileValidationModel.StorageType lists the kinds as "disk, TSM or Cloud";
    /// TSM, the only member the code names, takes its place in that order.
    /// </summary>
    public enum StorageDevice
    {
        SqlsafeStorageTsm = 1
    }
}
