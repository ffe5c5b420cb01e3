/*
 * Data contracts for widgets. Widget is what a product registers; DashboardWidget is the same
 * widget as the dashboard lists it, adding an ID, the owning WidgetProduct and a collapsed flag.
 * UpdateWidget carries new settings for a placed widget, and WidgetConfig is a user's stored
 * configuration. Widget and DashboardWidget share most fields but number them differently (Version
 * is 2 in one and 4 in the other, Settings 8 and 10), so one cannot be read as the other, and
 * converting between them means copying field by field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// A widget a product registers. DefaultViews is a comma list of view names the widget is
    /// added to.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Widget
    {
        [DataMember(Order = 1)]
        public string Name { get; set; }
        [DataMember(Order = 2)]
        public string Version { get; set; }
        [DataMember(Order = 3)]
        public string Type { get; set; }
        [DataMember(Order = 4)]
        public string PackageURI { get; set; }
        [DataMember(Order = 5)]
        public string DataURI { get; set; }
        [DataMember(Order = 6)]
        public string Description { get; set; }
        [DataMember(Order = 7)]
        public string NavigationLink { get; set; }
        /// <summary>
        /// Settings here are a dictionary of strings; WidgetConfig keeps its Settings as a single
        /// string instead.
        /// </summary>
        [DataMember(Order = 8)]
        public Dictionary<string, string> Settings { get; set; }
        [DataMember(Order = 9)]
        public string DefaultViews { get; set; }
    }

    /// <summary>
    /// The collection contract names make a list serialize as a Widgets element with one Widget
    /// element per item.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "Widgets", ItemName = "Widget", Namespace = Constants.ContractURI)]
    public class Widgets : List<Widget>
    {
        public Widgets() { }
        public Widgets(IEnumerable<Widget> widgets)
            : base(widgets) { }
    }

    /// <summary>
    /// A registered widget as the dashboard shows it, with its product.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class DashboardWidget
    {
        [DataMember(Order = 1)]
        public int ID { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public string PackageURI { get; set; }
        [DataMember(Order = 4)]
        public string Version { get; set; }
        [DataMember(Order = 5)]
        public string Type { get; set; }
        [DataMember(Order = 6)]
        public string DataURI { get; set; }
        [DataMember(Order = 7)]
        public string Description { get; set; }
        [DataMember(Order = 8)]
        public string NavigationLink { get; set; }
        [DataMember(Order = 9)]
        public string DefaultViews { get; set; }
        [DataMember(Order = 10)]
        public Dictionary<string, string> Settings { get; set; }
        /// <summary>
        /// A nested WidgetProduct contract; it is null unless the producer fills it.
        /// </summary>
        [DataMember(Order = 11)]
        public WidgetProduct Product { get; set; }
        /// <summary>
        /// Per-widget collapsed flag; as a bool it defaults to false when not sent.
        /// </summary>
        [DataMember(Order = 12)]
        public bool Collapsed { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "DashboardWidgets", ItemName = "DashboardWidget", Namespace = Constants.ContractURI)]
    public class DashboardWidgets : List<DashboardWidget>
    {
        public DashboardWidgets() { }
        public DashboardWidgets(IEnumerable<DashboardWidget> widgets)
            : base(widgets) { }
    }

    /// <summary>
    /// The product a dashboard widget belongs to.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class WidgetProduct
    {
        [DataMember(Order = 1)]
        public int Id { get; set; }
        [DataMember(Order = 2)]
        public string Name { get; set; }
        [DataMember(Order = 3)]
        public string InstanceName { get; set; }
        [DataMember(Order = 4)]
        public string Description { get; set; }
        /// <summary>
        /// RestURL and WebURL are kept as plain strings with no validation here.
        /// </summary>
        [DataMember(Order = 5)]
        public string RestURL { get; set; }
        [DataMember(Order = 6)]
        public string WebURL { get; set; }
        [DataMember(Order = 7)]
        public string Version { get; set; }
    }

    /// <summary>
    /// New settings and collapsed state of a widget in a column.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class UpdateWidget
    {
        /// <summary>
        /// The lower-case property names become the data member names, so the elements on the wire
        /// are settings and collapsed; renaming them to match other contracts would change this
        /// contract.
        /// </summary>
        [DataMember(Order = 1)]
        public Dictionary<string, string> settings { get; set; }
        /// <summary>
        /// A plain bool, so an omitted value reads as false and cannot be told apart from an
        /// explicit false.
        /// </summary>
        [DataMember(Order = 2)]
        public bool collapsed { get; set; }
    }

    /// <summary>
    /// A user's own configuration of a product widget (mapped by column name).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class WidgetConfig
    {
        [DataMember(Order = 1)]
        public int UserId { get; set; }
        [DataMember(Order = 2)]
        public int ProductWidgetConfigId { get; set; }
        /// <summary>
        /// A single string, not a dictionary like the other Settings members; nothing here parses
        /// it.
        /// </summary>
        [DataMember(Order = 3)]
        public string Settings { get; set; }
    }
}
