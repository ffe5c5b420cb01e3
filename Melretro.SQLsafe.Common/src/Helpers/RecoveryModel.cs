using System;


namespace Melretro.SQLsafe.Common.Helpers
{
    //===================================================================
    // Type: RecoveryModel
    /// <summary>
    /// Represents the recovery model for a SQL database.
    /// </summary>
    public enum RecoveryModel
    {
        /// <summary>
        /// Default behavior.
        /// </summary>
        Simple,

        /// <summary>
        /// Full recovery.
        /// </summary>
        Full,

        /// <summary>
        /// Mostly full recovery.
        /// </summary>
        BulkLogged
    }

}//END namespace Melretro.SQLsafe.Common.Helpers
