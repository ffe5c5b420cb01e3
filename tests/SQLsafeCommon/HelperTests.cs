/*
 * Tests for the SQLsafe common helpers: argument guards, list set operations, SmartArray,
 * exception text, JSON, flag enums, e-mail password encryption and the identity cache. Each test
 * calls the static helpers or extension methods directly and asserts the exact results. The
 * identity cache test uses static shared state and removes its own entry before it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using Melretro.SQLsafe.Common.Extensions;
using Melretro.SQLsafe.Common.Helpers;
using Xunit;

namespace Melretro.Tests.SQLsafeCommon
{
    public class HelperTests
    {
        [Flags]
        private enum Days { None = 0, Mon = 1, Tue = 2, Wed = 4 }

        [DataContract]
        public class Item
        {
            [DataMember] public string Name { get; set; }
            [DataMember] public DateTime When { get; set; }
        }

        [Fact]
        public void ArgumentHelper_ClampsMatchesAndGuards()
        {
            Assert.Equal(3, ArgumentHelper.GetWithinRange(5, 10, 3));
            Assert.True(ArgumentHelper.AnyMatch("db2", "MQ", "DB2"));
            // Without the flag, "db2" matches "DB2". With true it must not, so the flag makes the
            // match case-sensitive.
            Assert.False(ArgumentHelper.AnyMatch("db2", true, "MQ", "DB2"));
            Assert.Equal("1, 2", ArgumentHelper.GetStringList(new[] { 1, 2 }, ", "));
            Days parsed;
            // The lowercase name "wed" must parse to Days.Wed.
            Assert.True(ArgumentHelper.TryParseEnum("wed", out parsed) && parsed == Days.Wed);
            Assert.Throws<ArgumentException>(() => ArgumentHelper.AssertNotNullOrEmpty("", "x"));
        }

        [Fact]
        public void ListHelper_SetOperationsAndSmartArray()
        {
            var a = new List<int> { 1, 2, 3 };
            var b = new List<int> { 3, 4 };
            // The results are compared in order. The union lists b's items first and then a's
            // extras (3, 4, 1, 2). The symmetric difference keeps a's leftovers (1, 2) before b's
            // (4).
            Assert.Equal(new[] { 3, 4, 1, 2 }, ListHelper.Union<int>(a, b));
            Assert.Equal(new[] { 3 }, ListHelper.Intersection<int>(a, b));
            Assert.Equal(new[] { 1, 2, 4 }, ListHelper.SymmetricDifference<int>(a, b));
            // The second list is checked against the first. {1, 3} lies inside a, but b's 4 does
            // not, so the next check fails.
            Assert.True(ListHelper.IsSubset<int>(a, new List<int> { 1, 3 }));
            Assert.False(ListHelper.IsSubset<int>(a, b));

            // Items are set out of order at indexes 5 and 1. Reading index 3, which was never set,
            // returns the default "-". Enumeration yields only the set items, in index order: "a"
            // then "e".
            var sparse = new SmartArray<string>("-") { [5] = "e", [1] = "a" };
            Assert.Equal("-", sparse[3]);
            Assert.Equal(new[] { "a", "e" }, sparse);
        }

        [Fact]
        public void ExceptionHelper_JoinsInnerMessages()
        {
            var ex = new Exception("A", new InvalidOperationException("B", new Exception("C")));
            // The outer message and each inner message are joined with spaces. With false,
            // GetAllErrorMessages joins them with no separator ("ABC"), and a null exception gives
            // "Unknown Error".
            Assert.Equal("A B C", ExceptionHelper.GetFullException(ex));
            Assert.Equal("Unknown Error", ExceptionHelper.GetFullException(null));
            Assert.Equal("ABC", ExceptionHelper.GetAllErrorMessages(ex, false));
        }

        [Fact]
        public void Json_RoundTripsAndRejectsBadText()
        {
            // The embedded quote tests escaping. The date is compared after ToUniversalTime, so
            // the test holds whatever kind the parsed value comes back with.
            var item = new Item { Name = "x\"y", When = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            Item back = JsonHelper.FromJSON<Item>(item.ToJSON());
            Assert.Equal(item.Name, back.Name);
            Assert.Equal(item.When, back.When.ToUniversalTime());
            // Malformed text returns null instead of throwing.
            Assert.Null(JsonHelper.FromJSON<Item>("{not json"));
        }

        [Fact]
        public void EnumExtensions_ComposeAndSplitFlags()
        {
            // Mon plus Wed gives Mon|Wed, and clearing Mon leaves only Wed.
            Days d = Days.Mon.SetFlugAs(Days.Wed, true).SetFlugAs(Days.Mon, false);
            Assert.Equal(Days.Wed, d);
            // A combined value splits into its single flags, lowest first. ToFluggedEnum ORs an
            // array back into one value.
            Assert.Equal(new[] { Days.Mon, Days.Wed }, (Days.Mon | Days.Wed).GetSeparatedSelectedValues());
            Assert.Equal(Days.Mon | Days.Tue, new[] { Days.Mon, Days.Tue }.ToFluggedEnum());
        }

        [Fact]
        public void EmailSettings_PasswordRoundTripsThroughEncryption()
        {
            var stored = new EmailSettings { PlainTextPassword = "s3cret" };
            // Setting the plain password stores a different, encrypted string. A fresh instance
            // given only that string must decrypt it back.
            Assert.NotEqual("s3cret", stored.EncryptedPassword);
            Assert.Equal("s3cret", new EmailSettings { EncryptedPassword = stored.EncryptedPassword }.PlainTextPassword);
        }

        [Fact]
        public void AuthenticationHelper_IdentityCacheFindsEqualCredentials()
        {
            // The cache key covers account, password and the boolean. The same credentials with
            // false miss, and after RemoveFromCache the true entry misses too.
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            AuthenticationHelper.AddToCache("DOM\\user", "pw", true, wi);
            Assert.Same(wi, AuthenticationHelper.GetFromCache("DOM\\user", "pw", true));
            Assert.Null(AuthenticationHelper.GetFromCache("DOM\\user", "pw", false));
            AuthenticationHelper.RemoveFromCache("DOM\\user", "pw", true);
            Assert.Null(AuthenticationHelper.GetFromCache("DOM\\user", "pw", true));
        }
    }
}
