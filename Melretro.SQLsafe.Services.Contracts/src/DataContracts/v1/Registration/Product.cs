using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Registration
{
    /// <summary>
    /// One entry of Products. The snapshot uses no member of it.
    /// </summary>
    [DataContract]
    public class Product
    {
    }
}
