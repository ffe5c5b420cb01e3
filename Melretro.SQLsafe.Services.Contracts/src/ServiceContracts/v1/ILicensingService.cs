/*
 * Declares a WCF contract for license queries and license-key changes over JSON HTTP, covering a
 * centralized key and multi-instance keys. The GET operations take no body. The POST operations
 * read their parameters from the JSON request body, and the two that take more than one parameter
 * wrap them in a named object.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface ILicensingService
    {
        [WebInvoke(UriTemplate = "GetCentralizedLicenseInfo", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        CentralizedLicenseInfo GetCentralizedLicenseInfo();
        
        [WebInvoke(UriTemplate = "GetMultiInstanceLicenseInfo", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        IEnumerable<MultiInstanceLicenseInfo> GetMultiInstanceLicenseInfo();

        [WebInvoke(UriTemplate = "GetLicenseMode", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        int GetLicenseMode();

        /// <summary>
        /// WrappedRequest is required because two parameters come from the body, so the JSON must
        /// be an object keyed by parameter name, e.g.
        /// {"instanceIds":[1,2],"autoLicenseBackupOperations":true}. Switching to the bare style
        /// would make the service fail when it opens.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateCentralizedLicenseInstance", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool UpdateCentralizedLicenseInstance(IEnumerable<int> instanceIds, bool autoLicenseBackupOperations);

        /// <summary>
        /// With a bare body and a string parameter, the request body is a JSON string literal such
        /// as "KEY", not an object.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "ValidateCentralizedLicenseKey", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string ValidateCentralizedLicenseKey(string licenseKey);

        /// <summary>
        /// WCF's DataContractJsonSerializer reads a Dictionary&lt;string,string&gt; as an array of
        /// {"Key":...,"Value":...} objects, not as a plain JSON object with named members.
        /// </summary>
        [WebInvoke(UriTemplate = "ValidateMultiInstanceLicenseKey", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        string ValidateMultiInstanceLicenseKey(Dictionary<string, string> licenseKeys);

        /// <summary>
        /// Unlike the POST validators, this operation carries the license key in the query string,
        /// so the caller has to URL-encode it.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetLicenseToken?licenseKey={licenseKey}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        LicenseToken GetLicenseToken(string licenseKey);

        [WebInvoke(UriTemplate = "AddCentralizedLicenseKey", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        bool AddCentralizedLicenseKey(string licenseKey);

        /// <summary>
        /// This is wrapped for the same reason as UpdateCentralizedLicenseInstance: the body object
        /// must name licenseKeys, given as a Key/Value array, and switchToCentralized.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "AddMultiInstanceLicenseKey", Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool AddMultiInstanceLicenseKey(Dictionary<string, string> licenseKeys, bool switchToCentralized);

        [WebInvoke(UriTemplate = "DeleteCentralizedLicenseKey", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        string DeleteCentralizedLicenseKey(string licenseKey);

        /// <summary>
        /// The body is a bare JSON number, and the void return leaves the response without content.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "DeleteMultiInstanceLicenseKey", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteMultiInstanceLicenseKey(int licenseId);

    }
}
