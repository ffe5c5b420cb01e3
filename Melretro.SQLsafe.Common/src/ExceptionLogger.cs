using System;
using TracerX;

namespace Melretro.SQLsafe.Common
{
    /// <summary>
    /// Writes an exception, with a message, to TracerX at error level: the message, then the
    /// exception's text (type, message, stack trace and the whole inner-exception chain).
    /// </summary>
    internal static class ExceptionLogger
    {
        private static readonly Logger logX = Logger.GetLogger("ExceptionLogger");

        public static void Log(string message, Exception ex)
        {
            Log(logX, message, ex);
        }

        public static void Log(Logger logger, string message, Exception ex)
        {
            logger.Error(message, ex);
        }
    }
}
