/*
 * Describes one file of a database inside a backup: its filegroup, logical name, physical name and
 * type, plus the path the file should be restored to.
 */
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup
{
    public class DatabaseFileInfo
    {
        public DatabaseFileInfo()
        {
        }

        public DatabaseFileInfo(string fileGroupName, string logicalFilename, string physicalFilename, DatabaseFileType fileType)
        {
            FileGroupName = fileGroupName;
            LogicalFilename = logicalFilename;
            PhysicalFilename = physicalFilename;
            // The restore target starts out equal to the original physical path. It differs only
            // when a caller reassigns it. The parameterless constructor leaves both paths null.
            PhysicalFilenameRestoreAs = physicalFilename;
            FileType = fileType;
        }

        public int ActionId { get; set; }
        public string PhysicalFilename { get; set; }
        public string PhysicalFilenameRestoreAs { get; set; }
        public string FileGroupName { get; set; }
        public string LogicalFilename { get; set; }
        public DatabaseFileType FileType { get; set; }
    }
}
