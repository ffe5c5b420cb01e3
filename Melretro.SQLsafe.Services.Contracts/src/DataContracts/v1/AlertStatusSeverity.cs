namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    /// <summary>
    /// Values of AlertStatus.Severity, as integer constants for the same reason as AlertStatusType.
    /// The numbers follow the order of the names.
    /// </summary>
    public static class AlertStatusSeverity
    {
        public const int Ok = 0;
        public const int Informational = 1;
        public const int Warning = 2;
        public const int Critical = 3;
    }
}
