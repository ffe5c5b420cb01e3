using System.IdentityModel.Policy;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using Melretro.CoreServices.Authentication;
using Moq;
using PluginCommon;
using PluginCommon.Authentication;

namespace Melretro.Tests.CoreServicesRules
{
    /// <summary>
    /// The request context WCF gives the authentication manager and, once that put the principal in
    /// the message, the operation: OperationContext.Current with the message's properties, and the
    /// AuthorizationContext that CustomAuthorizationPolicy builds from them.
    /// </summary>
    internal static class Request
    {
        public static UserPrincipal Principal(string account, string userType, string role = null)
        {
            var user = new User(account, userType, true);
            if (role != null)
                user.Permissions.Add(new UserPermission { RoleName = role, ProductID = 2 });
            return new UserPrincipal(user, new GenericPrincipal(new GenericIdentity(account, "ICSToken"), null), null);
        }

        public static OperationContextScope Open(string operation, string authorizationHeader = null, UserPrincipal principal = null)
        {
            var message = Message.CreateMessage(MessageVersion.None, "");
            message.Properties["HttpOperationName"] = operation;
            var http = new HttpRequestMessageProperty();
            if (authorizationHeader != null)
                http.Headers["Authorization"] = authorizationHeader;
            message.Properties[HttpRequestMessageProperty.Name] = http;
            if (principal != null)
                message.Properties["Principal"] = principal;
            var context = new OperationContext(new Mock<IContextChannel>().Object);
            // Mono keeps the request message in this internal property.
            typeof(OperationContext).GetProperty("IncomingMessage", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(context, message);
            return new OperationContextScope(context);
        }

        /// <summary>
        /// Evaluates CustomAuthorizationPolicy for the current request, as the dispatcher does.
        /// </summary>
        public static AuthorizationContext Authorize()
        {
            var authorization = AuthorizationContext.CreateDefaultAuthorizationContext(
                new IAuthorizationPolicy[] { new CustomAuthorizationPolicy() });
            OperationContext.Current.IncomingMessageProperties.Security =
                new SecurityMessageProperty { ServiceSecurityContext = new ServiceSecurityContext(authorization) };
            return authorization;
        }
    }
}
