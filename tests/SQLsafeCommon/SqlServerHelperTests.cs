/*
 * Tests for SqlServerHelper name handling, connection string building and SqlServerVersion parsing
 * and support checks. Every assertion compares an exact output string or comparison result, so
 * formatting changes in the helpers show up here directly.
 */
using Melretro.SQLsafe.Common;
using Melretro.SQLsafe.Common.Helpers;
using Melretro.SQLsafe.Common.SqlServer;
using Xunit;

namespace Melretro.Tests.SQLsafeCommon
{
    public class SqlServerHelperTests
    {
        [Fact]
        public void Names_AreSplitNormalizedAndParsed()
        {
            // Host and instance are split at the backslash, and the spaces around each part are
            // trimmed. A name with no backslash gives an empty instance.
            Assert.Equal("SRV", SqlServerHelper.GetHostName(" SRV \\INST"));
            Assert.Equal("INST", SqlServerHelper.GetInstanceName("SRV\\ INST "));
            Assert.Equal("", SqlServerHelper.GetInstanceName("SRV"));
            // The local aliases "(local)" and "localhost" are replaced by the given machine name,
            // keeping any instance suffix.
            Assert.Equal("BOX\\INST", SqlServerHelper.NormalizeSqlServerInstanceName("(local)\\INST", "BOX"));
            Assert.Equal("BOX", SqlServerHelper.NormalizeSqlServerInstanceName("localhost", "BOX"));
            // Brackets are removed, "]]" becomes "]", and a dot inside brackets stays part of the
            // name instead of splitting it.
            Assert.Equal(new[] { "db", "dbo", "a]b.c" }, SqlServerHelper.ParseSqlObjectName("[db].dbo.[a]]b.c]"));
            Assert.Equal("srv,1433", SqlServerHelper.RemoveProtocolPrefix("TCP:srv,1433"));
            // The database name is bracketed with its "]" doubled before the USE statement is put
            // in front of the script.
            Assert.Equal("USE [a]]b]; SELECT 1", SqlServerHelper.PrependUse("a]b", "SELECT 1"));
        }

        [Fact]
        public void BuildConnectionString_FollowsSecurityModel()
        {
            var login = new SqlServerConnectionInfo(new SqlServerDatabaseInfo("BULKTESTING-SRV\\I", "d'b"),
                new SqlServerAuthToken("sa", "p'w", SqlServerSecurityModel.User)) { ApplicationName = "app", Pooled = false, ConnectionTimeout = 5 };
            // Each value is wrapped in single quotes with inner quotes doubled ('d''b', 'p''w').
            // With pooling off, no Max Pool Size entry is written.
            Assert.Equal("Data Source = 'SRV\\I';Database = 'd''b';User ID = 'sa';Password = 'p''w';Application Name = 'app';Pooling = 'False';Connection Timeout = '5';",
                SqlServerHelper.BuildConnectionString(login));

            // Integrated security (the model SqlServerVersion.TryRead(server) uses) must ask for SSPI.
            var integrated = new SqlServerConnectionInfo(new SqlServerDatabaseInfo("SRV", " "),
                new SqlServerAuthToken("", "", SqlServerSecurityModel.Integrated)) { ApplicationName = "app", MaxPoolSize = 7, ConnectionTimeout = 5 };
            // The whitespace-only database and the empty credentials produce no Database, User ID
            // or Password keys. Max Pool Size is written without quotes, and pooling defaults to
            // True.
            Assert.Equal("Data Source = 'SRV';Integrated Security = 'SSPI';Application Name = 'app';Pooling = 'True';Max Pool Size = 7;Connection Timeout = '5';",
                SqlServerHelper.BuildConnectionString(integrated));
        }

        [Fact]
        public void SqlServerVersion_ParsesComparesAndChecksSupport()
        {
            SqlServerVersion r2 = SqlServerVersion.FromVersion("10.50.2500.0");
            // ToString adds the product name and service pack to the raw version number. The
            // comparison operators put 10.50 between the 2008 and 2012 constants.
            Assert.Equal("SQL Server 2008 R2 SP1 (10.50.2500.0)", r2.ToString());
            Assert.True(r2 > SqlServerVersion.SQL2008 && r2 < SqlServerVersion.SQL2012);
            Assert.Equal("SQL Server 2005 SP2 (9.0.3042.0)", SqlServerVersion.ToDisplayVersion("9.0.3042.0"));
            // Text that cannot be parsed returns the shared Unknown instance itself, not a copy.
            Assert.Same(SqlServerVersion.Unknown, SqlServerVersion.FromVersion("not a version"));

            Assert.True(SqlServerVersion.IsFeatureSupported(ProductFeature.Any, r2));
            Assert.False(SqlServerVersion.IsFeatureSupported(ProductFeature.RepositoryDatabase, SqlServerVersion.SQL2000SP3));
            string message;
            // Version 6.5 is rejected, with the reason returned through message.
            Assert.False(SqlServerHelper.IsSqlServerSupported(SqlServerVersion.FromVersion("6.5.0.0"), out message));
            Assert.True(SqlServerHelper.IsSqlServerSupported(r2, out message));
        }
    }
}
