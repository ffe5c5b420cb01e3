using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Melretro.SQLsafe.Common.Exceptions
{
    /// <summary>
    /// Enumerated Error Code values representing common library error codes
    /// </summary>
    public enum CommonErrorCode
    {
        #region Standard Error codes
        /// <summary>
        /// OK (no error) code. Intended to be used to start the sequence sequence
        /// </summary>
        OK = 0,
        #endregion

        /// <summary>
        /// The Maximum error code to ever use within common
        /// Note: this should always be the last error code
        /// </summary>
        [Description("This is the maximum error code to ever use within common")]
        MaxErrorCode = 10000,
    }
}
