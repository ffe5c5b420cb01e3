/*
 * Integration tests for RepositoryHelper run against a live SQL Server database that the
 * StandInRepository fixture connects RepositoryManager to, through xUnit's IClassFixture. Every
 * name a test stores is made unique with StandInRepository.Unique, so rows left by earlier runs or
 * by other tests in the shared database don't collide. The assertions therefore filter by those
 * names or by the ids the helpers return. Register fills every CreateProduct field a registration
 * needs, so a test chooses only the name, the version and the instance. GroomRepositoryTests sits
 * in a collection that xUnit does not run alongside the other tests.
 */
using System;
using System.Linq;
using System.Threading;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Helpers;
using Melretro.CoreServices.Repository;
using PluginCommon;
using Xunit;

namespace Melretro.Tests.Repository
{
    /// <summary>
    /// Points RepositoryManager at the SQL Server stand-in (stubs/SqlServer/start.sh, port SQLSERVER_STANDIN_PORT,
    /// default 14330) with its SQL login, as the service does with SqlSaEnabled.
    /// </summary>
    public class StandInRepository
    {
        /// <summary>
        /// xUnit builds this fixture once for each test class that names it, before that class's
        /// tests run. The Constants and RepositoryManager state it sets is static, so every class
        /// sees the values last written.
        /// </summary>
        public StandInRepository()
        {
            // The SQL login settings are written before RepositoryManager.Initialize is called, so
            // they are in place when it runs.
            Constants.SqlSaEnabled = true;
            Constants.SqlSaUsername = "sa";
            Constants.SqlSaPassword = "StandIn#Passw0rd";
            string port = Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_PORT") ?? "14330";
            // The token cancels after 30 seconds, which bounds how long Initialize may wait; the
            // using block disposes the source as soon as Initialize returns.
            using (var wait = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                RepositoryManager.Initialize("127.0.0.1," + port, "MelretroCWFRepository", wait.Token, true);
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, and the first 10 are kept.
        /// Unique("Prod") gives "Prod" followed by 10 hex characters, a name very unlikely to exist
        /// already in the shared database.
        /// </summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// URLs and file names are derived from the name, e.g. name "X" gives RestURL "/X", WebURL
        /// "/web/X" and JarFile "X.jar". The returned product carries the Id that tests pass to
        /// later calls.
        /// </summary>
        public static Product Register(string name, string version, string instanceName = null)
        {
            return RepositoryHelper.CreateProduct(new CreateProduct
            {
                Name = name, ShortName = name, Version = version, InstanceName = instanceName, RegisteringUser = "tests",
                RegistrationDateTime = DateTime.UtcNow, Location = "localhost", Status = "Active", RestURL = "/" + name,
                WebURL = "/web/" + name, JarFile = name + ".jar", Description = "d", DefaultPage = "index.html",
                RestFile = "rest.dll", ProductServicesHost = "localhost", ProductServicesPort = 9000, MinCwfVersion = "1.0"
            });
        }
    }

    /// <summary>
    /// Each test creates its own product, role and user rows under unique names, so the tests can
    /// share the fixture's database in any order.
    /// </summary>
    public class RepositoryHelperTests : IClassFixture<StandInRepository>
    {
        [Fact]
        public void CreateProduct_StoresTheProductAndReadsItBack()
        {
            string name = StandInRepository.Unique("Prod");
            // Not redirectable and without a jar file: registered as not loadable.
            var created = RepositoryHelper.CreateProduct(new CreateProduct
            {
                Name = name, ShortName = "P", Version = "1.0", RegisteringUser = @"dom\admin", RegistrationDateTime = DateTime.UtcNow, Location = "srv",
                ConnectionUser = @"dom\svc", ConnectionPassword = "secret", WebURL = "/web", RestURL = "/rest",
                ProductServicesHost = "srv", ProductServicesPort = 5166, IsTaggable = 1, MinCwfVersion = "2.0"
            });

            // Reading back by id checks what was stored rather than the object that CreateProduct
            // returned.
            var read = RepositoryHelper.GetProduct(created.Id);
            Assert.Equal(name, read.Name);
            Assert.Equal(5166, read.ProductServicesPort);
            // IsTaggable was given as the integer 1 and reads back as true.
            Assert.True(read.IsTaggable);
            Assert.False(read.IsLoadable);
            // The password is stored encrypted: QuickDecrypt recovers "secret", while the stored
            // value differs from it.
            Assert.Equal("secret", EncryptionHelper.QuickDecrypt(read.ConnectionPassword));
            Assert.NotEqual("secret", read.ConnectionPassword);
            // The first GetProducts argument decides whether this not-loadable product is listed:
            // with true it is left out, and with false it is the single match.
            Assert.Empty(RepositoryHelper.GetProducts(true, null, name));
            Assert.Single(RepositoryHelper.GetProducts(false, null, name));
        }

        [Fact]
        public void GetProduct_ByNameInstanceAndVersion_PicksTheMatchingRegistration()
        {
            string name = StandInRepository.Unique("Multi");
            // The two registrations share a name but differ in version and in instance.
            var v1 = StandInRepository.Register(name, "1.0", "INST1");
            var v2 = StandInRepository.Register(name, "2.0", "INST2");

            // A lookup by version alone finds v2. A lookup by "inst1" in lower case finds v1, so
            // instance matching here ignores case.
            Assert.Equal(v2.Id, RepositoryHelper.GetProduct(name, null, "2.0").Id);
            Assert.Equal(v1.Id, RepositoryHelper.GetProduct(name, "inst1").Id);
            // An instance and a version taken from different registrations match neither
            // registration, so the lookup gives null.
            Assert.Null(RepositoryHelper.GetProduct(name, "INST1", "2.0"));
            // A null version counts every version of the name, and a version that was never
            // registered counts 0.
            Assert.Equal(2, RepositoryHelper.GetCountOfProductsByNameAndVersion(name, null));
            Assert.Equal(1, RepositoryHelper.GetCountOfProductsByNameAndVersion(name, "1.0"));
            Assert.Equal(0, RepositoryHelper.GetCountOfProductsByNameAndVersion(name, "3.0"));
        }

        [Fact]
        public void CreateUser_AndAssignPermission_GivesTheUserTheRole()
        {
            var product = StandInRepository.Register(StandInRepository.Unique("Perm"), "1.0");
            var role = RepositoryHelper.CreateRole(new Roles { new Role { RoleName = "Reader" } }, product.Id).Single();
            // The account has upper-case letters, so the check below shows that CreateUser stores
            // it in lower case.
            string account = StandInRepository.Unique(@"DOM\User");

            var user = RepositoryHelper.CreateUser(new CreateUser { Account = account, DisplayName = "A user" });
            RepositoryHelper.AssignPermission(new Permission { UserID = user.Id, ProductID = product.Id, RoleID = role.RoleID });

            Assert.Equal(account.ToLower(), user.Account);
            Assert.True(user.IsEnabled);
            // The lookup uses the original mixed-case account and still finds the user stored in
            // lower case.
            var permission = RepositoryHelper.GetUser(account).Permissions.Single();
            Assert.Equal("Reader", permission.RoleName);
            Assert.Equal(product.Name, permission.ProductName);
        }

        [Fact]
        public void AddUsersToProduct_GivesEachAccountItsRole_WithMarkupCharactersAsGiven()
        {
            var product = StandInRepository.Register(StandInRepository.Unique("AddUsers"), "1.0");
            RepositoryHelper.CreateRole(new Roles { new Role { RoleName = "R&D <lab>" } }, product.Id);
            // The role name and the account contain &, < and >, which must come through
            // AddUsersToProduct unchanged.
            string account = StandInRepository.Unique(@"DOM\R&D <lab>");

            // MigrateUser pairs a User with the name of the role to grant on this product.
            RepositoryHelper.AddUsersToProduct(product.Id, new MigrateUsers { new MigrateUser(new User(account, "U", true)) { RoleName = "R&D <lab>" } }, false);

            var permission = RepositoryHelper.GetUser(account).Permissions.Single();
            Assert.Equal("R&D <lab>", permission.RoleName);
            Assert.Equal(product.Name, permission.ProductName);
        }

        [Fact]
        public void CreateUser_ForAnExistingAccount_ReturnsThatUser()
        {
            string account = StandInRepository.Unique(@"dom\twice");
            var first = RepositoryHelper.CreateUser(new CreateUser { Account = account });

            // The upper-cased account returns the first user's id, and GetUsers holds one row for
            // it, so accounts compare without regard to case.
            var second = RepositoryHelper.CreateUser(new CreateUser { Account = account.ToUpper() });

            Assert.Equal(first.Id, second.Id);
            Assert.Single(RepositoryHelper.GetUsers(), u => u.Account == account);
        }

        [Fact]
        public void RevokePermission_RemovesOnlyThatPermission()
        {
            var product = StandInRepository.Register(StandInRepository.Unique("Revoke"), "1.0");
            var roles = RepositoryHelper.CreateRole(new Roles { new Role { RoleName = "Reader" }, new Role { RoleName = "Writer" } }, product.Id);
            var user = RepositoryHelper.CreateUser(new CreateUser { Account = StandInRepository.Unique(@"dom\rev") });
            // Both roles are granted, so the revoke below has a second permission that it must
            // leave in place.
            foreach (var role in roles)
                RepositoryHelper.AssignPermission(new Permission { UserID = user.Id, ProductID = product.Id, RoleID = role.RoleID });
            var reader = RepositoryHelper.GetUser(user.Id).Permissions.Single(p => p.RoleName == "Reader");

            // RevokePermission takes the permission's own id, not the role id.
            RepositoryHelper.RevokePermission(reader.Id);

            Assert.Equal("Writer", RepositoryHelper.GetUser(user.Id).Permissions.Single().RoleName);
        }

        [Fact]
        public void GetRoles_OfAProduct_ReturnsOnlyItsRoles()
        {
            var mine = StandInRepository.Register(StandInRepository.Unique("RolesA"), "1.0");
            var other = StandInRepository.Register(StandInRepository.Unique("RolesB"), "1.0");
            // Each product gets one differently named role, so any role leaking from one product
            // into the other would show up.
            RepositoryHelper.CreateRole(new Roles { new Role { RoleName = "Operator" } }, mine.Id);
            RepositoryHelper.CreateRole(new Roles { new Role { RoleName = "Auditor" } }, other.Id);

            var roles = RepositoryHelper.GetRoles(mine.Id);

            Assert.Equal("Operator", Assert.Single(roles).RoleName);
            Assert.Equal(mine.Id, roles[0].ProductID);
            // GetRoles with no product id lists the roles of every product, including the other
            // product's.
            Assert.Contains(RepositoryHelper.GetRoles(), r => r.ProductID == other.Id && r.RoleName == "Auditor");
        }
    }

    /// <summary>
    /// xUnit runs the tests in a collection marked with DisableParallelization on their own, never
    /// at the same time as tests in other collections.
    /// </summary>
    [CollectionDefinition("Grooming", DisableParallelization = true)]
    public class GroomingCollection { }

    /// <summary>
    /// Grooming deletes every stale unmanaged instance, so it runs apart from the other tests.
    /// </summary>
    [Collection("Grooming")]
    public class GroomRepositoryTests : IClassFixture<StandInRepository>
    {
        [Fact]
        public void GroomRepository_DeletesOnlyStaleUnmanagedInstances()
        {
            string action;
            // UtcLastSeen is a string: the first instance is given an ISO 8601 time far in the
            // past, and the second the current UTC time in round-trip "o" format. The action out
            // value is not checked.
            var stale = RepositoryHelper.CreateInstance(new CreateInstance { Name = StandInRepository.Unique("OLD"), UtcLastSeen = "2000-01-01T00:00:00Z" }, out action);
            var recent = RepositoryHelper.CreateInstance(new CreateInstance { Name = StandInRepository.Unique("NEW"), UtcLastSeen = DateTime.UtcNow.ToString("o") }, out action);

            // GroomRepository takes no cutoff, so the test relies only on a time in 2000 being
            // stale and the current time being recent.
            RepositoryHelper.GroomRepository();

            Assert.Null(RepositoryHelper.GetInstance(stale.Id));
            Assert.NotNull(RepositoryHelper.GetInstance(recent.Id));
        }
    }
}
