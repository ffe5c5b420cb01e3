/*
 * Declares the dashboard's WCF REST contract, binding each operation to an HTTP verb and URI
 * template with JSON requests and replies. Operations fall into three groups: view layout and
 * visibility, product tab order, and widget registration and configuration. Parameters named in a
 * template are bound from the URL. The one parameter not in the template is read from the JSON
 * request body. Every operation is synchronous, since AsyncPattern is false.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Collections.Generic;
using PluginCommon;

namespace Melretro.CoreServices.Common.Dashboard
{
    [ServiceContract]
    public interface IDashboardService
    {
        #region View

        /// <summary>
        /// viewname comes from the path and products from the query string. The C# default of ""
        /// only applies to callers that use the interface directly, not to HTTP binding.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/Views/{viewname}?Products={products}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Returns the Layout and Widget Information")]
        [OperationContract(AsyncPattern = false)]
        View GetView(String viewname, String products = "");

        /// <summary>
        /// columns is the bare JSON body, since it is the one parameter absent from the template.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "/Views/{viewname}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Updates the Layout")]
        [OperationContract(AsyncPattern = false)]
        void UpdateView(String viewname, Columns columns);

        /// <summary>
        /// This literal path also fits /Views/{viewname}. WCF template matching prefers literal
        /// segments over variables, so this request does not reach GetView.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/Views/DbaDashboardVisibility", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Returns the Dashboard visibility Information")]
        [OperationContract(AsyncPattern = false)]
        int GetDashboardVisibility();

        /// <summary>
        /// visibility is read from the JSON body, and the literal path wins over PUT
        /// /Views/{viewname} in the same way.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "/Views/DbaDashboardVisibility", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Updates the Dashboard visibilty")]
        [OperationContract(AsyncPattern = false)]
        void UpdateDashboardVisibility(int visibility);

        /// <summary>
        /// A GET that returns a View, like GetView, but keyed only by viewname with no products
        /// filter.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/Views/ResetToDefault/{viewname}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Returns the widgets in default order")]
        [OperationContract(AsyncPattern = false)]
        View ResetWidgetsToDefaultView(String viewname);

        #endregion

        #region TabOrder
        /// <summary>
        /// The whole dictionary is the request body; the contract places no constraint on its keys
        /// or values.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "/TabOrder", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Updates the tab order of products")]
        [OperationContract(AsyncPattern = false)]
        void UpdateTabOrder(Dictionary<string,string> tabOrders);

        /// <summary>
        /// A PUT with no parameters, so no request body is bound.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "/TabOrder/Reset", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Updates the tab order of products")]
        [OperationContract(AsyncPattern = false)]
        void ResetTabOrder();
        #endregion
        
        #region Widgets

        [WebInvoke(Method = "GET", UriTemplate = "/Widgets", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get a list of all widgets")]
        [OperationContract(AsyncPattern = false)]
        DashboardWidgets GetWidgets();

        /// <summary>
        /// viewId is taken from the View query parameter.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/Widgets?View={viewId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get a list of widgets to add to a view")]
        [OperationContract(AsyncPattern = false)]
        DashboardWidgets GetWidgetsToAdd(String viewId);

        [WebInvoke(Method = "GET", UriTemplate = "/Products/{productID}/Widgets", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get a list of widgets for a given product")]
        [OperationContract(AsyncPattern = false)]
        DashboardWidgets GetWidgetsByProduct(String productID);

        [WebInvoke(Method = "GET", UriTemplate = "/Widgets/{widgetID}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get a Widget")]
        [OperationContract(AsyncPattern = false)]
        DashboardWidget GetWidget(String widgetID);

        /// <summary>
        /// Shares its template with GetWidgetsByProduct and is told apart by POST. The widgets
        /// batch comes from the body and the result is returned as DashboardWidgets.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "/Products/{productID}/Widgets", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Register Multiple Widgets")]
        [OperationContract(AsyncPattern = false)]
        DashboardWidgets AddWidgets(String productID, Widgets widgets);

        /// <summary>
        /// Both IDs come from the path and the UpdateWidget settings from the body.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "/Columns/{columnID}/Widgets/{widgetID}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Update the Settings Of A Widget (Administration API)")]
        [OperationContract(AsyncPattern = false)]
        void UpdateWidget(String columnID, String widgetID, UpdateWidget widget);

        /// <summary>
        /// Takes the same UpdateWidget body type as UpdateWidget, but is keyed by product rather
        /// than column and returns the resulting Widget.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "/Products/{productID}/Widgets/{widgetID}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Update the Configuration Of A Widget")]
        [OperationContract(AsyncPattern = false)]
        Widget UpdateWidgetConfiguration(String productID, String widgetID, UpdateWidget widget);

        /// <summary>
        /// widgetId comes from the query string, not from a path segment.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "/Widgets/GetConfig?widgetId={widgetId}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Get the configuration of a widget per user")]
        [OperationContract(AsyncPattern = false)]
        WidgetConfig GetWidgetConfig(String widgetId);

        /// <summary>
        /// The full WidgetConfig is the body; a single PUT serves both create and update.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "/Widgets/CreateUpdateConfig", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [Description("Create or Update the Configuration Of A Widget per user")]
        [OperationContract(AsyncPattern = false)]
        void CreateUpdateWidgetConfig(WidgetConfig config);
        #endregion
    }
}
