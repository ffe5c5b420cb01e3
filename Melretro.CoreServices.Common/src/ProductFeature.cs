using System;

namespace Melretro.CoreServices.Common
{
    /// <summary>
    /// This enumeration identifies specific functionality to check for
    /// with respect to a license
    /// </summary>
    [Serializable]
    public enum ProductFeature
    {
        /// <summary>
        /// Indicates any "functionality", used when you may want an expired license
        /// </summary>
        Any,
        /// <summary>
        /// The ability to create a database connection to a repository
        /// </summary>
        RepositoryDatabase
    }
}
