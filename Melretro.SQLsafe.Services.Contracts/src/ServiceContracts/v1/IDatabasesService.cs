/*
 * Declares the JSON-over-HTTP operations for listing databases, ranking them by size, backup size
 * or alert count, and changing a database's recovery model. The three ranking routes share one GET
 * shape, with count and offset taken from the query string as strings. The listing and change
 * operations POST a single filter or request object as the bare body.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IDatabasesService
    {
        /// <summary>
        /// Using POST rather than GET lets the page filter travel as a JSON body object instead of
        /// as query values.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "GetDatabases", Method = "POST",BodyStyle=WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<DetailedDatabaseInfo> GetDatabases(DatabasePageFilter filter);

        /// <summary>
        /// count and offset stay strings so the query values bind directly. Their empty-string
        /// defaults only reach callers that invoke the interface in C#.
        /// </summary>
        [WebInvoke(UriTemplate = "GetBigestDatabasesBySize?count={count}&offset={offset}", Method ="GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        IEnumerable<DatabaseBySize> GetBigestDatabasesBySize(string count = "", string offset = "");

        [OperationContract]
        [WebInvoke(UriTemplate = "GetBigestDatabasesByBackupSize?count={count}&offset={offset}", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<BackupJobByBackupSize> GetBigestDatabasesByBackupSize(string count = "", string offset = "");

        [OperationContract]
        [WebInvoke(UriTemplate = "GetInstanceDatabases?instanceId={instanceId}", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<FullDatabaseInfo> GetInstanceDatabases(string instanceId);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetDatabasesByAlertCount?count={count}&offset={offset}", Method ="GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<DatabaseByAlerts> GetDatabasesByAlertCount(string count="",string offset = "");

        /// <summary>
        /// The request object is the whole body with no wrapper, and the operation returns no
        /// content.
        /// </summary>
        [WebInvoke(UriTemplate = "SetDatabaseRecoveryModel", Method ="POST",BodyStyle=WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        void SetDatabaseRecoveryModel(ChangeRecoveryModelRequest request);
    }
}
