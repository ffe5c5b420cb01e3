namespace Melretro.SQLsafe.Common
{
    //===================================================================
    // Type: ProductFeature
    /// <summary>
    /// Enumeration of sqlsafe compatability levels
    /// </summary>
    public enum ProductFeature
    {
        /// <summary>
        /// Any version, no particular release version
        /// </summary>
        Any,
        /// <summary>
        /// Repository database
        /// </summary>
        RepositoryDatabase,
    }

}//END namespace Melretro.SQLsafe.Common
