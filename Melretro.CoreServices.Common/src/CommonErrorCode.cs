using System.ComponentModel;

namespace Melretro.CoreServices.Common
{
    /// <summary>
    /// CommonErrorCode is a simple mapping of common error numbers.
    /// Using an extension method we can map an err code in any context,
    /// then get the associated meaning (meaning provided by resources)
    /// </summary>
    public enum CommonErrorCode
    {
        /// <summary>
        /// Err code for not-an-error (e.g. database instance succesfully registered,
        /// no further work required
        /// </summary>
        OK = 0,

        /// <summary>
        /// This is the maximum error code to ever use within common
        /// </summary>
        [Description("This is the maximum error code to ever use within common")]
        MaxErrorCode = 10000
    }
}
