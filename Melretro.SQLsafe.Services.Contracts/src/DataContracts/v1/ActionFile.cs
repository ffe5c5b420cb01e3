/*
 * Names one file tied to an action. The one-argument constructor sets only FileName, so ActionId
 * stays zero until it is assigned.
 */
namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1
{
    public class ActionFile
    {
        public ActionFile()
        {
        }

        public ActionFile(string backupArchiveFilename)
        {
            FileName = backupArchiveFilename;
        }

        public int ActionId { get; set; }
        public string FileName { get; set; }
    }
}
