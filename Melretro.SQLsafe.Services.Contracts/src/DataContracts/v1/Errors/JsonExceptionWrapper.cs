/*
 * Turns an exception into a serializable error record. The exception's runtime type decides the
 * codes: ErrorCodeException supplies the application code, while ExternalException or SqlException
 * supply extended codes. Inner exceptions are wrapped recursively, so the chain nests through
 * InnerException.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Common.Exceptions;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Errors
{
    [DataContract]
    public class JsonExceptionWrapper
    {
        /// <summary>
        /// Order fixes the serialized member sequence, so the codes come first and the nested
        /// wrapper comes last.
        /// </summary>
        [DataMember(Order = 1)]
        public int ApplicationID { get; set; }

        [DataMember(Order = 2)]
        public int ApplicationErrorCode { get; set; }

        [DataMember(Order = 3)]
        public int ExtendedErrorCode { get; set; }

        [DataMember(Order = 4)]
        public int ExtendedErrorNumber { get; set; }

        [DataMember(Order = 5)]
        public string Message { get; set; }

        [DataMember(Order = 6)]
        public string Source { get; set; }

        [DataMember(Order = 7)]
        public string StackTrace { get; set; }

        [DataMember(Order = 8)]
        public JsonExceptionWrapper InnerException { get; set; }

        public JsonExceptionWrapper(Exception exception)
        {
            ApplicationID = 3;
            // A null exception yields a wrapper with only ApplicationID set and all other members
            // left at 0 or null.
            if (exception == null)
            {
                return;
            }
            Message = exception.Message;
            Source = exception.Source;
            StackTrace = exception.StackTrace;

            var errorCodeException = exception as ErrorCodeException;
            if (errorCodeException != null)
            {
                ApplicationErrorCode = errorCodeException.ErrorCode;
            }
            else
            {              
                // Every exception that is not an ErrorCodeException gets the general error code.
                ApplicationErrorCode = (int)CoreErrorCode.GeneralError;
            }

            var external = exception as ExternalException;
            if (external != null)
            {
                // These type checks are independent. A SqlException is also an ExternalException,
                // so it fills both extended fields.
                ExtendedErrorCode = external.ErrorCode;
            }

            var sql = exception as SqlException;
            if (sql != null)
            {
                ExtendedErrorNumber = sql.Number;
            }

            if (exception.InnerException != null)
            {
                // One nested wrapper is built per level, ending at the innermost exception.
                InnerException = new JsonExceptionWrapper(exception.InnerException);
            }
        }
    }
}
