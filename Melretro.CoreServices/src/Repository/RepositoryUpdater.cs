namespace Melretro.CoreServices.Repository
{
    /// <summary>
    /// Marks the assembly that carries the repository's update scripts as embedded resources
    /// (Scripts/*.sql), which CoreInitializationHelper runs against the repository at start.
    /// </summary>
    public static class RepositoryUpdater
    {
    }
}
