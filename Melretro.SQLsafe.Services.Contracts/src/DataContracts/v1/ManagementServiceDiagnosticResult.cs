/*
 * Lists the outcomes of a diagnostic check on the management service and its repository. The data
 * contract serializes each value by its member name.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public enum ManagementServiceDiagnosticResult
    {
        [EnumMember]
        Successfull,

        [EnumMember]
        ManagementServiceInaccessible,

        [EnumMember]
        RepositoryDatabaseDoesNotExist,

        [EnumMember]
        RepositoryDatabaseIsObsolete,

        [EnumMember]
        RepositoryConnectionFailed
    }
}
