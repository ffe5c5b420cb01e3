using System;

namespace Melretro.SQLsafe.Common.Helpers
{
    public class ExceptionHelper
    {

        /// <summary>
        /// Joins messages with single spaces, outermost first, following at most five inner
        /// exceptions. For example, "A" wrapping "B" gives "A B", and null gives "Unknown Error".
        /// </summary>
        public static string GetFullException (Exception ex)
        {
            int numberOfCallStack = 0;
            string fullMessage;
            if (ex == null)
            {
                fullMessage = "Unknown Error";
            }
            else
            {
                fullMessage = ex.Message;
                Exception inner = ex;
                while ((inner.InnerException != null) && (numberOfCallStack < 5))
                {
                    inner = inner.InnerException;
                    fullMessage += " " + inner.Message;
                    numberOfCallStack++;
                }
            }
            return fullMessage;
        }

        /// <summary>
        /// Collects the messages of the exception and all its inner exceptions,
        /// optionally including the call stack of each.
        /// </summary>
        /// <param name="e">the exceptiton thrown</param>
        /// <param name="includeCallstack">include callstack in exception details</param>
        /// <returns>exception details</returns>
        public static string GetAllErrorMessages(Exception e, bool includeCallstack)
        {
            string message = e.Message;

            if(includeCallstack)            
            {
                // With the call stack included, the message appears twice at each level. Levels
                // are appended with no separator, and the recursion follows every inner exception.
                message = string.Format("{0}\n Error message:{1} \n CallStack:{2}", message, e.Message, e.StackTrace);
            }

            if (e.InnerException != null)
            {
                message += GetAllErrorMessages(e.InnerException, includeCallstack);
            }
            return message;
        }
    }
}
