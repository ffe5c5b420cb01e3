/*
 * Passes saving and reading of the plugin's CwfPluginInfo straight to the ICwfInfoRepository given
 * to the constructor, adding no checks or caching of its own.
 */
using Melretro.SQLsafe.CWFPlugin.Common.Models;

namespace Melretro.SQLsafe.CWFPlugin.Common
{
    public class CwfPluginInfoHelper
    {
        private readonly ICwfInfoRepository _repository;
        public CwfPluginInfoHelper(ICwfInfoRepository repository)
        {
            _repository = repository;
        }
        public void SaveCwfInfo(CwfPluginInfo cwfPluginInfo)
        {
            _repository.SaveCwfInfo(cwfPluginInfo);
        }

        public CwfPluginInfo GetSavedCwfInfo()
        {
            return _repository.GetCwfInfo();
        }
    } 
}
