namespace Melretro.SQLsafe.Application.ManagementCommands
{
    /// <summary>
    /// Retry settings for Azure blob storage: the seconds between retries and how many retries.
    /// </summary>
    public class AzureRetrySettings
    {
        public AzureRetrySettings(int retryInterval, int retryCount)
        {
            RetryInterval = retryInterval;
            RetryCount = retryCount;
        }

        public int RetryInterval { get; private set; }

        public int RetryCount { get; private set; }
    }
}
