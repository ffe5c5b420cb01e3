using System;
using System.Collections.Generic;
using Melretro.SQLsafe.Shared.Service.Filter;

namespace Melretro.SQLsafe.Shared.Service.Backup
{
    /// <summary>
    /// State of one virtual database mount, as VirtualDbRestoreStatus reports it.
    /// </summary>
    public class MountOperationConfig
    {
        public Guid OperationGuid { get; set; }

        public MountStatusCode MountStatusCode { get; set; }

        /// <summary>
        /// The error that stopped the mount, null when there was none.
        /// </summary>
        public Exception MountException { get; set; }

        public string DatabaseName { get; set; }

        public string Description { get; set; }

        public List<IMediaSetInfo> MediaSets { get; set; }
    }
}
