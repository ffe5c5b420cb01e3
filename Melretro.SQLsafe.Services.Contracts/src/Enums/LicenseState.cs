/*
 * License states; only NotInstalled is pinned to zero, and the rest count up from it.
 */
namespace Melretro.SQLsafe.Services.Contracts.Enums
{
    public enum LicenseState
    {
        NotInstalled = 0,
        Ok,
        Expired,
        UnknownProductType,
        ConsoleIsNotSupported,
        Invalid
    }
}
