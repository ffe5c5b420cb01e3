/*
 * Acts as a single-instance proxy that forwards REST calls to the location of the product named in
 * each request's path. Every call authenticates the Authorization header through the host object.
 * The product's location comes from the host's connection credentials on the first request and is
 * cached after that. That first request also adds the product to the set the add-in's timer syncs
 * from. Later requests can replace its stored principal with an admin one. The verb methods
 * resolve the target URL, forward the body and return the response as UTF-8 JSON.
 */
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceProcess;
using System.Text;
using System.Web;
using CoreWebSynchronization;
using PluginAddInView;
using PluginCommon;

namespace Melretro.SQLsafe.PluginAddin
{
	/// <summary>
	/// A single object serves all requests concurrently, which is why the cache is a
	/// ConcurrentDictionary and productsToSync is locked.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class SqlSafeAddinService : ISQLSafeAddinProxy
	{
		#region Vars
		const string CwfAdminRole = "DashboardAdministrator";
		const string ProductAdminRole = "ProductAdministrator";
		HostObject dashboardHost;

		/// <summary>
		/// Maps a product id string to that product's REST location.
		/// </summary>
		ConcurrentDictionary<string, string> _redirectCache = new ConcurrentDictionary<string, string>();
		HashSet<SyncProduct> productsToSync;

		#endregion

		#region Constructor
		public SqlSafeAddinService(HostObject host)
		{
			this.dashboardHost = host;
		}
		/// <summary>
		/// Only this constructor sets productsToSync, which ProccessIncomingRequest and
		/// UpdatePrincipal lock and query.
		/// </summary>
		public SqlSafeAddinService(HostObject host, HashSet<SyncProduct> productsToSync)
			: this(host)
		{
			this.productsToSync = productsToSync;
		}
		#endregion

		#region Redirect & Helper Methods for Redirect & Proxy

		public ConnectionCredentials GetConnectionCredentials(IPrincipal principal)
		{
			string prodId = GetProductId();
			return dashboardHost.GetConnectionCredentialsOfProductInstance(prodId, principal);
		}

		private static string GetProductId()
		{
			// For "/SqlSafeRestService/5/IAlertService/Alerts", Split gives "",
			// "SqlSafeRestService", "5", ..., so index 2 yields "5". A path with fewer segments
			// throws.
			string requestURL = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.AbsolutePath;
			string[] pathSegments = requestURL.Split('/');
			return pathSegments[2];
		}


		public IPrincipal GetPrincipalFromRequest()
		{

			string authorization = WebOperationContext.Current.IncomingRequest.Headers.Get("Authorization");
			IPrincipal userPrincipal = dashboardHost.GetPrincipal(authorization);
			if (userPrincipal == null)
			{
				if (Type.GetType("Mono.Runtime") != null) throw new UnauthorizedAccessException("Forbidden"); // 403 by ForbiddenOnMono
				// Forbidden always throws, so a null principal is never returned.
				Forbidden();
			}
			return userPrincipal;
		}

		/// <summary>Apart, as Mono lacks WebFaultException and fails any method that names it as a whole.</summary>
		private static void Forbidden()
		{
			throw new WebFaultException(HttpStatusCode.Forbidden);
		}

		public string getInstances()
		{
			return "Success";
		}

		/// <summary>
		/// This determines the url in which the incoming request will be "redirected" to.
		/// </summary>
		public string ProccessIncomingRequest()
		{
			string prodId = GetProductId();
			string uri;

			// On a miss the caller is authenticated, the location is looked up and cached, and the
			// product is queued for sync. Concurrent first requests may each look it up, and
			// TryAdd keeps the first value.
			if (!_redirectCache.ContainsKey(prodId))
			{
				var principal = GetPrincipalFromRequest();

				var credentials = GetConnectionCredentials(principal);
				uri = credentials.Location;
				_redirectCache.TryAdd(prodId, uri);
				var prod = new SyncProduct(Int32.Parse(prodId), uri, principal);
				// The set is shared with the add-in's timer, which reads it under the same lock.
				lock (productsToSync)
					productsToSync.Add(prod);
			}
			else
			{
				// A cached location still requires an authenticated caller; the principal found
				// here is discarded.
				GetPrincipalFromRequest();
				uri = _redirectCache[prodId];
			}
			// This needs the product to be in productsToSync, and the cache-miss branch puts it
			// there.
			UpdatePrincipal(prodId);

			// "/SqlSafeRestService/5/IAlertService/Alerts/GetAlerts?x=1" skips three segments to
			// "IAlertService/Alerts/GetAlerts?x=1", which is appended to the location after a
			// slash.
			var segments = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.PathAndQuery.Split('/').Skip(3).ToList();
			return uri + "/" + string.Join("/", segments);
		}

		/// <summary>
		/// This method is to determine if the current object's internal priciple has admin credentials.
		/// </summary>
		/// <param name="prodId"></param>
		private void UpdatePrincipal(string prodId)
		{
			SyncProduct product;
			lock (productsToSync)
				product = productsToSync.Single(a => a.ProductId == Int32.Parse(prodId));

			//We want to make sure that our object has admin privileges for the thread that runs the widget registration
			//When widgets are being drawn, the current request will generally NOT have an admin priciple.
			//This prevents users without admin permissions from triggering the sync
			if (!IsPrinicipalInAdminRole(product.Principal))
			{
				// This makes a second host lookup of the same Authorization header.
				var currentProdPrincipal = GetPrincipalFromRequest();
				if (IsPrinicipalInAdminRole(currentProdPrincipal))
				{
					product.Principal = currentProdPrincipal;
				}
			}
		}
		private static bool IsPrinicipalInAdminRole(IPrincipal principal)
		{
			// Either the dashboard or the product administrator role counts as admin.
			return principal.IsInRole(CwfAdminRole) || principal.IsInRole(ProductAdminRole);
		}
		#endregion

		#region CRUD  methods used by Proxy

		public Stream GETAPI()
		{


			string newUri = ProccessIncomingRequest();
			return proxyAPI(HttpVerb.GET, newUri);
		}

		public Stream POSTAPI(Stream streamdata)
		{

			string newUri = ProccessIncomingRequest();
			using (var reader = new StreamReader(streamdata))
			{
				// The whole body is read as text before forwarding, and the using block disposes
				// the reader.
				var strdata = reader.ReadToEnd();
				return proxyAPI(HttpVerb.POST, newUri, strdata);
			}
		}

		public Stream PUTAPI(Stream streamdata)
		{

			string newUri = ProccessIncomingRequest();
			StreamReader reader = new StreamReader(streamdata);
			string strdata = reader.ReadToEnd();
			reader.Close();
			return proxyAPI(HttpVerb.PUT, newUri, strdata);
		}

		public Stream DELETEAPI(Stream streamdata)
		{

			string newUri = ProccessIncomingRequest();
			StreamReader reader = new StreamReader(streamdata);
			string strdata = reader.ReadToEnd();
			reader.Close();
			return proxyAPI(HttpVerb.DELETE, newUri, strdata);
		}

		public Stream proxyAPI(HttpVerb method, string requestURL, string message = null)
		{
			string response = null;

			if (method == HttpVerb.GET)
			{
				// A GET forwards an empty body, while the other verbs forward the request body
				// they read.
				RestClient client = new RestClient(requestURL, method, "");
				response = client.MakeRequest();

			}
			if (method != HttpVerb.GET)
			{

				RestClient client = new RestClient(requestURL, method, message);
				response = client.MakeRequest();
			}
			// Set on the current response, so this method only works inside a WCF request.
			WebOperationContext.Current.OutgoingResponse.ContentType =
					"application/json; charset=utf-8";

			return new MemoryStream(Encoding.UTF8.GetBytes(response));



		}
		#endregion

	}
}
