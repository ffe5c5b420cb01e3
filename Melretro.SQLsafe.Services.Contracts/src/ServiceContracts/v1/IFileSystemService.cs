/*
 * Declares the JSON-over-HTTP operations for browsing directories and files, testing access to
 * files or directories, counting files and mapping a server id to an instance id. The local
 * browsing routes take the root path in the query string. The remote and test routes POST an
 * object body. GetFileCount mixes both, taking ids and the pattern from the query and one value
 * from a wrapped body.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.FileSystem;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IFileSystemService
    {
        /// <summary>
        /// root must be URL-encoded in the query, because path characters such as backslashes or
        /// spaces would otherwise break the URI.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetDirectoryList?root={root}", Method = "GET", RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        List<FileSystemEntry> GetDirectoryList(string root);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetFileList?root={root}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<FileSystemEntry> GetFileList(string root);

        /// <summary>
        /// TestAccessToFiles and TestAccessToDirectory share FileTestRequest and return a JSON
        /// array of ServerFileAccessValidationResult.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "TestAccessToFiles", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<ServerFileAccessValidationResult> TestAccessToFiles(FileTestRequest request);

        [OperationContract]
        [WebInvoke(UriTemplate = "TestAccessToDirectory", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<ServerFileAccessValidationResult> TestAccessToDirectory(FileTestRequest request);

        /// <summary>
        /// The request is a FileSystemEntry sent as the bare body. The null default applies only to
        /// direct C# callers.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetRemoteDirectoryList", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<FileSystemEntry> GetRemoteDirectoryList(FileSystemEntry request = null);

        /// <summary>
        /// Every argument is a query value. The C# parameter order differs from the template order,
        /// which does not matter because the template binds by name.
        /// </summary>
        [WebInvoke(UriTemplate = "GetRemoteDirectoryListForInstance?root={root}&searchPatter={searchPatter}&instanceId={instanceId}&userName={userName}&encryptedPassword={encryptedPassword}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        List<FileSystemEntry> GetRemoteDirectoryListForInstance(string root, int instanceId, string searchPatter, string userName, string encryptedPassword);

        /// <summary>
        /// instanceId and searchPatter bind from the query, so only masterPaths goes in the wrapped
        /// body, such as {"masterPaths":"x"}.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetFileCount?instanceId={instanceId}&searchPatter={searchPatter}", Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        int GetFileCount(int instanceId, string searchPatter, string masterPaths);

        /// <summary>
        /// Returns the matching instance id as a bare JSON number.
        /// </summary>
        [WebInvoke(UriTemplate = "GetInstanceIdForServerId?serverId={serverId}", Method = "GET", RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json,BodyStyle=WebMessageBodyStyle.WrappedRequest)]
        [OperationContract]
        int GetInstanceIdForServerId(int serverId);
    }
}
