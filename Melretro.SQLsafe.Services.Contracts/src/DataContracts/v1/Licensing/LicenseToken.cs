/*
 * Describes one license key and its flags, dates, limit and validity. Every value is stored as
 * supplied. DaysToExpiration, IsExipred and IsValid are not derived here from ExpirationDate or
 * the other fields, so the sender must keep them consistent.
 */
using System;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing
{
    [DataContract]
    public class LicenseToken
    {
        [DataMember]
        public bool IsTrial { get; set; }

        [DataMember]
        public string LicenseKey { get; set; }

        [DataMember]
        public bool IsEnterprise { get; set; }

        [DataMember]
        public bool IsProduction { get; set; }

        [DataMember]
        public bool IsPermanent { get; set; }

        [DataMember]
        public DateTime? ExpirationDate { get; set; }

        [DataMember]
        public DateTime? CreatedDate { get; set; }

        [DataMember]
        public int Limit { get; set; }

        [DataMember]
        public bool IsUnlimited { get; set; }

        [DataMember]
        public int DaysToExpiration { get; set; }

        [DataMember]
        public bool IsExipred { get; set; }

        [DataMember]
        public bool IsValid { get; set; }
    }
}
