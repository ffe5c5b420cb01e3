using System;
using System.IO;
using System.Reflection;

namespace Melretro.CoreServices.Common
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Reads an embedded text resource; resourceName is the full manifest name.
        /// </summary>
        /// <exception cref="System.ApplicationException">The embedded resource was not found: {ResourceName}</exception>
        public static string GetEmbededResource(Assembly assembly, string resourceName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new ApplicationException("The embedded resource was not found: " + resourceName);
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
