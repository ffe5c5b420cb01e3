using System.ServiceModel;
using System.ServiceModel.Web;

using PluginCommon;

namespace Melretro.CoreServices.Common.Authentication
{
    /// <summary>
    /// Service interface definition for all authenticated users API calls
    /// Implements callback behadviour
    /// </summary>
    [ServiceContract]
    public interface IAuthenticate
    {

        /// <summary>
        /// Authenticates the requesting user and returns the user-specific token to use for this session.
        /// </summary>
        [OperationContract(Action = "Authenticate", Name = "Authenticate")]
        [WebInvoke(Method = "GET",
            UriTemplate = "/?emit_token={emit_token}",
            ResponseFormat = WebMessageFormat.Json)]
        AuthenticatedUser GetUserToken(string emit_token);

        /// <summary>
        /// WCF needs a unique operation Name and Action for each overload in the contract.
        /// UriTemplate variables bind to parameters without regard to case, so {UserName} fills
        /// userName.
        /// </summary>
        [WebInvoke(Method = "GET",
            UriTemplate = "/Users?emit_token={emit_token}&userName={UserName}",
            ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Action = "AuthenticatedUser", Name = "AuthenticatedUser")]
        AuthenticatedUser GetUserToken(string emit_token, string userName);


        /// <summary>
        /// This service returns the user principle for the user that created the connection the web api uses
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
            UriTemplate = "/GetPrincipal",
            ResponseFormat = WebMessageFormat.Json)]
        GetPrincipalResponse GetPrincipal(AuthenticationHeaderRequest authenticationHeader);
    }
}
