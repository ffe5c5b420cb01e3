/*
 * Groups the plugin's saved settings; the constructor creates both nested objects with their
 * defaults, so ServerInfo and RepositoryInfo start non-null.
 */
namespace Melretro.SQLsafe.CWFPlugin.Common.Models
{
    public class CwfPluginInfo
    {
        public string Instance { get; set; }
        public int ProductId { get; set; }
        public CwfServerInfo ServerInfo { get; set; }
        public ManagementServiceRepositoryInfo RepositoryInfo { get; set; }

        public CwfPluginInfo()
        {
            ServerInfo = new CwfServerInfo();
            RepositoryInfo = new ManagementServiceRepositoryInfo();
        }
    }
}
