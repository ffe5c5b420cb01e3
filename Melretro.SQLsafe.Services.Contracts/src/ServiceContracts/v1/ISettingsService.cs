/*
 * Declares the WCF REST contract for reading and writing application settings. It covers the
 * repository database, basic, backup, email notification, policy data location, backup agent
 * deployment, cloud bucket, Azure Blob and VDB settings. Most groups pair a parameterless GET with
 * a POST that takes the same settings type as its body. Separate Test or Check operations take a
 * settings object and return a bool or a string. Only CheckCloudSettings sets a body style; every
 * other POST with a single parameter sends that parameter as the whole JSON body.
 */
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Settings;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface ISettingsService
    {
        /// <summary>
        /// Takes no input and returns the current repository database settings object.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetRepositoryDatabaseSettings", Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        RepositoryDatabaseSettings GetRepositoryDatabaseSettings();

        /// <summary>
        /// Unlike the other Update operations, this one returns a bool, so callers can read success
        /// from the reply.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateRepositoryDatabaseSettings", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        bool UpdateRepositoryDatabaseSettings(RepositoryDatabaseSettings settings);

        /// <summary>
        /// Takes the same RepositoryDatabaseSettings shape as the update but answers with a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "TestRepositoryConnection", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        bool TestRepositoryConnection(RepositoryDatabaseSettings settings);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetBasicApplicationSettings", Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        BasicApplicationSettings GetBasicApplicationSettings();

        /// <summary>
        /// Writes the same type that GetBasicApplicationSettings returns. The reply carries no
        /// value.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateBasicApplicationSettings", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateBasicApplicationSettings(BasicApplicationSettings settings);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetBackupApplicationSettings", Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        BackupApplicationSettings GetBackupApplicationSettings();

        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateBackupApplicationSettings", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateBackupApplicationSettings(BackupApplicationSettings settings);

        /// <summary>
        /// Returns the computer name as a single JSON string.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetManagementServiceComputerName", Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        string GetManagementServiceComputerName();

        /// <summary>
        /// The computerName is the bare body, so it must be sent as a quoted JSON string, e.g.
        /// "SRV01". The reply is a RepositoryDatabaseSettings object, not the echoed name.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateManagementServiceComputerName", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        RepositoryDatabaseSettings UpdateManagementServiceComputerName(string computerName);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetEmailNotificationApplicationSettings", Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        EmailNotificationApplicationSettings GetEmailNotificationApplicationSettings();

        /// <summary>
        /// Takes the same email settings type as the update and returns a string instead of a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "TestEmailNotificationSettings", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        string TestEmailNotificationSettings(EmailNotificationApplicationSettings settings);

        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateEmailNotificationApplicationSettings", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateEmailNotificationApplicationSettings(EmailNotificationApplicationSettings settings);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetPolicyDataLocation", Method = "GET",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        string GetPolicyDataLocation();

        /// <summary>
        /// The path is bound from the query string. The result is a list of strings, which may be
        /// empty.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "CheckPolicyDataLocation?path={path}", Method = "GET",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        List<string> CheckPolicyDataLocation(string path);

        /// <summary>
        /// This is a POST, but its only input is the query-string path, so the request body can be
        /// empty.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "SavePolicyDataLocation?path={path}", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void SavePolicyDataLocation(string path);

        /// <summary>
        /// Takes the path from the query string like SavePolicyDataLocation but returns a list of
        /// strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "CreatePolicyDataLocation?path={path}", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        List<string> CreatePolicyDataLocation(string path);

        /// <summary>
        /// The deployment settings use BackupAgentDeploymentRestModel rather than a Settings type,
        /// and the same model comes back from GetBackupAgentDeploymentSettings.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "SaveBackupAgentDeploymentSettings", Method = "POST",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        void SaveBackupAgentDeploymentSettings(BackupAgentDeploymentRestModel settings);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetBackupAgentDeploymentSettings", Method = "GET",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json)]
        BackupAgentDeploymentRestModel GetBackupAgentDeploymentSettings();

        /// <summary>
        /// The route is the template text UpdateCloudSetings, not the method name, so clients must
        /// post to that exact spelling.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateCloudSetings", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateCloudSettings(CloudApplicationSettings applicationSettings);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetCloudSettings", Method = "GET",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        CloudApplicationSettings GetCloudSettings();        

        /// <summary>
        /// Takes no input and returns the region names as a list of strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetCloudRegions", Method = "GET",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        List<string> GetCloudRegions();

        /// <summary>
        /// WrappedRequest is required because two parameters share the body. The JSON must be an
        /// object with properties named fileName and settings.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "CheckCloudSettings", Method = "POST",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json,
           BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        string CheckCloudSettings(string fileName, CloudApplicationSettings settings);

        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateAzureBlobSettings", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateAzureBlobSettings(AzureBlobApplicationSettings applicationSettings);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetAzureBlobSettings", Method = "GET",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        AzureBlobApplicationSettings GetAzureBlobSettings();

        /// <summary>
        /// Azure counterpart of CheckCloudSettings. It takes only the settings object as a bare
        /// body, with no file name.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "CheckAzureBlobSettings", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        string CheckAzureBlobSettings(AzureBlobApplicationSettings settings);

        /// <summary>
        /// GET and POST share the template VdbApplicationSettings, so the HTTP method alone decides
        /// whether settings are read or written.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "VdbApplicationSettings", Method = "GET",
           RequestFormat = WebMessageFormat.Json,
           ResponseFormat = WebMessageFormat.Json)]
        VdbApplicationSettings GetVdbApplicationSettings();

        [OperationContract]
        [WebInvoke(UriTemplate = "VdbApplicationSettings", Method = "POST",
            RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        void UpdateVdbApplicationSettings(VdbApplicationSettings settings);
    }
}
