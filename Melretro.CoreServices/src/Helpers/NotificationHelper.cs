/*
 * Posts product notifications as JSON to each product's own services host. The public methods
 * build a NotifyProduct payload and pick credentials, then pass both to ProductNotification.
 * Registration, migration and unregistration first check canNotify, which skips a product with no
 * host or port after only a warning. Request failures reach callers as a BadGateway
 * CoreWebFaultException.
 */
using System;
using System.Net;
using TracerX;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Extensions;
using Melretro.CoreServices.Common.Rest;
using PluginCommon;

namespace Melretro.CoreServices.Helpers
{
	public static class NotificationHelper
	{
		private static readonly Logger LogX = Logger.GetLogger("NotificationHelper");

		private static void ProductNotification(string host, int port, string productName, string username,
			string password, NotifyProduct product)
		{
			var rest = new RestClient();
			rest.SetAuthenticationHeader(username, password);

			var data = product.ToJSON();
			try
			{
				rest.EndPoint = string.Format(@"http://{0}:{1}/{2}/CWF/Properties", host, port, productName);
				LogX.DebugFormat("Notification request URL: {0}\nRequest Object: {1}\nMethod:POST", rest.EndPoint, data);
				rest.PostData = data;
				rest.Method = HttpVerb.POST;
			    rest.MakeRequest();
			}
			catch (Exception ex)
			{
				LogX.ErrorFormat("Failed to notify product with Name {0}, hosted on {1}. Exception: {2}",
					productName, host, ex);
				// The original exception only reaches the log; callers get just the status and the
				// "NotificationFailed" text.
				throw new CoreWebFaultException(HttpStatusCode.BadGateway, "NotificationFailed");
			}
		}

		public static void ProductRegistration(Product product, AddProduct add)
		{
			LogX.DebugFormat("ProductRegistration notification\nproduct = {0}\nAddProduct user = {1}", product.ToJSON(),
				add.User);

			if (!canNotify(product, "Registration"))
				return;

			// Adds this machine's name and Constants.ServicePort to the payload; AddProduct's user
			// and password authenticate the POST.
			var notify = new NotifyProduct(product, add, Environment.MachineName, Constants.ServicePort);

			ProductNotification(product.ProductServicesHost, product.ProductServicesPort, product.Name, add.User,
				add.Password, notify);
		}

		public static void ProductMigration(Product source, Product destination, Dashboard dashboard, int attemptID = -1, bool isMigrated=false)
		{
			LogX.DebugFormat("ProductMigration notification\nsource = {0}\ndestination = {1}\ndashboard user = {2}" +
			                 "\nattemptID = {3}, isMigrated = {4}", source.ToJSON(), destination.ToJSON(), dashboard.User,attemptID.ToString(),isMigrated.ToString());

			if (!canNotify(source, "Migration"))
				return;

			// The request goes to the source product's host but describes the destination product;
			// attemptID defaults to -1.
			var notify = new NotifyProduct(destination, dashboard, attemptID);

			ProductNotification(source.ProductServicesHost, source.ProductServicesPort, source.Name, dashboard.User,
				dashboard.Password, notify);
		}

		public static void ProductUnRegistration(Product product)
		{
			LogX.DebugFormat("ProductUnRegistration notification\nproduct = {0}", product.ToJSON());

			if (!canNotify(product, "Unregistration"))
				return;

			// The QuickDecrypt result overwrites the caller's ConnectionPassword, so the object
			// stays changed and a repeat call would apply QuickDecrypt again.
			product.ConnectionPassword = EncryptionHelper.QuickDecrypt(product.ConnectionPassword);

			var notify = new NotifyProduct(product, Environment.MachineName, Constants.ServicePort);

			ProductNotification(product.ProductServicesHost, product.ProductServicesPort, product.Name,
				product.ConnectionUser, product.ConnectionPassword, notify);
		}

		/// <summary>
		/// Does not call canNotify, so an empty host or port 0 still reaches ProductNotification.
		/// </summary>
		public static void NotifyProductCWFChanges(Product product, NotifyProduct notify)
		{
			LogX.DebugFormat("Product notification\n Notify product = {0} \n Product : {1}", notify.ToJSON(), product.ToJSON());
			// Overwrites the caller's ConnectionPassword in the same way as ProductUnRegistration.
			product.ConnectionPassword = EncryptionHelper.QuickDecrypt(product.ConnectionPassword);

			ProductNotification(product.ProductServicesHost, product.ProductServicesPort, product.Name,
				product.ConnectionUser, product.ConnectionPassword, notify);
		}

		private static bool canNotify(Product product, string action)
		{
			// Port 0 counts as unknown.
			if (string.IsNullOrEmpty(product.ProductServicesHost) || product.ProductServicesPort == 0)
			{
				LogX.WarnFormat("Not notifying the product:{0} about {1} since host or port is unknown.", product.Name,
					action);
				return false;
			}
			return true;
		}
	}
}
