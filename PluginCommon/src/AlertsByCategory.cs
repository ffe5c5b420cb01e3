using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Alert counts of one category, per severity.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AlertsByCategory
    {
        /// <summary>
        /// Adds up the counts of the given category; severities other than the four are not
        /// counted.
        /// </summary>
        public AlertsByCategory(string category, List<SeverityCount> severityCounts)
        {
            Category = category;
            Occurrences = new SeverityOccurrences();
            foreach (var severityCount in severityCounts)
            {
                if (severityCount.Category == category)
                    Occurrences.Add(severityCount.Severity, severityCount.Count);
            }
        }

        [DataMember(Order = 1)]
        public string Category { get; set; }
        [DataMember(Order = 2)]
        public SeverityOccurrences Occurrences { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class SeverityOccurrences
    {
        [DataMember(Order = 1)]
        public int Critical { get; set; }
        [DataMember(Order = 2)]
        public int Warning { get; set; }
        [DataMember(Order = 3)]
        public int Info { get; set; }
        [DataMember(Order = 4)]
        public int Ok { get; set; }

        /// <summary>
        /// Severity is a SeverityEnum name or stored description, in any case.
        /// </summary>
        internal void Add(string severity, int count)
        {
            switch ((severity ?? string.Empty).ToLowerInvariant())
            {
                case "critical": Critical += count; break;
                case "warning": Warning += count; break;
                case "info":
                case "informational": Info += count; break;
                case "ok": Ok += count; break;
            }
        }
    }

    /// <summary>
    /// A (Category, Severity) row of Common.p_GetAlertsByCategory's first result set.
    /// </summary>
    public class CategorySeverity
    {
        public CategorySeverity(IDataRecord record)
        {
            Category = Convert.ToString(record["Category"]);
            Severity = Convert.ToString(record["Severity"]);
        }

        public string Category { get; set; }
        public string Severity { get; set; }
    }

    /// <summary>
    /// A (Category, Severity, Count) row of Common.p_GetAlertsByCategory's second result set.
    /// </summary>
    public class SeverityCount
    {
        public SeverityCount(IDataRecord record)
        {
            Category = Convert.ToString(record["Category"]);
            Severity = Convert.ToString(record["Severity"]);
            Count = Convert.ToInt32(record["Count"]);
        }

        public string Category { get; set; }
        public string Severity { get; set; }
        public int Count { get; set; }
    }
}
