namespace Melretro.SQLsafe.Common.Rest
{
    //===================================================================
    // Enum: DatabaseObjectType
    /// <summary>
    /// Enumerates SQL Objects that may be parsed from a/an Schema Collection/ASSEMBLY.
    /// </summary>
    public enum DatabaseObjectType
    {
        /// <summary>
        /// Database schema
        /// </summary>
        Schema,
        /// <summary>
        /// User-defined type
        /// </summary>
        UserDefinedType,
        /// <summary>
        /// XML Schema collection
        /// </summary>
        XmlCollection,
        /// <summary>
        /// Database table
        /// </summary>
        Table,
        /// <summary>
        /// Database function
        /// </summary>
        Function,
        /// <summary>
        /// Database view
        /// </summary>
        View,
        /// <summary>
        /// Stored Procedure
        /// </summary>
        StoredProcedure,
        /// <summary>
        /// Database constraint
        /// </summary>
        Constraint,
    }
}
