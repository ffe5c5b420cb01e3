/*
 * Declares the JSON-over-HTTP operations that act on backup actions: running an action again,
 * verifying it, cancelling it or moving its progress by id, building and submitting backup models,
 * and checking folders, encryption choices and scripts before a backup runs. Each member pairs
 * OperationContract with a WebInvoke route, so the host maps the path after the service base
 * address to the method and reads and writes JSON. GetDefaultBackupModel and
 * StartBackupWithDifferentOptions return a RestBackupModel, the same type that StartBackup and
 * GetScript accept, so a client can fetch a model, change it and pass it back.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IBackupActions
    {
        /// <summary>
        /// No BodyStyle is set, so the default Bare style applies and the POST body is just the
        /// JSON number for actionId, for example 42, not an object.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "BackupAgain", Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void BackupAgain(int actionId);

        /// <summary>
        /// WrappedRequest makes the body one JSON object keyed by parameter name, such as
        /// {"actionId":42,"encryptionPassword":"x"}. The empty-string default only applies to
        /// callers that invoke the interface directly in C#.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "Verify", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void Verify(int actionId, string encryptionPassword = "");

        /// <summary>
        /// With the Bare body the id is a single JSON string, so it is sent quoted, such as "42",
        /// unlike the int ids that the other actions take.
        /// </summary>
        [WebInvoke(UriTemplate = "CancelOperation", Method = "POST",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void CancelOperation(string actionIdInt);

        /// <summary>
        /// Both values travel wrapped in one JSON object, {"actionId":..,"status":..}, because a
        /// Bare body cannot carry two parameters.
        /// </summary>
        [WebInvoke(UriTemplate = "SetProgressTo", Method = "POST",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void SetProgressTo(int actionId, int status);

        [WebInvoke(UriTemplate = "StartBackupWithDifferentOptions", Method = "POST", BodyStyle=WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        RestBackupModel StartBackupWithDifferentOptions(int actionId);

        /// <summary>
        /// On this GET, instanceId comes from the query string as text. The Bare style only shapes
        /// the response, which is the model object itself with no wrapper.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetDefaultBackupModel?instanceId={instanceId}", Method = "GET", BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RestBackupModel GetDefaultBackupModel(string instanceId);

        [WebInvoke(UriTemplate = "StartBackup", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void StartBackup(RestBackupModel backupModel);

        [WebInvoke(UriTemplate = "CheckFolderExists", Method = "POST", RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json, BodyStyle=WebMessageBodyStyle.Bare)]
        [OperationContract]
        Dictionary<string, int> CheckFolderExists(FileValidationModel model);

        /// <summary>
        /// Only the request side is wrapped, and a GET has no body, so the list comes back as a
        /// plain JSON array of numbers.
        /// </summary>
        [WebInvoke(UriTemplate = "GetEncryptionList?instanceId={instanceId}", Method = "GET",RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json,BodyStyle=WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        List<int> GetEncryptionList(string instanceId);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetEncryptionListForNative?instanceId={instanceId}", Method = "GET",RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json,BodyStyle=WebMessageBodyStyle.WrappedRequest)]
        List<int> GetEncryptionListForNative(string instanceId);

        /// <summary>
        /// Takes the same model shape as StartBackup, so a client can send a model here before
        /// submitting it.
        /// </summary>
        [WebInvoke(UriTemplate = "GetScript", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        ScriptStorage GetScript(RestBackupModel backupModel);
    }
}
