/*
 * Whether a refresh is ready or still pending.
 */
namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.ObjectLevelRecovery
{
    public enum RefreshStatus
    {
        Ready = 0,
        Pending = 1
    }
}
