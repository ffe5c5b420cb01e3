using System;

namespace Melretro.CoreServices.Common.Helpers
{
    public static class ArgumentHelper
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given argument name when arg is null.
        /// </summary>
        public static void AssertNotNull<T>(T arg, string argName) where T : class
        {
            if (arg == null)
                throw new ArgumentNullException(argName);
        }
    }
}
