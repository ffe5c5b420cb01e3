/*
 * Names one backup file together with its data set number and stripe sequence number, as listed in
 * a VirtualDatabase.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.VirtualDatabase
{
    [DataContract]
    public class BackupFile
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public int DataSet { get; set; }

        [DataMember]
        public int StripeSeqNumber { get; set; }
    }
}
