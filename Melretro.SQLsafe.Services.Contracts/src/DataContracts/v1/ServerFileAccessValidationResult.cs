/*
 * Groups FileAccessValidationResult entries under one server name. The only constructor requires
 * the server and starts FilesStatus as an empty list, so callers can add entries without a null
 * check.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class ServerFileAccessValidationResult
    {
        public ServerFileAccessValidationResult(string server)
        {
            Server = server;
            FilesStatus = new List<FileAccessValidationResult>();
        }

        #region Properties
        [DataMember]
        public string Server { get; set; }
        [DataMember]
        public List<FileAccessValidationResult> FilesStatus { get; set; }
        #endregion
    }
}
