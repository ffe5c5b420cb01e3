using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace Melretro.CoreServices.Common.Diagnostics.Web
{
    [DataContract]
    public class JsonExceptionWrapper
    {
        [DataMember(Order = 1)]
        public string Message { get; set; }

        [DataMember(Order = 2)]
        public string Source { get; set; }

        [DataMember(Order = 3)]
        public string StackTrace { get; set; }

        [DataMember(Order = 4)]
        public JsonExceptionWrapper InnerException { get; set; }

        public JsonExceptionWrapper(Exception ex)
        {
            if (ex == null)
                return;

            Message = ex.Message;
#if DEBUG
            Source = ex.Source;
            StackTrace = ex.StackTrace;
            if (ex.InnerException != null)
            {
                InnerException = new JsonExceptionWrapper(ex.InnerException);
            }
#endif
        }
    }
}
