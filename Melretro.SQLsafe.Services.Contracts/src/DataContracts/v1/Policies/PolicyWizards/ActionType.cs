/*
 * The ways a policy can act, with explicit integer values starting at zero.
 */
namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards
{
    public enum ActionType
    {
        SqlAgent = 0,
        SqlSafeBackupAgent = 1,
        MonitotOnly = 2
    }
}
