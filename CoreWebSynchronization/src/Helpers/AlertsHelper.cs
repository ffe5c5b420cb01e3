/*
 * Turns an AlertStatus into the display strings used for an alert through three extension methods:
 * a category that groups related status types, a name for the severity, and a label that is
 * specific to each status type. Each method is a single switch with no shared state, so they can
 * be called in any order. Any enum value that a switch does not list yields string.Empty rather
 * than an exception. SyncronizerHelper.MapFromStatuses calls all three to fill one Alert.
 */
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;

namespace CoreWebSynchronization.Helpers
{
    public static class AlertsHelper
    {
        /// <summary>
        /// Many status types collapse into one category, so the category alone cannot tell success
        /// from failure. For example, BackupFailed and BackupSucceeded both give "Backups", and
        /// only GetNameOfMetric keeps them apart.
        /// </summary>
        public static string GetAlertCategory(this AlertStatus alert)
        {
            switch (alert.StatusType)
            {
                case AlertStatusType.UnableToConnectToSqlInstance:
                    return "SQL Server Instance connection";
                case AlertStatusType.UnableToConnectToSqlSafeAgent:
                    return "SQL Safe Backup Agent connection";
                case AlertStatusType.SqlSafeAgentNeedsToBeUpgraded:
                    return "SQL Safe Backup Agent version";
                case AlertStatusType.DatabaseNeverBackedup:
                    return "Databases";
                // All six backup outcomes, including success and cancellation, fall through to the
                // same label.
                case AlertStatusType.BackupFailed:
                case AlertStatusType.BackupDidNotStart:
                case AlertStatusType.BackupSkipped:
                case AlertStatusType.BackupCancelledByUser:
                case AlertStatusType.BackupCompletedWithWarnings:
                case AlertStatusType.BackupSucceeded:
                    return "Backups" ;
                // All five restore outcomes share one label, in the same way the backup outcomes
                // do.
                case AlertStatusType.RestoreFailed:
                case AlertStatusType.RestoreDidNotStart:
                case AlertStatusType.RestoreCancelledByUser:
                case AlertStatusType.RestoreCompletedWithWarnings:
                case AlertStatusType.RestoreSucceeded:
                    return "Restore";
                case AlertStatusType.LogShippingTooOld:
                    return "Log Shipping";
                // An unlisted status type returns an empty string, and MapFromStatuses stores that
                // empty string as the alert's category without any check.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps only the four listed severities to text, and any other value gives an empty string.
        /// </summary>
        public static string GetSeverityName(this AlertStatus alert)
        {
            switch (alert.Severity)
            {
                case AlertStatusSeverity.Ok:
                    return "OK";
                case AlertStatusSeverity.Informational:
                    return "Informational";
                case AlertStatusSeverity.Warning:
                    return "Warning";
                case AlertStatusSeverity.Critical:
                    return "Critical";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unlike GetAlertCategory, this gives each status type its own label, so BackupFailed
        /// becomes "Backups failed" while BackupSucceeded becomes "Backups succeeded".
        /// </summary>
        public static string GetNameOfMetric(this AlertStatus alert)
        {
            switch (alert.StatusType)
            {
                case AlertStatusType.UnableToConnectToSqlInstance:
                    return "SQL Server Instance connection failure";
                case AlertStatusType.UnableToConnectToSqlSafeAgent:
                    return "SQL Safe Backup Agent connection failure";
                case AlertStatusType.SqlSafeAgentNeedsToBeUpgraded:
                    return "SQL Safe Backup Agent upgrade needed";
                case AlertStatusType.DatabaseNeverBackedup:
                    return "Databases never backed up";
                case AlertStatusType.BackupFailed:
                    return "Backups failed";
                case AlertStatusType.BackupDidNotStart:
                    return "Backups did not start as scheduled";
                case AlertStatusType.BackupSkipped:
                    return "Backups were skipped";
                case AlertStatusType.BackupCancelledByUser:
                    return "Backups were cancelled by user";
                case AlertStatusType.BackupCompletedWithWarnings:
                    return "Backups completed with warnings";
                case AlertStatusType.BackupSucceeded:
                    return "Backups succeeded";
                case AlertStatusType.RestoreFailed:
                    return "Restores failed";
                case AlertStatusType.RestoreDidNotStart:
                    return "Restores did not start as scheduled";
                case AlertStatusType.RestoreCancelledByUser:
                    return "Restores were cancelled by user";
                case AlertStatusType.RestoreCompletedWithWarnings:
                    return "Restores completed with warnings";
                case AlertStatusType.RestoreSucceeded:
                    return "Restores succeeded";
                case AlertStatusType.LogShippingTooOld:
                    return "Log Shipping data too old";
                default:
                    return string.Empty;
            }
        }


    }
}
