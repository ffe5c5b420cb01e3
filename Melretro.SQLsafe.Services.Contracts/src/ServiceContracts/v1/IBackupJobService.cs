/*
 * Declares one GET route that returns backup jobs by duration, paged with count and offset query
 * values that arrive as strings. The empty-string defaults apply only to callers that invoke the
 * interface directly in C#.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IBackupJobService
    {
        [WebInvoke(UriTemplate = "GetLongestRunningBackupJobs?count={count}&offset={offset}", Method = "GET", RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        IEnumerable<BackupJobByDuration> GetLongestRunningBackupJobs(string count = "", string offset = "");
    }
}
