/*
 * Logs each WCF service operation at debug level. BeforeCall writes the entry time and the inputs
 * as JSON. AfterCall writes the exit time, the elapsed milliseconds, the outputs and the return
 * value. HandleError writes a line for an operation that failed. Start times are kept in a static
 * dictionary shared by every instance and guarded by a lock. BeforeCall adds an entry, and
 * AfterCall or HandleError removes it. AfterCall, however, measures its duration from the instance
 * field set by the last BeforeCall on the same instance.
 */
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Common.Helpers;
using PluginCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using TracerX;

namespace Melretro.CoreServices.Common.Diagnostics
{ /// <summary>
  /// Logging REST API parameters.
  /// </summary>
    public class RESTAPILogger : IParameterInspector, IErrorHandler
    {
        /// <summary>
        /// A single static logger is shared by all instances, and its debug switch also gates
        /// HandleError.
        /// </summary>
        private static Logger LogX = Logger.GetLogger("RESTAPILogger");
        /// <summary>
        /// Written by each BeforeCall on this instance and read by AfterCall, so overlapping calls
        /// through one instance share one value.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Keys have the form "threadId-operationName", such as "12-GetProducts". Because the
        /// dictionary is static, every access locks on it.
        /// </summary>
        private static Dictionary<string, DateTime> methodStartTimeDict = new Dictionary<string, DateTime>();
        /// <summary>
        /// Returns null, so the correlationState that AfterCall receives is always null and is
        /// never used.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            startTime = DateTime.Now;
            string key = Thread.CurrentThread.ManagedThreadId + "-" + operationName;


            StringBuilder messageToLog = new StringBuilder();
            messageToLog.Append(string.Format("\n{0} - Entered at {1}\n", operationName, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff")));
            messageToLog.Append("The input parameters passed to the method are:\n");

            messageToLog.Append(this.GetLogString(inputs));

                LogX.Debug(messageToLog.ToString());

            // Any stale entry for the same key is removed first, so Add cannot throw on a
            // duplicate key.
            lock (methodStartTimeDict)
            {
                if (methodStartTimeDict.ContainsKey(key))
                {
                    methodStartTimeDict.Remove(key);
                }
                methodStartTimeDict.Add(key, startTime);
            }
            return null;
        }

        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            DateTime endTime = DateTime.Now;
            // This matches the BeforeCall key only when the call ends on the same managed thread;
            // otherwise the removal below finds nothing.
            string key = Thread.CurrentThread.ManagedThreadId + "-" + operationName;
            StringBuilder messageToLog = new StringBuilder();
            messageToLog.Append(string.Format("{0} - Exited at {1}. Time duration: {2} ms\n", operationName, endTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), GetElapsedTime(startTime, endTime)));
            messageToLog.Append("The output parameters from the method are:\n");
            messageToLog.Append(this.GetLogString(outputs));
            messageToLog.Append("Return value from the method is:\n");
            // The named argument sends the return value to the single-object parameter, so it is
            // serialized whole rather than walked as a parameter array.
            messageToLog.Append(this.GetLogString(value: returnValue));
            messageToLog.Append(Environment.NewLine);

            LogX.Debug(messageToLog.ToString());
            lock (methodStartTimeDict)
            {
                if (methodStartTimeDict.ContainsKey(key))
                {
                    methodStartTimeDict.Remove(key);
                }
            }
        }

        public bool HandleError(Exception error)
        {
            // Returns before any work when debug logging is off; false, as below, lets the fault
            // be sent (Mono drops the reply of an error outside an operation on true).
            if (!LogX.IsDebugEnabled)
                return false;

            DateTime endTime = DateTime.Now;
            string operationName = null;
            try
            {
                // If there is no current context or reading the property throws, the exception is
                // logged and operationName stays null.
                operationName = OperationContext.Current.IncomingMessageProperties["HttpOperationName"] as string;
            }
            catch (Exception e)
            {
                LogX.Debug("Error: Unable to get the operationName. Exception: " + e.Message);
            }

            DateTime startTime;
            string key = Thread.CurrentThread.ManagedThreadId + "-" + operationName;
            // When no operation name was found, nothing is logged for the error.
            if (!string.IsNullOrEmpty(operationName))
            {
                bool found;
                lock (methodStartTimeDict)
                {
                    // A start time is found only if BeforeCall ran for the same thread and
                    // operation and AfterCall has not already removed the entry. Only then can a
                    // duration be logged.
                    found = methodStartTimeDict.TryGetValue(key, out startTime);
                    if (found)
                    {
                        methodStartTimeDict.Remove(key);
                    }
                }
                if (found)
                {
                    LogX.DebugFormat("{0} - Exited with an Exception at {1}. Time duration: {2} ms. Exception: {3}", operationName, endTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), GetElapsedTime(startTime, endTime), error.Message);
                }
                else
                {
                    LogX.DebugFormat("{0} - Exited with an Exception at {1}. Exception: {2}", operationName, endTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), error.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// The fault message is left unchanged.
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault) { }

        /// <summary>
        /// Returns fractional milliseconds; for example, 10:00:00.100 to 10:00:00.250 gives 150.
        /// </summary>
        private double GetElapsedTime(DateTime startingTime, DateTime endingTime)
        {
            return (endingTime - startingTime).TotalMilliseconds;
        }

        /// <summary>
        /// Each non-null, non-Stream parameter and then the value are appended as JSON, one per
        /// line. An empty or null input gives an empty string. If serialization throws, the
        /// exception text is appended after whatever was already produced.
        /// </summary>
        private string GetLogString(object[] parameters = null, object value = null)
        {
            string result = string.Empty;
            try
            {
                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                    {
                        if (parameter != null && !(parameter is Stream))
                            result += this.GetObjectAsJSON(parameter);
                    }
                }
                if (value != null)
                {
                    result += this.GetObjectAsJSON(value);
                }
            }
            catch (Exception e)
            {
                result += string.Format("Exception while logging the REST API parameters. Exception: {0}", e.Message);
            }

            return result;
        }

        private string GetObjectAsJSON(object ob)
        {
            // For the types listed below, the JSON is passed through
            // JsonHelper.RemovePasswordFromJson before it is logged.
            if (IsPasswordSensitiveObject(ob))
                return JsonHelper.RemovePasswordFromJson(ob.ToJSON()) + Environment.NewLine;
            return ob.ToJSON() + Environment.NewLine;
        }

        private bool IsPasswordSensitiveObject(object ob)
        {
            // The List<Product> test matches only that list type; other collections of Product
            // objects are serialized unchanged.
            if (ob is CreateProduct || ob is UpdateProduct || ob is ConnectionCredentials
                 || ob is AddProduct || ob is PluginCommon.Dashboard || ob is NotifyProduct
                 || ob is Product || ob is List<Product>)
            {
                return true;
            }
            return false;
        }
    }
}
