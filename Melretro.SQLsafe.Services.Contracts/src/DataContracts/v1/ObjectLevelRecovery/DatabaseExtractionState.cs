/*
 * States of a database extraction: not yet ready, succeeded or failed.
 */
namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.ObjectLevelRecovery
{
    public enum DatabaseExtractionState
    {
        NotReady = 0,
        Success = 1,
        Failure = 2
    }
}
