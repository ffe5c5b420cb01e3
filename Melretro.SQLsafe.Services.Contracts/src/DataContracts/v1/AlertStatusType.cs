namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    /// <summary>
    /// Values of AlertStatus.StatusType. Integer constants rather than an enum because StatusType
    /// travels as an int and receivers switch on it with these names. The snapshot gives only the
    /// names; the numbers follow their order.
    /// </summary>
    public static class AlertStatusType
    {
        public const int UnableToConnectToSqlInstance = 0;
        public const int UnableToConnectToSqlSafeAgent = 1;
        public const int SqlSafeAgentNeedsToBeUpgraded = 2;
        public const int DatabaseNeverBackedup = 3;
        public const int BackupFailed = 4;
        public const int BackupDidNotStart = 5;
        public const int BackupSkipped = 6;
        public const int BackupCancelledByUser = 7;
        public const int BackupCompletedWithWarnings = 8;
        public const int BackupSucceeded = 9;
        public const int RestoreFailed = 10;
        public const int RestoreDidNotStart = 11;
        public const int RestoreCancelledByUser = 12;
        public const int RestoreCompletedWithWarnings = 13;
        public const int RestoreSucceeded = 14;
        public const int LogShippingTooOld = 15;
    }
}
