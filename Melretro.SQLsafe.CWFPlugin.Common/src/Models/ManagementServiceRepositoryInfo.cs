/*
 * Describes the repository database on SQL Server and the Windows account used to reach it, with
 * defaults of instance (local), Windows security and a fixed database name. CanLogin tests the
 * account by impersonating it and opening an integrated-security connection to the instance, once
 * IsValid has passed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Melretro.SQLsafe.Common.Helpers;
using Melretro.SQLsafe.Shared;
using Melretro.SQLsafe.Shared.Service.Backup;

namespace Melretro.SQLsafe.CWFPlugin.Common.Models
{
    public class ManagementServiceRepositoryInfo
    {
        private string _sqlUsername;
        private string _currentVersion;
        public string CurrentVersion { get { return _currentVersion; } set { _currentVersion = value; } }
        public string DatabaseName { get; set; }
        public string DatabaseServerInstance { get; set; }
        public SecurityModel SecurityModel { get; set; }
        public string SqlPassword { get; set; }
        /// <summary>
        /// A leading .\ is replaced by the current user's domain name, so .\svc on domain CORP
        /// becomes CORP\svc; other values are kept, and null throws because StartsWith is called on
        /// it.
        /// </summary>
        public string SqlUsername { get { return _sqlUsername; } set { _sqlUsername = value.StartsWith(@".\") ? Environment.UserDomainName + value.Substring(1) : value; } }

        public ManagementServiceRepositoryInfo()
        {
            DatabaseServerInstance = "(local)";
            SecurityModel = SecurityModel.Windos;
            DatabaseName = "SQLsafeRepository";
        }

        public string Location
        {
            get
            {
                // Built from this machine's name and the registry REST port, not from the
                // repository instance.
                return string.Format("http://{0}:{1}{2}", Environment.MachineName, RegistrySettings.SqlSafeRestSerivePort, "/SqlSafeRestService");
            }
        }

        public bool CanLogin()
        {
            if (!IsValid())
                return false;

            // An empty instance falls back to ".", the local default instance; DatabaseName and
            // SecurityModel are not part of this connection string.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = string.IsNullOrEmpty(DatabaseServerInstance) ? @"." : DatabaseServerInstance,
                IntegratedSecurity = true,
            };

            var canLogin = false;
            WindowsImpersonationContext context = null;
            // Any failure, from impersonation or from opening the connection, leaves canLogin
            // false, and the finally block undoes the impersonation either way.
            try
            {
                context = AuthenticationHelper.ImpersonateRemoteUser(SqlUsername, SqlPassword);
                using (var conn = new SqlConnection(builder.ConnectionString))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                        canLogin = true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                AuthenticationHelper.UndoImpersonation(ref context);
            }
            return canLogin;
        }

        /// <summary>
        /// Validates not Empty
        /// </summary>
        public bool IsValid()
        {
            // False only when both the instance and the database name are null or empty.
            return (!string.IsNullOrEmpty(DatabaseServerInstance) || !string.IsNullOrEmpty(DatabaseName));
        }
    }
}
