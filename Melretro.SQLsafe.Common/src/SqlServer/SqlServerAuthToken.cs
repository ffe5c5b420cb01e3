namespace Melretro.SQLsafe.Common.SqlServer
{
    /// <summary>
    /// How to log on to SQL Server: the security model and, for <see cref="SqlServerSecurityModel.User"/>
    /// the SQL login (for <see cref="SqlServerSecurityModel.IntegratedWindowsImpersonation"/> the Windows account).
    /// </summary>
    public class SqlServerAuthToken
    {
        public SqlServerAuthToken(string user, string password, SqlServerSecurityModel securityModel)
        {
            SqlUsername = user;
            SqlPassword = password;
            SecurityModel = securityModel;
        }

        public string SqlUsername { get; private set; }
        public string SqlPassword { get; private set; }
        public SqlServerSecurityModel SecurityModel { get; private set; }
    }
}
