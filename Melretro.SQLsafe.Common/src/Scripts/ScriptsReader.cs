using Melretro.SQLsafe.Common.Helpers;

namespace Melretro.SQLsafe.Common.Scripts
{
    /// <summary>
    /// Reads the T-SQL scripts embedded in this assembly from Scripts/&lt;name&gt;.sql.
    /// </summary>
    internal static class ScriptsReader
    {
        public static string GetScript(string name)
        {
            return ResourceHelper.GetEmbeddedResource(typeof(ScriptsReader).Assembly, typeof(ScriptsReader).Namespace + "." + name + ".sql");
        }
    }
}
