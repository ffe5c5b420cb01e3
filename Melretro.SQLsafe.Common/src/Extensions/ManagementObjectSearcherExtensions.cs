using System;
using System.Management;

namespace Melretro.SQLsafe.Common.Extensions
{
    internal static class ManagementObjectSearcherExtensions
    {
        /// <summary>
        /// Runs the searcher's query, calls <paramref name="action"/> (if any) on each object found,
        /// disposes each object, the result collection and the searcher, and returns how many objects were found.
        /// </summary>
        public static int ForEachAndDispose(this ManagementObjectSearcher searcher, Action<ManagementObject> action = null)
        {
            int count = 0;
            using (searcher)
            using (ManagementObjectCollection results = searcher.Get())
            {
                foreach (ManagementObject result in results)
                {
                    using (result)
                    {
                        count++;
                        if (action != null)
                            action(result);
                    }
                }
            }
            return count;
        }
    }
}
