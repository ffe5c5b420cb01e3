/*
 * Stores a named filter string saved by a user for a page.
 */
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    [DataContract]
    public class FilteredView
    {
        [DataMember]
        public string PageName { get; set; }

        [DataMember]
        public string ViewName { get; set; }

        [DataMember]
        public string Filter { get; set; }

        [DataMember]
        public long UserId { get; set; }
    }
}
