using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    /// <summary>
    /// Identifies a saved filtered view by user, page and view name, without the filter text.
    /// </summary>
    [DataContract]
    public class FilteredViewSimple
    {
        [DataMember]
        public long UserId { get; set; }

        [DataMember]
        public string PageName { get; set; }

        [DataMember]
        public string ViewName { get; set; }
    }
}
