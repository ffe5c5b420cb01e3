/*
 * Data contracts for a dashboard view's layout. A View holds its Columns and the DashboardWidgets
 * it offers, and each Column holds ColumnConfigurations that place a widget by WidgetId at a
 * WidgetOrder, with its own settings and collapsed state. The collection classes fix the XML names
 * Columns/Column and ColumnConfigurations/ColumnConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PluginCommon
{
    /// <summary>
    /// A dashboard view: its columns with the widgets placed in them, and the widgets it offers.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class View
    {
        [DataMember(Order = 1)]
        public int ID { get; set; }
        [DataMember(Order = 2)]
        public string ViewName { get; set; }
        [DataMember(Order = 3)]
        public Columns Columns { get; set; }
        [DataMember(Order = 4)]
        public DashboardWidgets Widgets { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class Column
    {
        [DataMember(Order = 1)]
        public int ID { get; set; }
        /// <summary>
        /// Width is free text and ColumnOrder a plain int; nothing here checks either or keeps
        /// orders unique.
        /// </summary>
        [DataMember(Order = 2)]
        public string Width { get; set; }
        [DataMember(Order = 3)]
        public int ColumnOrder { get; set; }
        /// <summary>
        /// DataContractSerializer writes a Dictionary as a list of key/value entries; a null
        /// dictionary travels as nil, not as an empty one.
        /// </summary>
        [DataMember(Order = 4)]
        public Dictionary<string, string> Settings { get; set; }
        [DataMember(Order = 5)]
        public ColumnConfigurations Widgets { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "Columns", ItemName = "Column", Namespace = Constants.ContractURI)]
    public class Columns : List<Column>
    {
        public Columns() { }
        /// <summary>
        /// Copies the given columns into the new list; a null sequence throws
        /// ArgumentNullException.
        /// </summary>
        public Columns(IEnumerable<Column> columns)
            : base(columns) { }
    }

    /// <summary>
    /// A widget's place in a column.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class ColumnConfiguration
    {
        [DataMember(Order = 1)]
        public int WidgetId { get; set; }
        [DataMember(Order = 2)]
        public int WidgetOrder { get; set; }
        [DataMember(Order = 3)]
        public Dictionary<string, string> Settings { get; set; }
        /// <summary>
        /// A plain bool, so a placement sent without it arrives as not collapsed.
        /// </summary>
        [DataMember(Order = 4)]
        public bool Collapsed { get; set; }
    }

    [Serializable]
    [CollectionDataContract(Name = "ColumnConfigurations", ItemName = "ColumnConfiguration", Namespace = Constants.ContractURI)]
    public class ColumnConfigurations : List<ColumnConfiguration>
    {
        public ColumnConfigurations() { }
        public ColumnConfigurations(IEnumerable<ColumnConfiguration> configurations)
            : base(configurations) { }
    }
}
