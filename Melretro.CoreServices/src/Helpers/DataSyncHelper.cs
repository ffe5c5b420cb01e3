/*
 * Declares a class whose only member is a static logger named DataSyncHelper.
 */
using Melretro.CoreServices.Repository;
using Melretro.CoreServices.Repository.Helpers;

namespace Melretro.CoreServices.Helpers
{
    public class DataSyncHelper
    {
        private static readonly TracerX.Logger LogX = TracerX.Logger.GetLogger("DataSyncHelper");
    }
}
