/*
 * Declares the JSON-over-HTTP operations for backup agents on servers: reading agent info and
 * properties, installing agents, running InstallXps, starting, stopping and restarting agents,
 * toggling instant restore and diagnosing agents. Operations that act on several servers take a
 * collection of integer ids in the body. Lookups for one server or instance pass the id in the
 * query string of a GET. Only SetInstantRestoreOnServers sets a BodyStyle, so in every other
 * operation the single body parameter is the whole JSON body.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Application.ManagementCommands;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.BackupAgent;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IBackupAgentService
    {
        /// <summary>
        /// The route GetBackupInfo differs from the method name. The filter object is the entire
        /// POST body.
        /// </summary>
        [WebInvoke(UriTemplate = "GetBackupInfo", Method = "POST", RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        IList<BackupAgentInfo> GetBackupAgentInfo(BackupAgentFilter filter);

        /// <summary>
        /// The parameter is named serverIds but carries AgentInstallationInfo entries, sent as a
        /// JSON array.
        /// </summary>
        [WebInvoke(UriTemplate = "InstallAgent", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void InstallAgent(List<AgentInstallationInfo> serverIds);

        /// <summary>
        /// The body is a bare JSON array of ids, such as [1,2,3], even though the parameter name is
        /// singular.
        /// </summary>
        [WebInvoke(UriTemplate = "RefreshInfo", Method = "POST",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void RefreshInfo(IEnumerable<int> serverId);

        [WebInvoke(UriTemplate = "InstallXps", Method = "POST",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void InstallXps(List<XpsInstallationInfo> installInfos);

        /// <summary>
        /// Here instanceId is an int, so a query value that is not a number fails conversion before
        /// the method runs. EnableFilterSubsystem takes the same query name as a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetInstantRestoreFeatureStatus?instanceId={instanceId}", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        InstantRestoreFeatureStatus GetInstantRestoreFeatureStatus(int instanceId);

        /// <summary>
        /// This GET returns nothing, and instanceId arrives as raw text rather than an int.
        /// </summary>
        [WebInvoke(UriTemplate = "EnableFilterSubsystem?instanceId={instanceId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void EnableFilterSubsystem(string instanceId);

        /// <summary>
        /// GetAgentProperties and SaveAgentProperties share BackupAgentProperties, so a client can
        /// read the object, change it and post it back.
        /// </summary>
        [WebInvoke(UriTemplate = "GetAgentProperties?serverId={serverId}", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        BackupAgentProperties GetAgentProperties(int serverId);

        [WebInvoke(UriTemplate = "SaveAgentProperties", Method = "POST",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void SaveAgentProperties(BackupAgentProperties props);

        /// <summary>
        /// Both values ride in one JSON object, such as {"enabled":true,"serversIds":[1,2]}.
        /// Wrapping is required because two parameters come from the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "SetInstantRestoreOnServers", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void SetInstantRestoreOnServers(bool enabled, IEnumerable<int> serversIds);

        /// <summary>
        /// StartBackupAgents, StopBackupAgents and RestartBackupAgents each take a bare JSON array
        /// of server ids as the whole body.
        /// </summary>
        [WebInvoke(UriTemplate = "StartBackupAgents", Method = "POST",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void StartBackupAgents(IEnumerable<int> serversIds);

        [OperationContract]
        [WebInvoke(UriTemplate = "StopBackupAgents", Method = "POST",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        void StopBackupAgents(IEnumerable<int> serversIds);

        [OperationContract]
        [WebInvoke(UriTemplate = "RestartBackupAgents", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void RestartBackupAgents(IEnumerable<int> serversIds);

        [Description("If BackupAgent is running - return true, otherwise - return false.")]
        [WebInvoke(UriTemplate = "CheckBackupAgentOnline?serverId={serverId}", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        bool CheckBackupAgentOnline(int serverId);

        /// <summary>
        /// Uses the same query shape as CheckBackupAgentOnline. The bool is written as a bare JSON
        /// true or false.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "CheckBackupAgentInstalled?serverId={serverId}", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        bool CheckBackupAgentInstalled(int serverId);

        /// <summary>
        /// The ids here are instance ids, not the server ids used by the start and stop routes.
        /// Results come back as a JSON array.
        /// </summary>
        [WebInvoke(UriTemplate = "DiagnoseBackupAgent", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        List<BackupAgentDiagnosisResult> DiagnoseBackupAgent(IEnumerable<int> instanceIds);
    }
}
