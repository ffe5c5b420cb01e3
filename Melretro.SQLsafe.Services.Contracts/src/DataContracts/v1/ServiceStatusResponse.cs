/*
 * Reports whether something can run, a version string, and a list of per-service statuses. Each
 * status carries a state, a message, a URL and an optional wrapped error.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Errors;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class ServiceStatusResponse
    {
        [DataMember]
        public bool? CanRun { get; set; }

        [DataMember]
        public string Version { get; set; }
        
        [DataMember]
        public List<ServiceStatus> ServiceStatuses { get; set; }
    }

    [DataContract]
    public class ServiceStatus
    {
        public ServiceStatus()
        {
        }

        /// <summary>
        /// Wraps the exception into Error so that it can travel as JSON; State, Message and Url
        /// stay at their defaults.
        /// </summary>
        public ServiceStatus(Exception exception) : this()
        {
            Error = new JsonExceptionWrapper(exception);
        }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public JsonExceptionWrapper Error { get; set; }
    }
}
