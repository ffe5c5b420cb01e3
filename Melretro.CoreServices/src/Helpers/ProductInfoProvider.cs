/*
 * Loads a product by id and sets its AuthToken from the token generated for the user record named
 * by its ConnectionUser.
 */
using System;
using TracerX;
using Melretro.CoreServices.Common;

using PluginCommon;

namespace Melretro.CoreServices.Helpers
{
	/// <summary>
	/// Helps getting the product related information
	/// </summary>
	internal class ProductInfoProvider
	{
		private static readonly Logger LogX = Logger.GetLogger("ProductInfoProvider");

		/// <summary>
		/// Gets the product with authentication token.
		/// </summary>
		/// <returns></returns>
		public static Product GetProductWithAuthToken(int productId)
		{
			LogX.Debug("Checking if product with id {0} exists.", productId);
			// The product comes back with its token already set; a user lookup failure in
			// SetProductAuthToken aborts the whole call.
			var result = RepositoryHelper.GetProduct(productId);

			LogX.Debug("Generating token for product.");
			SetProductAuthToken(result);

		    return result;
		}

		/// <summary>
		/// Writes the token onto the passed product. A lookup that throws and one that returns null
		/// both end in the same CoreWebFaultException; only the first logs the cause.
		/// </summary>
		public static void SetProductAuthToken(Product product)
		{
			User user = null;

			try
			{
				LogX.Debug("Checking if user {0} exists.", product.ConnectionUser);
				user = RepositoryHelper.GetUser(product.ConnectionUser);
			}
			catch (Exception ex)
			{
				LogX.Error("Unable to retrieve user : " + product.ConnectionUser ,ex);
				throw new CoreWebFaultException("Unable to retrieve user to generate the auth token.");
			}

			if(user == null)
			{
				LogX.Error("Unable to retrieve user : "+product.ConnectionUser);
				throw new CoreWebFaultException("Unable to retrieve user to generate the auth token.");
			}

			//Generate authentication token
			product.AuthToken = AuthTokenGenerator.GenerateTokenForUser(user);
		}
	}
}
