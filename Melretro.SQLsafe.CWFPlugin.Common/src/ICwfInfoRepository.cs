using Melretro.SQLsafe.CWFPlugin.Common.Models;

namespace Melretro.SQLsafe.CWFPlugin.Common
{
    /// <summary>
    /// Where the plugin keeps its dashboard registration details (used by CwfPluginInfoHelper).
    /// </summary>
    public interface ICwfInfoRepository
    {
        CwfPluginInfo GetCwfInfo();

        void SaveCwfInfo(CwfPluginInfo cwfPluginInfo);
    }
}
