/*
 * Defines RestDatabaseFile for one database file and FullDatabaseInfo for a database with its
 * size, dates, state flags and file list. Property setters keep related values in step: TypeDesc
 * derives DatabaseFileType, and IsStandBy reads and writes the Standby flag inside DatabaseStatus.
 * Deserialization assigns through these setters, so the derived values are rebuilt on the
 * receiving side.
 */
using Melretro.SQLsafe.Shared;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melretro.SQLsafe.Common.Extensions;
using Melretro.SQLsafe.Common.SqlServer;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    [DataContract]
    public class RestDatabaseFile
    {
        private string _typeDesc;

        [DataMember]
        public int DatabaseId { get; set; }

        [DataMember]
        public int GroupId { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public double SizeInKb { get; set; }

        [DataMember]
        public string TypeDesc
        {
            get { return _typeDesc;}
            set
            {
                _typeDesc = value;
                // Matching is exact and case-sensitive: "ROWS" gives Data, "LOG" gives Log and
                // "FULLTEXT" gives FullText, while "rows", null or any other text leaves
                // DatabaseFileType as it was, which on a new object is the enum's zero value.
                switch (_typeDesc)
                {
                    case "ROWS":
                        DatabaseFileType = DatabaseFileType.Data;
                        break;
                    case "LOG":
                        DatabaseFileType = DatabaseFileType.Log;
                        break;
                    case "FULLTEXT":
                        DatabaseFileType = DatabaseFileType.FullText;
                        break;
                }
            }
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FileGroupName { get; set; }

        /// <summary>
        /// Has no DataMember, so it is never sent; a receiver gets it only through the TypeDesc
        /// setter.
        /// </summary>
        public DatabaseFileType DatabaseFileType { get; set; }
    }

    [DataContract]
    public class FullDatabaseInfo : DbInfoBase
    {
        [DataMember]
        public int RealDatabaseId { get; set; }
        [DataMember]
        public double Size { get; set; }
        [DataMember]
        public DateTime? CreateDate { get; set; }
        [DataMember]
        public DateTime? LastBackupDate { get; set; }
        [DataMember]
        public DatabaseStatus DatabaseStatus { get; set; }
        [DataMember]
        public bool IsStandBy
        {
            get { return DatabaseStatus.HasFlag(DatabaseStatus.Standby); }
            // Both IsStandBy and DatabaseStatus are serialized, so a receiver sets each in turn
            // and whichever setter runs last decides the Standby flag.
            set { DatabaseStatus = DatabaseStatus.SetFlugAs(DatabaseStatus.Standby, value); }
        }
        [DataMember]
        public bool IsReadOnly { get; set; }
        [DataMember]
        public bool SysDb { get; set; }
        [DataMember]
        public bool IsOffline { get; set; }
        [DataMember]
        public bool IsRecovering { get; set; }
        [DataMember]
        public bool IsLoading { get; set; }
        [DataMember]
        public string RecoveryMode { get; set; }
        [DataMember]
        public int UtcOffset { get; set; }
        [DataMember]
        public bool IsIncluded { get; set; }
        [DataMember]
        public IEnumerable<RestDatabaseFile> DatabaseFiles { get; set; }
    }
}
