/*
 * Data contracts for raised alerts and for the per-metric texts and links that alerts of a product
 * share, all written in the PluginCommon contract namespace. Alert holds one alert with its place
 * (instance, database, table) and its texts, while AlertMetadata holds the texts for one
 * (ProductId, Metric) pair. The list classes give both a fixed collection shape on the wire, and
 * SeverityEnum lists the severity names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// Serializable lets the type also go through runtime serialization, alongside the data
    /// contract used on the wire.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Alert
    {
        /// <summary>
        /// Order fixes the sequence of elements in the serialized XML, so renumbering or inserting
        /// members changes the shape the other side reads.
        /// </summary>
        [DataMember(Order = 1)]
        public int ProductId { get; set; }
        [DataMember(Order = 2)]
        public string AlertCategory { get; set; }
        [DataMember(Order = 3)]
        public string Metric { get; set; }
        [DataMember(Order = 4)]
        public string Value { get; set; }
        /// <summary>
        /// A SeverityEnum name (any case); stored as that member's description.
        /// </summary>
        [DataMember(Order = 5)]
        public string Severity { get; set; }
        [DataMember(Order = 6)]
        public DateTime StartTime { get; set; }
        [DataMember(Order = 7)]
        public DateTime LastActiveTime { get; set; }
        [DataMember(Order = 8)]
        public string Instance { get; set; }
        [DataMember(Order = 9)]
        public string Database { get; set; }
        [DataMember(Order = 10)]
        public string Table { get; set; }
        [DataMember(Order = 11)]
        public string Summary { get; set; }
        [DataMember(Order = 12)]
        public string Message { get; set; }
        [DataMember(Order = 13)]
        public string Preview { get; set; }
        [DataMember(Order = 14)]
        public string PluralMessage { get; set; }
        [DataMember(Order = 15)]
        public string PluralPreview { get; set; }
        [DataMember(Order = 16)]
        public string KB { get; set; }
        [DataMember(Order = 17)]
        public string LinkToDetails { get; set; }
        [DataMember(Order = 18)]
        public string LinkToDashboard { get; set; }
    }

    /// <summary>
    /// The collection names fix the XML as an Alerts element holding Alert items, independent of
    /// the class name.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "Alerts", ItemName = "Alert", Namespace = Constants.ContractURI)]
    public class Alerts : List<Alert>
    {
        public Alerts() { }
        /// <summary>
        /// Copies the given alerts into the new list; a null sequence throws, as List&lt;T&gt;
        /// does.
        /// </summary>
        public Alerts(IEnumerable<Alert> alerts)
            : base(alerts) { }
    }

    /// <summary>
    /// Texts and links of one metric of a product, keyed by (ProductId, Metric).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AlertMetadata
    {
        [DataMember(Order = 1)]
        public int ProductId { get; set; }
        [DataMember(Order = 2)]
        public string Metric { get; set; }
        [DataMember(Order = 3)]
        public string Message { get; set; }
        [DataMember(Order = 4)]
        public string Preview { get; set; }
        [DataMember(Order = 5)]
        public string PluralMessage { get; set; }
        [DataMember(Order = 6)]
        public string PluralPreview { get; set; }
        [DataMember(Order = 7)]
        public string KB { get; set; }
        [DataMember(Order = 8)]
        public string LinkToWiki { get; set; }
        [DataMember(Order = 9)]
        public string LinkToDetails { get; set; }
        [DataMember(Order = 10)]
        public string LinkToDashboard { get; set; }
    }

    /// <summary>
    /// Serialized as an AlertsMetadata element with AlertMetadata items.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "AlertsMetadata", ItemName = "AlertMetadata", Namespace = Constants.ContractURI)]
    public class AlertsMetadata : List<AlertMetadata>
    {
        public AlertsMetadata() { }
        public AlertsMetadata(IEnumerable<AlertMetadata> metadata)
            : base(metadata) { }
    }

    /// <summary>
    /// Severities an alert may carry; the description is the text kept in the repository.
    /// </summary>
    public enum SeverityEnum
    {
        [Description("OK")]
        Ok,
        /// <summary>
        /// The description differs from the name here: Informational is stored as "Info", which is
        /// why SeverityOccurrences.Add counts both "info" and "informational".
        /// </summary>
        [Description("Info")]
        Informational,
        [Description("Warning")]
        Warning,
        [Description("Critical")]
        Critical
    }
}
