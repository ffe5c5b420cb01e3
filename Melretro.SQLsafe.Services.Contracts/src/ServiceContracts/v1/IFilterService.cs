/*
 * Declares the routes for per-user saved filtered views of a page: listing view names, loading one
 * view, saving a view and deleting one. Lookups identify a view by page name, view name and a long
 * user id in the query string. Save and delete post the view object as the body.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;

namespace Melretro.SQLsafe.Services.Contracts.ServiceContracts.v1
{
    [ServiceContract]
    public interface IFilterService
    {
        [WebInvoke(UriTemplate = "GetViewsNames?pageName={pageName}&userId={userId}", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        string[] GetViewsNames(string pageName, long userId);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetFilteredView?pageName={pageName}&viewName={viewName}&userId={userId}", Method = "GET",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        FilteredView GetFilteredView(string pageName, string viewName, long userId);

        [OperationContract]
        [WebInvoke(UriTemplate = "SaveFilteredView", Method = "POST",RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveFilteredView(FilteredView filter);

        /// <summary>
        /// Delete takes FilteredViewSimple rather than the full FilteredView that save uses.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "DeleteFilteredView", Method = "POST",RequestFormat = WebMessageFormat.Json,ResponseFormat = WebMessageFormat.Json)]
        void DeleteFilteredView(FilteredViewSimple filter);
    }
}
