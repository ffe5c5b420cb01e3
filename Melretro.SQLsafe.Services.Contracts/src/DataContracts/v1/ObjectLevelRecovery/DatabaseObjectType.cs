/*
 * Kinds of database objects, from schemas to constraints, each pinned to an explicit integer
 * value.
 */
namespace Melretro.SQLsafe.Services.Contracts.DataContracts.v1.ObjectLevelRecovery
{
    public enum DatabaseObjectType
    {
        Schema = 0,
        UserDefinedType = 1,
        XmlCollection = 2,
        Table = 3,
        Function = 4,
        View = 5,
        StoredProcedure = 6,
        Constraint = 7
    }
}
