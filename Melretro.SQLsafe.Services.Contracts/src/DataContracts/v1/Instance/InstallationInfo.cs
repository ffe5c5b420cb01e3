/*
 * Carries an install target id and whether an existing installation should be overridden.
 * XpsInstallationInfo adds no members of its own.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance
{
    [DataContract]
    public class InstallationInfo
    {
        [DataMember]
        public bool OverrideIfExist { get; set; }

        [DataMember]
        public int Id { get; set; }
    }

    [DataContract]
    public class XpsInstallationInfo : InstallationInfo
    {
    }
}
