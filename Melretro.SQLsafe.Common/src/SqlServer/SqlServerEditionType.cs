namespace Melretro.SQLsafe.Common.SqlServer
{
    /// <summary>
    /// SQL Server editions/product levels
    /// </summary>
    public enum SqlServerEditionType
    {
        /// <summary>
        /// Unknown edition.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Desktop edition - SQL Server 2000 (MSDE) or 2005 Desktop Engine (Express)
        /// </summary>
        Desktop = 1,
        /// <summary>
        /// Standard Edition
        /// </summary>
        Standard = 2,
        /// <summary>
        /// Enterprise Edition
        /// </summary>
        Enterprise = 3,
        /// <summary>
        /// Express Edition
        /// </summary>
        Express = 4,
        /// <summary>
        /// SQL Azure
        /// </summary>
        Azure = 5
    }
}
