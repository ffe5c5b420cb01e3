/*
 * Unit tests run the logic in SQLsafe data contracts and request validators in memory, without a
 * service. They cover validation, password encryption round trips, translation of a Schedule into
 * SQL Server Agent schedule codes, flag-to-property mapping, string parsing and serialization. The
 * two schedule tests share one path through Update: it presets a PolicyJobScheduleInfo, has
 * PolicyOperationScheduleWrapper.UpdateJobScheduleInfo write into it and returns it for the
 * asserts. The other tests set properties on a contract and check the values it derives from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Text;
using Melretro.SQLsafe.Application.ManagementCommands;
using Melretro.SQLsafe.Application.ManagementConsole;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Backup;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.ObjectLevelRecovery;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Policies.PolicyWizards;
using Melretro.SQLsafe.Services.Contracts.RequestValidators;
using Melretro.SQLsafe.Shared.Application.Policy;
using Xunit;
using DayOfWeek = Melretro.SQLsafe.Shared.Application.Policy.DayOfWeek;

namespace Melretro.Tests.SQLsafeContracts
{
    /// <summary>The logic inside Melretro.SQLsafe.Services.Contracts's data contracts and request validators.</summary>
    public class ContractLogicTests
    {
        [Fact]
        public void FileTestRequestNeedsAtLeastOnePath()
        {
            // A null FilePaths and an empty array both fail with ArgumentException, and a single
            // path passes.
            Assert.Throws<ArgumentException>(() => new FileTestRequest().AssertIsValid());
            Assert.Throws<ArgumentException>(() => new FileTestRequest { FilePaths = new string[0] }.AssertIsValid());
            new FileTestRequest { FilePaths = new[] { @"C:\backups\db.safe" } }.AssertIsValid();
        }

        [Fact]
        public void FileTestRequestSendsPasswordEncryptedAndSplitsDomainUser()
        {
            var request = new FileTestRequest { User = @"CORP\bob", Password = "s3cret" };

            // Setting Password fills EncyptedPassword with something other than the plain text,
            // and Credentials decrypts it again. Credentials also splits the user at the
            // backslash, so "CORP\bob" gives domain "CORP" and user name "bob".
            Assert.False(string.IsNullOrEmpty(request.EncyptedPassword));
            Assert.NotEqual("s3cret", request.EncyptedPassword);
            var credentials = request.Credentials;
            Assert.Equal("CORP", credentials.Domain);
            Assert.Equal("bob", credentials.UserName);
            Assert.Equal("s3cret", credentials.Password);
        }

        [Fact]
        public void EncryptionPasswordsAreStoredEncryptedAndReadBackPlain()
        {
            var id = Guid.NewGuid();
            // Setting only the plain-text dictionary is enough for EncryptionPasswords to return
            // the plain value for that Guid.
            var plainOnly = new RestRestoreDatabase { EncryptionPasswordsPlainText = new Dictionary<Guid, string> { { id, "p" } } };
            Assert.Equal("p", plainOnly.EncryptionPasswords[id]);

            var database = new RestRestoreDatabase { EncryptionPasswords = new Dictionary<Guid, string> { { id, "key pass" } } };
            // Setting EncryptionPasswords stores an encrypted copy under the same Guid key, and
            // reading EncryptionPasswords decrypts it back.
            Assert.NotEqual("key pass", database.EncryptionPasswordsEncrypted[id]);
            Assert.Equal("key pass", database.EncryptionPasswords[id]);
        }

        /// <summary>
        /// ActiveEndDate is preset to 99991231, and the wrapper writes the schedule's values into
        /// this info object in place.
        /// </summary>
        private static PolicyJobScheduleInfo Update(Schedule schedule)
        {
            var info = new PolicyJobScheduleInfo { ActiveEndDate = 99991231 };
            new PolicyOperationScheduleWrapper(schedule).UpdateJobScheduleInfo(info);
            return info;
        }

        [Fact]
        public void WeeklyScheduleRepeatingInHoursBecomesAgentCodes()
        {
            var info = Update(new Schedule
            {
                ActiveStartDate = new DateTime(2024, 3, 5),
                HasEndDate = true,
                ActiveEndDate = new DateTime(2024, 12, 31),
                ScheduleOccurence = new ScheduleOccurence
                {
                    OccurrenceType = SqlJobScheduleOccurrenceType.Weekly,
                    Every = 2,
                    DaysOfWeek = DayOfWeek.Monday | DayOfWeek.Friday
                },
                ScheduleFrequency = new ScheduleFrequency
                {
                    OncePerDay = false,
                    TimesPerDay = 3,
                    TimesPerDayTimeframe = SqlJobScheduleDailyFrequencyTimeframe.Hours,
                    StartTime = new DateTime(2024, 3, 5, 8, 30, 0),
                    EndTime = new DateTime(2024, 3, 5, 17, 45, 10)
                }
            });

            // Dates become yyyyMMdd integers and times become HHmmss integers. 5 March 2024 gives
            // 20240305, 08:30:00 gives 83000 because an integer drops the leading zero, and
            // 17:45:10 gives 174510.
            Assert.Equal(20240305, info.ActiveStartDate);
            Assert.Equal(83000, info.ActiveStartTime);
            Assert.Equal(20241231, info.ActiveEndDate);
            Assert.Equal(174510, info.ActiveEndTime);
            // 8 is SQL Server Agent's weekly frequency type. The interval is a bit mask of days in
            // which Monday is 2 and Friday is 32, and Every = 2 becomes a recurrence factor of
            // every 2 weeks.
            Assert.Equal(8, info.Frequencytype);
            Assert.Equal(2 | 32, info.FrequencyInterval);
            Assert.Equal(2, info.FrequencyRecurrenceFactor);
            // Three runs per day in the Hours timeframe become subday interval 3 with subday type
            // 8, Agent's code for hours.
            Assert.Equal(3, info.FrequencySubdayInterval);
            Assert.Equal(8, info.FrequencySubdayType);
        }

        [Fact]
        public void RelativeMonthlyScheduleOncePerDayBecomesAgentCodes()
        {
            var info = Update(new Schedule
            {
                ActiveStartDate = new DateTime(2024, 1, 15),
                HasEndDate = false,
                ScheduleOccurence = new ScheduleOccurence
                {
                    OccurrenceType = SqlJobScheduleOccurrenceType.Monthly,
                    UseSameDayPerMonth = false,
                    Every = 3,
                    MonthlyOccurrenceOrdinal = (SqlJobScheduleMonthlyOccurrenceOrdinal)2,
                    MonthlyOccurrenceOrdinalType = (SqlJobScheduleMonthlyOccurrenceOrdinalType)1
                },
                ScheduleFrequency = new ScheduleFrequency { OncePerDay = true, StartTime = new DateTime(2024, 1, 15, 23, 0, 5) }
            });

            // With HasEndDate false, the expected end date is the preset 99991231, and no end time
            // is checked.
            Assert.Equal(20240115, info.ActiveStartDate);
            Assert.Equal(230005, info.ActiveStartTime);
            Assert.Equal(99991231, info.ActiveEndDate);
            // With UseSameDayPerMonth false, the occurrence becomes type 32, Agent's relative
            // monthly type, and Every = 3 becomes every 3 months. The ordinal value 2 comes out as
            // relative interval 4, the ordinal type 1 as interval 2, and OncePerDay as subday type
            // 1.
            Assert.Equal(32, info.Frequencytype);
            Assert.Equal(2, info.FrequencyInterval);
            Assert.Equal(3, info.FrequencyRecurrenceFactor);
            Assert.Equal(4, info.FrequencyRelativeInterval);
            Assert.Equal(1, info.FrequencySubdayType);
        }

        [Fact]
        public void DaysOfWeekTravelAsAListOfSingleDays()
        {
            var occurrence = new ScheduleOccurence { DaysOfWeek = DayOfWeek.Sunday | DayOfWeek.Wednesday };
            // The combined flags come back as one entry per set day, and assigning a list ORs the
            // days back into a single value.
            Assert.Equal(new[] { DayOfWeek.Sunday, DayOfWeek.Wednesday }, occurrence.SelectedDaysOfWeek.ToArray());

            occurrence.SelectedDaysOfWeek = new[] { DayOfWeek.Tuesday, DayOfWeek.Saturday };
            Assert.Equal(DayOfWeek.Tuesday | DayOfWeek.Saturday, occurrence.DaysOfWeek);
        }

        [Fact]
        public void StorageOptionsKeepOnlyKeyValuePairs()
        {
            // Entries are split on "|", and only those with exactly one "=" become pairs.
            // "bad=a=b" has two and "flag" has none, so both are dropped, while StorageOptions
            // still returns the raw string unchanged.
            var action = new ActionInfo { StorageOptions = "container=bk|account=acme|bad=a=b|flag" };

            Assert.Equal("container=bk|account=acme|bad=a=b|flag", action.StorageOptions);
            Assert.Equal(new Dictionary<string, string> { { "container", "bk" }, { "account", "acme" } }, action.StorageOptionsDictionary);

            // Read off the wire, where field initializers don't run.
            var read = (ActionInfo)new DataContractJsonSerializer(typeof(ActionInfo)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes("{\"StorageOptions\":\"container=bk\"}")));
            // The check passes on an object made without running its constructor, so the
            // dictionary does not depend on setup done at construction.
            Assert.Equal("bk", read.StorageOptionsDictionary["container"]);
        }

        [Fact]
        public void ObjectLevelRecoveryModelWithItsObjectsGoesThroughBinarySerialization()
        {
            // The model nests a DatabaseObjectsModel holding a list of objects, and
            // BinaryFormatter needs every type in that graph to be serializable.
            var model = new ObjectLevelRecoveryModel { DatabaseObjectsStepModel = new DatabaseObjectsModel
            {
                DatabaseName = "Sales", DatabaseObjects = new List<DatabaseObjectInformation> { new DatabaseObjectInformation { Id = 5, Name = "dbo.Orders" } }
            } };
            var stream = new MemoryStream();

            new BinaryFormatter().Serialize(stream, model);
            // The stream is rewound so that Deserialize reads from the start of what was just
            // written.
            stream.Position = 0;

            var copy = (ObjectLevelRecoveryModel)new BinaryFormatter().Deserialize(stream);
            Assert.Equal("dbo.Orders", copy.DatabaseObjectsStepModel.DatabaseObjects.Single().Name);
        }

        [Fact]
        public void RestoreOptionsMapToAndFromTheFlags()
        {
            // The boolean properties and RestoreOptions are two views of one flags value: setting
            // RestoreDatabaseLogins and KeepCdc yields exactly those two flags.
            var target = new RestoreTarget { RestoreDatabaseLogins = true, KeepCdc = true };
            Assert.Equal(RestorePolicyDatabaseOptions.RestoreDatabaseLogins | RestorePolicyDatabaseOptions.KeepChangeDataCapture, target.RestoreOptions);

            // Assigning the flags resets every boolean at once, so flags missing from the new
            // value, including the two set above, read false.
            target.RestoreOptions = RestorePolicyDatabaseOptions.IgnoreChecksumError | RestorePolicyDatabaseOptions.ForceDisconnection;
            Assert.True(target.IgnoreChecksumErrors);
            Assert.True(target.DisconnectUsers);
            Assert.False(target.RestoreDatabaseLogins);
            Assert.False(target.KeepCdc);
            Assert.False(target.PreserveReplication);
        }

        [Fact]
        public void InstantRestoreStatusCollectsReasonsFromEnabledBackupsOnly()
        {
            var database = new RestRestoreDatabase
            {
                RecoveryState = (RestorableDatabaseRecoveryState)1,
                Backups = new List<BackupInfo>
                {
                    new BackupInfo { Enabled = false, CrossbladeEnabled = false, BackupVersion = null },
                    new BackupInfo { Enabled = true, CrossbladeEnabled = false, BackupVersion = null }
                }
            };

            // The status ORs one flag per reason. The recovery state value 1 is expected to give
            // OneOfDatabasesInTroubledState, and the enabled backup, which is not
            // crossblade-enabled and has no BackupVersion, adds the other two.
            Assert.Equal(InstantRestoreFeatureStatus.OneOfDatabasesInTroubledState
                         | InstantRestoreFeatureStatus.CrossBladeNotConfigured
                         | InstantRestoreFeatureStatus.BackupVersionAtLeastSq212IsRequired,
                database.GetInstantRestoreFeatureStatus());
        }

        [Fact]
        public void BackupSetsAreNumberedInOrderWithTheirFiles()
        {
            var response = new RestorableDatabaseBackupsetsResponse
            {
                RestorableDatabaseBackupset = new List<RestorableDatabaseBackupsetInfo>
                {
                    new RestorableDatabaseBackupsetInfo { DatabaseName = "db", ActionId = 7, Filenames = new[] { "a.safe", "b.safe" } },
                    new RestorableDatabaseBackupsetInfo { DatabaseName = "db", ActionId = 8 }
                }
            };

            // Backups numbers the sets from 0 in list order and gives each file the ActionId of
            // its set, so a.safe and b.safe both get 7.
            var backups = response.Backups.ToList();
            Assert.Equal(new[] { 0, 1 }, backups.Select(b => b.Index));
            Assert.Equal(new[] { "a.safe", "b.safe" }, backups[0].Files.Select(f => f.FileName));
            Assert.All(backups[0].Files, f => Assert.Equal(7, f.ActionId));
            // A set without Filenames gets null Files, not an empty list.
            Assert.Null(backups[1].Files);
        }
    }
}
