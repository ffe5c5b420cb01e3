using System;

namespace Melretro.SQLsafe.Common.Exceptions
{
    /// <summary>
    /// An exception that carries an application error code (see <see cref="CommonErrorCode"/>), reported
    /// to callers as the error's ApplicationErrorCode.
    /// </summary>
    public class ErrorCodeException : Exception
    {
        public ErrorCodeException(int errorCode, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
