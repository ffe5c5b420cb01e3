/*
 * Each row pairs a query-string argument name with a BusService call given a malformed value for
 * it. The theory expects a BadRequest CoreWebFaultException whose message starts with that name
 * followed by " should".
 */
using System;
using System.Collections.Generic;
using System.Net;
using Melretro.CoreServices.Bus;
using Melretro.CoreServices.Common;
using Xunit;

namespace Melretro.Tests.CoreServicesRules
{
    /// <summary>
    /// Query-string arguments of the bus are checked before the repository is reached.
    /// </summary>
    public class BusArgumentTests
    {
        /// <summary>
        /// The values are a non-numeric id "12a", the word "yes" for managed, a negative count "-1"
        /// and an empty count.
        /// </summary>
        public static IEnumerable<object[]> BadArguments()
        {
            yield return new object[] { "userid", (Action<BusService>)(bus => bus.GetUser("12a")) };
            yield return new object[] { "managed", (Action<BusService>)(bus => bus.GetProductInstances(null, null, null, "and", "yes", false)) };
            yield return new object[] { "count", (Action<BusService>)(bus => bus.GetAlertsByCategory("-1")) };
            yield return new object[] { "count", (Action<BusService>)(bus => bus.GetAlertsByMetric("")) };
        }

        [Theory]
        [MemberData(nameof(BadArguments))]
        public void BadArgument_IsABadRequest(string argument, Action<BusService> call)
        {
            // A new BusService is made for each row.
            var e = Assert.Throws<CoreWebFaultException>(() => call(new BusService()));
            Assert.Equal(HttpStatusCode.BadRequest, e.StatusCode);
            Assert.StartsWith(argument + " should", e.Message);
        }
    }
}
