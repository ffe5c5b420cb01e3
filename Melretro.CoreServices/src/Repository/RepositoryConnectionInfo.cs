namespace Melretro.CoreServices.Repository
{
    /// <summary>
    /// Where the repository database is and how to log in to it: a SQL login when UserName is set,
    /// integrated security otherwise.
    /// </summary>
    public class RepositoryConnectionInfo
    {
        public string Host { get; set; }
        public string Database { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
