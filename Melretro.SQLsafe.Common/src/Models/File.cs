/*
 * Holds one MasterPath string plus ChildPaths, which is typed as object and never checked.
 */
namespace Melretro.SQLsafe.Common.Models
{
    public class File
    {
        public string MasterPath { get; set; }
        public object ChildPaths { get; set; }
        
    }
}
