using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards;
using System.Runtime.Serialization;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies
{
    /// <summary>
    /// File location of a backup policy together with its schedule.
    /// </summary>
    [DataContract]
    public class BuckupPolicyFileLocationInfo
    {
        /// <summary>
        /// Starts with an empty Schedule so a freshly created object never exposes a null schedule.
        /// A deserialized instance gets whatever the message holds, because DataContractSerializer
        /// does not run this constructor.
        /// </summary>
        public BuckupPolicyFileLocationInfo()
        {
            this.Scedule = new Schedule();
        }
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        [DataMember]
        public string Location { get; set; }
        [DataMember]
        public string BeckupPolicyName { get; set; }
        [DataMember]
        public Schedule Scedule { get; set; }
        /// <summary>
        /// Gets or sets the schedule id
        /// </summary>
        [DataMember]
        public int ScheduleId { get; set; }
    }
}
