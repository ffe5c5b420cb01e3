/*
 * Declares the WCF REST contract for restore work: replaying an earlier restore action, building
 * and submitting restore models, generating scripts, and listing backups on disk, in cloud buckets
 * or in Azure containers. Backups can be listed in two ways. GetBackups and GetBackupsFromFolder
 * answer in one call. RunGetBackupsTask and RunGetBackupsFromFolderTask instead return a Guid,
 * which TryGetBackups and CancelGetBackupsTask then take. GET operations read their inputs from
 * the query string, so flags such as isRemoteInstance and fileonly arrive as strings, not
 * booleans.
 */
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings;
using Melretro.SQLsafe.Services.Contracts.TasksManagement;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IRestoreActions
    {

        /// <summary>
        /// WrappedRequest makes the JSON body an object whose property names are the parameter
        /// names, spelling of encriptionPassword included. Renaming either parameter therefore
        /// changes what clients must send.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "RestoreAgain", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        void RestoreAgain(int actionId, string encriptionPassword);

        /// <summary>
        /// Bare body style means the request body is the plain JSON number of the action, e.g. 42,
        /// not an object that wraps it.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "StartRestoreWithDifferentOptions", Method = "POST"
                  , BodyStyle = WebMessageBodyStyle.Bare
                  , RequestFormat = WebMessageFormat.Json
                  , ResponseFormat = WebMessageFormat.Json)]
        RestRestoreModel StartRestoreWithDifferentOptions(int actionId);

        /// <summary>
        /// Same wire shape as StartRestoreWithDifferentOptions: a bare action id in, a
        /// RestRestoreModel out.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "StartVirtualRestoreWithDifferentOptions", Method = "POST"
                  , BodyStyle = WebMessageBodyStyle.Bare
                  , RequestFormat = WebMessageFormat.Json
                  , ResponseFormat = WebMessageFormat.Json)]
        RestRestoreModel StartVirtualRestoreWithDifferentOptions(int actionId);

        /// <summary>
        /// instanceId is bound from the query string as a string, unlike the int instanceId of the
        /// folder operations below.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetDefaultRestoreModel?instanceId={instanceId}", Method = "GET"
                  , BodyStyle = WebMessageBodyStyle.Bare
                  , RequestFormat = WebMessageFormat.Json
                  , ResponseFormat = WebMessageFormat.Json)]
        RestRestoreModel GetDefaultRestoreModel(string instanceId);

        /// <summary>
        /// The body is the RestRestoreModel JSON object itself. The response carries no value.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "StartRestore", Method = "POST"
                  , BodyStyle = WebMessageBodyStyle.Bare
                  , RequestFormat = WebMessageFormat.Json
                  , ResponseFormat = WebMessageFormat.Json)]
        void StartRestore(RestRestoreModel restoreModel);

        /// <summary>
        /// Takes the same bare RestRestoreModel body as StartRestore but returns a ScriptStorage
        /// instead of nothing.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GenerateScripts", Method = "POST"
                  , BodyStyle = WebMessageBodyStyle.Bare
                  , RequestFormat = WebMessageFormat.Json
                  , ResponseFormat = WebMessageFormat.Json)]
        ScriptStorage GenerateScripts(RestRestoreModel restoreModel);

        /// <summary>
        /// All five inputs are bound from the query string as strings, so isRemoteInstance must be
        /// parsed from text such as "true".
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetBackupFilesInfo?instanceId={instanceId}&masterPath={masterPath}&isRemoteInstance={isRemoteInstance}&userName={userName}&encryptedPassword={encryptedPassword}"
                  , Method = "GET"
                  , RequestFormat = WebMessageFormat.Json
                  , ResponseFormat = WebMessageFormat.Json
                  , BodyStyle = WebMessageBodyStyle.Bare)]
        List<string> GetBackupFilesInfo(string instanceId, string masterPath, string isRemoteInstance, string userName, string encryptedPassword);

        /// <summary>
        /// No BodyStyle is given, so the WebInvoke default of Bare applies and the BackupSourceInfo
        /// object is the whole body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetBackups", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<BackupInfo> GetBackups(BackupSourceInfo source);

        /// <summary>
        /// The "false" default fills in only for C# callers that compile against this interface and
        /// omit the argument. Over HTTP, isForOlr comes from the query string like the other two.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        [WebInvoke(UriTemplate = "GetRestorableDatabases?instanceId={instanceId}&fileonly={fileonly}&isForOlr={isForOlr}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<DbInfoBase> GetRestorableDatabases(string instanceId, string fileonly, string isForOlr = "false");

        /// <summary>
        /// The bucket settings object is the bare body, and the result is a list of strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetFilesFromBucket", Method = "POST"
                  , BodyStyle = WebMessageBodyStyle.Bare
                  , RequestFormat = WebMessageFormat.Json
                  , ResponseFormat = WebMessageFormat.Json)]
        List<string> GetFilesFromBucket(CloudApplicationSettings cloudConfig);

        /// <summary>
        /// Azure counterpart of GetFilesFromBucket: the AzureBlobApplicationSettings object is the
        /// bare body, and the result is a list of strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetFilesFromAzureContainer", Method = "POST"
                  , BodyStyle = WebMessageBodyStyle.Bare
                  , RequestFormat = WebMessageFormat.Json
                  , ResponseFormat = WebMessageFormat.Json)]
        List<string> GetFilesFromAzureContainer(AzureBlobApplicationSettings azureConfig);

        /// <summary>
        /// Takes the same BackupSourceInfo body as GetBackups but returns a list of strings instead
        /// of BackupInfo records.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetStripedFilesInfo", Method = "POST"
                  , BodyStyle = WebMessageBodyStyle.Bare
                  , RequestFormat = WebMessageFormat.Json
                  , ResponseFormat = WebMessageFormat.Json)]
        List<string> GetStripedFilesInfo(BackupSourceInfo source);

        /// <summary>
        /// The returned Guid is the handle that TryGetBackups and CancelGetBackupsTask both take as
        /// their only input.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        [WebInvoke(UriTemplate = "RunGetBackupsTask", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        Guid RunGetBackupsTask(BackupSourceInfo source);

        /// <summary>
        /// The TaskResult wraps the same IEnumerable&lt;BackupInfo&gt; type that GetBackups returns
        /// directly, keyed by the Guid from a Run operation.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        [WebInvoke(UriTemplate = "TryGetBackups", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        TaskResult<IEnumerable<BackupInfo>> TryGetBackups(Guid guid);                       

        /// <summary>
        /// IsOneWay is false, so the caller still waits for the empty reply before going on.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        [WebInvoke(UriTemplate = "CancelGetBackupsTask", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void CancelGetBackupsTask(Guid guid);

        /// <summary>
        /// This POST mixes two sources. instanceId, userName and encryptedPassword come from the
        /// query string. masterPaths, the only parameter not in the template, is the bare JSON
        /// array body, e.g. ["D:\\Backups"]. Bare style allows only one body parameter.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        [WebInvoke(UriTemplate = "GetBackupsFromFolder?instanceId={instanceId}&userName={userName}&encryptedPassword={encryptedPassword}", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare)]
        IEnumerable<BackupInfo> GetBackupsFromFolder(int instanceId, List<string> masterPaths, string userName, string encryptedPassword);

        /// <summary>
        /// Takes the same inputs as GetBackupsFromFolder but returns a Guid, like
        /// RunGetBackupsTask, instead of the backup list.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        [WebInvoke(UriTemplate = "RunGetBackupsFromFolderTask?instanceId={instanceId}&userName={userName}&encryptedPassword={encryptedPassword}", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare)]
        Guid RunGetBackupsFromFolderTask(int instanceId, List<string> masterPaths, string userName, string encryptedPassword);
    }
}
