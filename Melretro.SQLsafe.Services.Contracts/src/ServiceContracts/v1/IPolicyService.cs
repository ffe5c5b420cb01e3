/*
 * Declares a WCF contract for the policy pages and for the backup, restore and log shipping policy
 * wizards, exposed as JSON HTTP endpoints. Each wizard kind follows an open, create and edit
 * pattern. Open fetches a wizard model by integer id through GET, and Create and Edit take that
 * model in a POST body and return a Guid. The backup lookups read backup sets from the repository,
 * the file system or both. Every operation with more than one body parameter uses the wrapped body
 * style, and the Description texts are metadata that do not affect routing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards;
using Melretro.SQLsafe.Shared.Application.Policy;
using SqlSafeCoreServiceShared.Policies.Tasks;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IPolicyService
    {
        
        /// <summary>
        /// The order of attributes on these members does not matter; WCF reads OperationContract,
        /// WebInvoke and Description in any sequence.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetFilteredPolicyInformationForPolicesPage", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Return filtered policies for policy page")]
        IEnumerable<Policy> GetFilteredPolicyInformationForPolicesPage(PolicyFilter filter);

        /// <summary>
        /// The body is wrapped, so the JSON must be an object naming both parameters, e.g.
        /// {"policyName":"Nightly","openForEdit":true}. A bare style with two body parameters would
        /// make the service fail when it opens.
        /// </summary>
        [Description("Validate policy name. Is used in Backup, Restore, LogShipping policies wizards.")]
        [WebInvoke(UriTemplate = "ValidatePolicyName", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        ValidationResult ValidatePolicyName(string policyName, bool openForEdit);

        /// <summary>
        /// The body is a bare JSON array of Guid strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "IsBackupPolicyUsedByRestorePolicy", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Check if this policies is used by any restore policy. Is used before deleting backup policy.")]
        IEnumerable<PolicyUsageStatus> IsBackupPolicyUsedByRestorePolicy(Guid[] backupPolicyGuids);
        
        [OperationContract]
        [WebInvoke(UriTemplate = "GetLogShippingPolicyNameByPrimaryDatabase", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get log shipping policy name by primary database.")]
        string GetLogShippingPolicyNameByPrimaryDatabase(PrimaryDatabase database);

        /// <summary>
        /// This lookup takes the same PrimaryDatabase type as the primary-database lookup above, so
        /// both endpoints accept a body of the same shape.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetLogShippingPolicyNameBySecoundaryDatabase", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get log shipping policy name by secondary database.")]
        string GetLogShippingPolicyNameBySecoundaryDatabase(PrimaryDatabase database);

        /// <summary>
        /// Both placeholders are converted from the query string to int, so
        /// instanceId=3&amp;databaseId=17 binds 3 and 17. A non-numeric value fails conversion
        /// before the operation runs.
        /// </summary>
        [Description("Get backup policy locations for database.")]
        [WebInvoke(UriTemplate = "GetBackupPolicyLocationsForDatabase?instanceId={instanceId}&databaseId={databaseId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        IEnumerable<BackupPolicyLocation> GetBackupPolicyLocationsForDatabase(int instanceId, int databaseId);

        /// <summary>
        /// Clients call the path GetPolicyLocationByDatabaseId, not the method name. Here
        /// databaseId stays a string, unlike the int ids used elsewhere in this contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetPolicyLocationByDatabaseId?databaseId={databaseId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Check if policy path exist. And return backup policy location path, and information about scheduling")]
        IEnumerable<BuckupPolicyFileLocationInfo> ExistPolicyPath(string databaseId);

        /// <summary>
        /// The returned model is the same type that CreateLogShippingPolicy and
        /// EditLogShippingPolicy accept in their request bodies.
        /// </summary>
        [Description("Open LogShipping policy.")]
        [WebInvoke(UriTemplate = "OpenLogShippingPolicy?id={id}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        LogShippingPolicyWizardModel OpenLogShippingPolicy(int id);

        [Description("Create LogShipping policy.")]
        [OperationContract]
        [WebInvoke(UriTemplate = "CreateLogShippingPolicy", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid CreateLogShippingPolicy(LogShippingPolicyWizardModel restModel);
        
        [OperationContract]
        [WebInvoke(UriTemplate = "EditLogShippingPolicy", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Edit LogShipping policy.")]
        Guid EditLogShippingPolicy(LogShippingPolicyWizardModel restModel);

        /// <summary>
        /// GetBackupsFromRepository, GetBackupsFromFileSystem and GetBackups all return
        /// RestorableDatabaseBackupsetsResponse. The first is a GET keyed by an int databaseId, and
        /// the other two take request objects in a POST body.
        /// </summary>
        [OperationContract]
        [Description("Get backups from repository.")]
        [WebInvoke(UriTemplate = "GetBackupsFromRepository?databaseId={databaseId}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RestorableDatabaseBackupsetsResponse GetBackupsFromRepository(int databaseId);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetBackupsFromFileSystem", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get backups from repository.")]
        RestorableDatabaseBackupsetsResponse GetBackupsFromFileSystem(FileSystemBackupsRequest fileSystemBackupsRequest);

        [Description("Get backups from file system and repository.")]
        [WebInvoke(UriTemplate = "GetBackups", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        RestorableDatabaseBackupsetsResponse GetBackups(CombinedBackupRequest model);

        /// <summary>
        /// Clients must call the template path OpenBackupPolicys, which differs from the method
        /// name; the id is converted from the query string to int.
        /// </summary>
        [Description("Open backup policy.")]
        [OperationContract]
        [WebInvoke(UriTemplate = "OpenBackupPolicys?id={id}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BackupPolicyWizardModel OpenBackupPolicy(int id);

        [Description("Create backup policy.")]
        [OperationContract]
        [WebInvoke(UriTemplate = "CreateBackupPolicy", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid CreateBackupPolicy(BackupPolicyWizardModel restModel);

        /// <summary>
        /// This takes the same wizard model as CreateBackupPolicy and EditBackupPolicy but returns
        /// an array of strings rather than a Guid.
        /// </summary>
        [Description("Validate backup policy character limits exceeded.")]
        [OperationContract]
        [WebInvoke(UriTemplate = "ValidateBackupPolicyCharacterLimitsExceeded", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string[] ValidateBackupPolicyCharacterLimitsExceeded(BackupPolicyWizardModel restModel);

        [Description("Edit backup policy.")]
        [OperationContract]
        [WebInvoke(UriTemplate = "EditBackupPolicy", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid EditBackupPolicy(BackupPolicyWizardModel restModel);

        /// <summary>
        /// This takes no input and returns a model of the same type that OpenBackupPolicy returns
        /// and CreateBackupPolicy accepts.
        /// </summary>
        [OperationContract]
        [Description("Get default  backup policy.")]
        [WebInvoke(UriTemplate = "GetDefaultBackupModel", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BackupPolicyWizardModel GetDefaultBackupModel();

        [Description("Open restore policy.")]
        [OperationContract]
        [WebInvoke(UriTemplate = "OpenRestorePolicy?id={id}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RestorePolicyWizardModel OpenRestorePolicy(int id);

        [OperationContract]
        [WebInvoke(UriTemplate = "CreateRestorePolicy", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Create restore policy.")]
        Guid CreateRestorePolicy(RestorePolicyWizardModel model);

        [OperationContract]
        [WebInvoke(UriTemplate = "EditRestorePolicy", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Edit restore policy.")]
        Guid EditRestorePolicy(RestorePolicyWizardModel model);

        /// <summary>
        /// The guid placeholder is parsed from the query string into a Guid, so a malformed value
        /// fails before the operation runs.
        /// </summary>
        [OperationContract]
        [Description("Get backups from repository.")]
        [WebInvoke(UriTemplate = "GetStatuses?guid={guid}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<RestPolicyTaskStatus> GetStatuses(Guid guid);

       
        /// <summary>
        /// The body is wrapped, e.g. {"mainGuid":"...","taskGuids":["...","..."]}, and the void
        /// return leaves the response without content.
        /// </summary>
        [Description("Runs specified tasks again")]
        [OperationContract]
        [WebInvoke(UriTemplate = "RerunTasks", Method = "POST", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        void RerunTasks(Guid mainGuid, List<Guid> taskGuids);
    
        
        /// <summary>
        /// RunPolicy and EditPolicyStatus each take one bare body parameter and return nothing.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "RunPolicy", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void RunPolicy(RunPolicy policies);

        [WebInvoke(UriTemplate = "EditPolicyStatus", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void EditPolicyStatus(List<EditPolicy> policies);
        
        /// <summary>
        /// All three parameters come from the query string, with policyType converted to the
        /// PolicyType enum and deleteJobs to bool. The POST body therefore carries no parameter
        /// data despite the wrapped style.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "RemovePolicy?policyId={policyId}&policyType={policyType}&deleteJobs={deleteJobs}", Method = "POST", RequestFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        [Description("Remove policy by id.")]
        Guid RemovePolicy(int policyId, PolicyType policyType, bool deleteJobs);

       
    }
}
