using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security;
using System.Text;

namespace PluginCommon.Filters
{
    /// <summary>
    /// Filters are sent to stored procedures as one @Name parameter per public property.
    /// PermissionFilter limits results to what the viewing user may see.
    /// </summary>
    public class PermissionFilter
    {
        public int ViewerUserId { get; set; }

        public void SetPermissionFilter(User user)
        {
            ViewerUserId = user.Id;
        }
    }

    /// <summary>
    /// At most Count results, for one instance when InstanceName is set.
    /// </summary>
    public class LimitedOutputFilter : PermissionFilter
    {
        public string InstanceName { get; set; }
        public int Count { get; set; }
    }

    public class AlertsByMetricFilter : LimitedOutputFilter
    {
    }

    /// <summary>
    /// A page of alerts: the comma lists filter, Offset and Count select the page.
    /// </summary>
    public class AlertsFilter : PermissionFilter
    {
        public string Products { get; set; }
        public string Categories { get; set; }
        public string Severities { get; set; }
        public string Metrics { get; set; }
        public string Tags { get; set; }
        public int Offset { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// One (product, metric) pair whose metadata is wanted.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Constants.ContractURI)]
    public class AlertMetadataFilterItem
    {
        [DataMember(Order = 1)]
        public int ProductId { get; set; }
        [DataMember(Order = 2)]
        public string Metric { get; set; }
    }

    /// <summary>
    /// The wanted (product, metric) pairs as
    /// &lt;AlertsMetadata&gt;&lt;AlertMetadata&gt;&lt;ProductId&gt;n&lt;/ProductId&gt;&lt;Metric&gt;m&lt;/Metric&gt;&lt;/AlertMetadata&gt;…&lt;/AlertsMetadata&gt;,
    /// metric names XML-escaped.
    /// </summary>
    public class AlertMetadataFilter
    {
        public AlertMetadataFilter() { }

        public AlertMetadataFilter(IEnumerable<AlertMetadataFilterItem> items)
        {
            var xml = new StringBuilder("<AlertsMetadata>");
            foreach (var item in items)
            {
                xml.AppendFormat("<AlertMetadata><ProductId>{0}</ProductId><Metric>{1}</Metric></AlertMetadata>",
                    item.ProductId, SecurityElement.Escape(item.Metric));
            }
            xml.Append("</AlertsMetadata>");
            AlertsXML = xml.ToString();
        }

        public string AlertsXML { get; set; }
    }

    /// <summary>
    /// The viewing user's configuration of one product widget.
    /// </summary>
    public class UserProductWidgetConfigurationFilter : PermissionFilter
    {
        public int ProductWidgetConfigId { get; set; }
    }

    /// <summary>
    /// The viewing user's configuration of a product's widget found by the product's REST URL.
    /// </summary>
    public class UserProductWidgetConfigurationByRestUrlFilter : PermissionFilter
    {
        public string RestUrl { get; set; }
    }
}
