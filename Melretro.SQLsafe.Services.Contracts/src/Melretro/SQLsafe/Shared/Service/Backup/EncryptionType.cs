namespace Melretro.SQLsafe.Shared.Service.Backup
{
    /// <summary>
    /// Backup encryption. AES, C2 and SmartKeyVault carry the numbers the RestBackupModel.EncryptionOptionName
    /// comment gives (12, 13, 14); None is taken as 0.
    /// </summary>
    public enum EncryptionType
    {
        None = 0,
        AES = 12,
        C2 = 13,
        SmartKeyVault = 14
    }
}
