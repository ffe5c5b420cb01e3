namespace Melretro.SQLsafe.Shared
{
    /// <summary>
    /// A feature whose support depends on the SQL safe version that wrote a backup (see SQLsafeVersion).
    /// </summary>
    public enum ProductFeature
    {
        InstantRestore
    }
}
