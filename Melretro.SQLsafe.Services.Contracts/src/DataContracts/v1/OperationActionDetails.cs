/*
 * Holds the detail figures for one operation action: compressed and uncompressed sizes, ratio,
 * database size, storage options, backup set name and description, result text, file type and file
 * names. Unlike OperationAction, its size setters store values without rounding, and DatabaseSize
 * is not nullable.
 */
using Melretro.SQLsafe.Shared.Enums;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class OperationActionDetails
    {
        [DataMember]
        public double Compressed { get; set; }

        [DataMember]
        public double Uncompressed { get; set; }

        [DataMember]
        public double Ratio { get; set; }

        [DataMember]
        public double DatabaseSize { get; set; }

        [DataMember]
        public string StorageOptions { get; set; }

        [DataMember]
        public string BackupSetName { get; set; }

        [DataMember]
        public string BackupSetDescription { get; set; }

        [DataMember]
        public string ResultText { get; set; }

        [DataMember]
        public BackupFileType FileType { get; set; }

        [DataMember]
        public IEnumerable<string> FileNames { get; set; }

        /// <summary>
        /// Operation, OperationGuid and InstanceId have no DataMember attribute, so they are not
        /// serialized.
        /// </summary>
        public int Operation { get; set; }

        public System.Guid OperationGuid { get; set; }

        public int InstanceId { get; set; }
    }
}
