namespace Melretro.SQLsafe.Shared.Service.Backup
{
    /// <summary>
    /// Retry settings for I/O errors during a backup or restore, all in seconds.
    /// </summary>
    public class IoErrorRetrySettings
    {
        /// <summary>
        /// No retries.
        /// </summary>
        public static readonly IoErrorRetrySettings Disabled = new IoErrorRetrySettings(0, 0, 0);

        /// <summary>
        /// Retries switched on with default values. The snapshot gives no defaults; these follow the
        /// example in RestRestoreModel (a 30 second interval over 300 seconds in total).
        /// </summary>
        public static readonly IoErrorRetrySettings DefaultOn = new IoErrorRetrySettings(30, 30, 300);

        public IoErrorRetrySettings(uint retryInterval, uint retrySeconds, uint totalRetrySeconds)
        {
            RetryInterval = retryInterval;
            RetrySeconds = retrySeconds;
            TotalRetrySeconds = totalRetrySeconds;
        }

        public uint RetryInterval { get; private set; }

        public uint RetrySeconds { get; private set; }

        public uint TotalRetrySeconds { get; private set; }
    }
}
