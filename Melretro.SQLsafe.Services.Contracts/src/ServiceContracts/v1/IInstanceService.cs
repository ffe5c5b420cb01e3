/*
 * Declares a WCF contract that exposes instance-management operations as JSON HTTP endpoints. Each
 * operation's URL is its UriTemplate, relative to the address the hosting endpoint binds. The read
 * operations use GET, with any parameters taken from the query string. AddServers,
 * CheckSqlServerCredentials, GetFilteredInstances and DeleteInstance use POST and read their
 * single parameter from the JSON request body.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IInstanceService
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "GetManagedInstances", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<ManagedInstance> GetManagedInstances();

        [WebInvoke(UriTemplate = "GetManagedInstancesForVirtualRestore", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        IEnumerable<ManagedInstance> GetManagedInstancesForVirtualRestore();

        [OperationContract]
        [WebInvoke(UriTemplate = "GetAvailableInstances", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<string> GetAvailableInstances();

        [WebInvoke(UriTemplate = "CheckSqlServerCredentials", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        int CheckSqlServerCredentials(DiscoveredInstance instanceToCheck);

        /// <summary>
        /// The instanceId placeholder binds by name to the string parameter, so GET
        /// CheckServerState?instanceId=7 passes "7" unparsed; GetInstanceById below binds its id
        /// the same way.
        /// </summary>
        [WebInvoke(UriTemplate = "CheckServerState?instanceId={instanceId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        IEnumerable<string> CheckServerState(string instanceId);

        /// <summary>
        /// The default bare body style allows only one body parameter, so the request body here is
        /// a plain JSON array of instances rather than an object wrapping it.
        /// </summary>
        [WebInvoke(UriTemplate = "AddServers", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        bool AddServers(IEnumerable<DiscoveredInstance> instancesToAdd);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetInstanceById?instanceId={instanceId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DiscoveredInstance GetInstanceById(string instanceId);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetFilteredInstances", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<ManagedInstance> GetFilteredInstances(InstanceFilter source);

        /// <summary>
        /// The body is a bare JSON array of integers such as [3,8]; the space inside List
        /// &lt;int&gt; has no effect on the type.
        /// </summary>
        [WebInvoke(UriTemplate = "DeleteInstance", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        string DeleteInstance(List <int> instances);

    }
}
