/*
 * Converts service data contracts into the objects sent to the core web side. It maps alert
 * statuses to Alert, managed instances to CreateInstance, and centralized license data to License,
 * and it also checks whether a Task is still in progress. Every member is static and keeps no
 * state.
 */
using System.Linq;
using TracerX;
using System;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing;
using PluginCommon;
using CoreWebSynchronization.Helpers;
using System.Threading.Tasks;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;

namespace CoreWebSynchronization
{
    public class SyncronizerHelper
    {
        /// <summary>
        /// Fills the category, severity and metric through the AlertsHelper extension methods.
        /// Value, Summary and Table have no source field and are set to empty strings.
        /// </summary>
        public static Alert MapFromStatuses(AlertStatus status, int prodcutId)
        {
            return new Alert
            {
                AlertCategory = status.GetAlertCategory(),
                Value = string.Empty,
                Severity = status.GetSeverityName(),
                Database = status.DatabaseName,
                Instance = status.InstanceName,
                LastActiveTime = status.UtcLastUpdate,
                ProductId = prodcutId,
                Metric = status.GetNameOfMetric(),
                StartTime = status.UtcStart,
                Summary = string.Empty,
                Table = string.Empty
            };
        }

        /// <summary>
        /// Both seen-times are taken from the clock when the mapping runs, not from the instance.
        /// UtcLastSeen is stored as text using DateTime.ToString() with the current culture.
        /// </summary>
        public static CreateInstance MapToCoreInstance(ManagedInstance registeredInstance)
        {
            return new CreateInstance
            {
                Version = registeredInstance.SQLServerVersion,
                Name = registeredInstance.InstanceName,
                UtcFirstSeen = DateTime.UtcNow,
                UtcLastSeen = DateTime.UtcNow.ToString(),
                Status = registeredInstance.IsLicensed ? InstanceStatus.Licensed : InstanceStatus.Unlicensed
            };
        }

        public static License MapToCwfLicense(CentralizedLicenseInfo licInfo)
        {
            // Returns null when there is no license data or no tokens, so callers must handle a
            // null License.
            if (licInfo == null || licInfo.Tokens == null)
            {
                return null;
            }

            var licensedInstancesNumber = 0;
            var totalNumber = 0;
            if (licInfo.Instances != null)
            {
                // Only instances whose Licensed is true count as licensed, while every instance
                // counts toward the total.
                licensedInstancesNumber = licInfo.Instances.Count(i => i.Licensed==true);
                totalNumber = licInfo.Instances.Count;
            }

            // An unlimited token wins. Otherwise the token with the highest Limit is chosen, and
            // on a tie the first one in order wins. For example, with limits 5, 10 and 10 the
            // first token with limit 10 is used.
            var licToken = licInfo.Tokens.FirstOrDefault(a => a.IsUnlimited == true);
            if (licToken == null)
            {
                licToken = licInfo.Tokens
                    .Select(l => new { l, max = licInfo.Tokens.Max(a => a.Limit) })
                    .Where(a => a.l.Limit == a.max).Select(a => a.l).First();
            }
               
            var licenseCoreInfo = new License
            {
               LicenseAboutToExpire = IsLicenseAboutToExpire(licToken),
               Comment = string.Empty,
               KeyString = licToken.LicenseKey,
               Repository = licInfo.RepositoryInstance,
               IsTrial = licToken.IsTrial,
               IsPermanent = licToken.IsPermanent,
               IsEnterprise = licToken.IsEnterprise,
               MonitoredServers = totalNumber,
               LicensedServers = licensedInstancesNumber,
               DaysToExpire = licToken.DaysToExpiration,
               Status = GetLicenseStatus(licToken)
            };
            // DateTime.MaxValue is past the range a SQL datetime can hold, so it is clamped to
            // SqlDateTime.MaxValue, 9999-12-31 23:59:59.997, as is a token with no expiry date.
            if (licToken.ExpirationDate.HasValue)
            {
                licenseCoreInfo.Expiration = (licToken.ExpirationDate == DateTime.MaxValue) ?
                    System.Data.SqlTypes.SqlDateTime.MaxValue.Value
                    : licToken.ExpirationDate.Value;
            }
            else
            {
                licenseCoreInfo.Expiration = System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
            }
            return licenseCoreInfo;
        }

        /// <summary>
        /// A trial license warns under 7 days and any other license under 30 days. With 10 days
        /// left, a trial returns false and a non-trial returns true.
        /// </summary>
        public static bool IsLicenseAboutToExpire(LicenseToken token)
        {
            var isTrial = token.IsTrial;
            var days = token.DaysToExpiration;
            return (isTrial && days < 7) || (!isTrial && days < 30);
        }

        /// <summary>
        /// Expiry is tested before validity, so a token that is both expired and invalid reports
        /// Expired.
        /// </summary>
        private static LicenseStatus GetLicenseStatus(LicenseToken token)
        {
            if (token.IsExipred)
            {
                return LicenseStatus.Expired;
            }
            if (!token.IsValid)
            {
                return LicenseStatus.Invalid;
            }
            return  LicenseStatus.Good;
        }

        /// <summary>
        /// Any state that has not reached a final state counts as running. Created,
        /// RanToCompletion, Faulted and Canceled return false, so an unstarted new Task(...) is not
        /// treated as running.
        /// </summary>
        public static bool TaskIsRunning(Task task)
        {
            return task.Status == TaskStatus.Running ||
                   task.Status == TaskStatus.WaitingForActivation ||
                   task.Status == TaskStatus.WaitingForChildrenToComplete ||
                   task.Status == TaskStatus.WaitingToRun;

        }
    }
}
