namespace Melretro.SQLsafe.Shared.Service.Backup
{
    /// <summary>
    /// How an account signs in. Windos (sic) is the name the code uses.
    /// </summary>
    public enum SecurityModel
    {
        Windos
    }
}
