namespace Melretro.SQLsafe.Shared.Service.Backup
{
    /// <summary>
    /// Kind of a database file, from SQL Server's type_desc ROWS, LOG and FULLTEXT (RestDatabaseFile.TypeDesc).
    /// </summary>
    public enum DatabaseFileType
    {
        Data,
        Log,
        FullText
    }
}
