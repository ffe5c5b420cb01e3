/*
 * Converts page and byte counts into megabytes or bytes, treating one page as 8 KB.
 */
using System;

namespace Melretro.SQLsafe.Common.Helpers
{
    internal static class MathHelper
    {
        public static double PageCountToMB(long count)
        {
            long kilobytes = count * 8;
            // Example: 256 pages give 2048 KB, which divides to 2.0 MB.
            return Math.Round(kilobytes / 1024d, 2);
        }

        public static double BytesToMB(long count)
        {
            return Math.Round(count/(1024.0*1024.0), 2);
        }

        public static long PageCountToBytes(long count)
        {
            return count * 1024L * 8L;
        }
    }
}
