using System;
using System.IO;
using System.Reflection;

namespace Melretro.SQLsafe.Common.Helpers
{
    internal static class ResourceHelper
    {
        /// <summary>
        /// Gets the embedded resource from the given assembly from the given resource name.
        /// </summary>
        /// <param name="assembly">The source assembly.</param>
        /// <param name="resourceName">Name of the resource.</param>
        /// <exception cref="System.ApplicationException">The embedded resource was not found: {ResourceName}</exception>
        // all of this is necessary to read the content of an embedded resource
        public static string GetEmbeddedResource(Assembly assembly, string resourceName)
        {
            // The stream is null rather than an exception when no resource has that exact name,
            // which must include the default namespace and folder path.
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new ApplicationException("The embedded resource was not found: " + resourceName);
                // Read failures are wrapped so the resource name appears in the message, with the
                // original exception kept as the inner one.
                try
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to read embedded resource " + resourceName, ex);
                }
            }
        }
    }
}
