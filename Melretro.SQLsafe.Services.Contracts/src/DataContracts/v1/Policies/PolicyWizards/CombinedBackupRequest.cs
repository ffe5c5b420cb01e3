/*
 * Bundles a database id, a file-system backup request and a list of selected indexes; without
 * DataContract attributes, it serializes through its public read/write properties.
 */
using System.Collections.Generic;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    public class CombinedBackupRequest
    {
        public int DatabaseId { get; set; }


        public FileSystemBackupsRequest FileSystemBackupsRequest { get; set; }

        public List<int> SelectedIndexes { get; set; }
    }
}
