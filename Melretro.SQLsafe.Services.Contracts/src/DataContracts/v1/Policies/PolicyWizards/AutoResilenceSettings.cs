using Melretro.SQLsafe.Shared.Service.Backup;
using System.Runtime.Serialization;
namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    /// <summary>
    /// Retry settings for I/O errors, held as whole numbers so they serialize simply.
    /// </summary>
    [DataContract] 
    public class AutoResilenceSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:AutoResilenceSettings"/> class.
        /// </summary>
        public AutoResilenceSettings()
        {
        }
 
        /// <summary>
        /// Initializes a new instance of the <see cref="T:AutoResilenceSettings"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public AutoResilenceSettings(IoErrorRetrySettings settings)
        {
            // A null source leaves all three values at zero.
            if (settings == null) 
                return;
            // Each value is cast to int, so if the source type is wider, values above int.MaxValue
            // overflow unchecked.
            RetryInterval = (int)settings.RetryInterval;
            RetrySeconds = (int)settings.RetrySeconds;
            TotalRetrySeconds = (int)settings.TotalRetrySeconds;
        }

        /// <summary>
        /// Gets the disabled setting.
        /// </summary>
        /// <value>The disabled.</value>
        public static AutoResilenceSettings Disabled
        {
            // Returns a new instance on every read, so changing the result never alters later
            // reads of Disabled.
            get { return new AutoResilenceSettings(IoErrorRetrySettings.Disabled); } 
        }

        /// <summary>
        /// Gets or sets the retry interval.
        /// </summary>
        /// <value>The retry interval.</value>
        [DataMember]   
        public int RetryInterval { get; set; }
        /// <summary>
        /// Gets or sets the retry seconds.
        /// </summary>
        /// <value>The retry seconds.</value>
        [DataMember]  
        public int RetrySeconds { get; set; }
        /// <summary>
        /// Gets or sets the total retry seconds.
        /// </summary>
        /// <value>The total retry seconds.</value>
        [DataMember]  
        public int TotalRetrySeconds { get; set; }
    }
}
