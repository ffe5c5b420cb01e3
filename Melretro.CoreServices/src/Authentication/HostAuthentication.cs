using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Policy;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;

namespace Melretro.CoreServices.Authentication
{
    /// <summary>
    /// What System.ServiceModel.ServiceAuthenticationManager declares, for CustomAuthenticationManager to
    /// derive from: Mono 6.8 has no ServiceAuthenticationManager, and a class derived from a missing type
    /// cannot load. As there, the default keeps the policies it is given.
    /// </summary>
    public class AuthenticationManagerBase
    {
        public virtual ReadOnlyCollection<IAuthorizationPolicy> Authenticate(ReadOnlyCollection<IAuthorizationPolicy> authPolicy,
                                                                             Uri listenUri,
                                                                             ref Message message)
        {
            return authPolicy;
        }
    }

    /// <summary>
    /// Gives a host its authentication manager. On .NET that is the host's Authentication behaviour. Mono 6.8's
    /// WCF has none, and runs neither the host's ServiceAuthorizationManager nor its external authorization
    /// policies: there a message inspector runs all three for each request, as .NET's dispatcher does.
    /// </summary>
    internal static class HostAuthentication
    {
        internal static void SetServiceAuthenticationManager(ServiceHostBase host, AuthenticationManagerBase manager)
        {
            if (Type.GetType("Mono.Runtime") == null)
                SetOnHost(host, manager);
            else
                host.Description.Behaviors.Add(new MonoSecurityBehavior(manager));
        }

        /// <summary>
        /// Never called on Mono, which fails any method that names ServiceHostBase.Authentication.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetOnHost(ServiceHostBase host, AuthenticationManagerBase manager)
        {
            host.Authentication.ServiceAuthenticationManager = new ServiceAuthenticationManagerAdapter(manager);
        }

        private class ServiceAuthenticationManagerAdapter : ServiceAuthenticationManager
        {
            private readonly AuthenticationManagerBase _manager;

            public ServiceAuthenticationManagerAdapter(AuthenticationManagerBase manager)
            {
                _manager = manager;
            }

            public override ReadOnlyCollection<IAuthorizationPolicy> Authenticate(ReadOnlyCollection<IAuthorizationPolicy> authPolicy, Uri listenUri, ref Message message)
            {
                return _manager.Authenticate(authPolicy, listenUri, ref message);
            }
        }

        private class MonoSecurityBehavior : IServiceBehavior, IDispatchMessageInspector
        {
            private static readonly ReadOnlyCollection<IAuthorizationPolicy> NoPolicies = new List<IAuthorizationPolicy>().AsReadOnly();
            private readonly AuthenticationManagerBase _manager;

            public MonoSecurityBehavior(AuthenticationManagerBase manager)
            {
                _manager = manager;
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                                             Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
                    foreach (EndpointDispatcher endpoint in channelDispatcher.Endpoints)
                        endpoint.DispatchRuntime.MessageInspectors.Add(this);
            }

            /// <summary>
            /// In .NET's order: the operation's name (HttpOperationName, which Mono's selector never records;
            /// it refuses a message it has matched before, hence the removal), authentication, the policies
            /// evaluated into the security context, then the authorization manager.
            /// </summary>
            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                var context = OperationContext.Current;
                var runtime = context.EndpointDispatcher.DispatchRuntime;
                request.Properties["HttpOperationName"] = runtime.OperationSelector.SelectOperation(ref request);
                request.Properties.Remove(WebHttpDispatchOperationSelector.HttpOperationSelectorUriMatchedPropertyName);

                var policies = _manager.Authenticate(NoPolicies, context.EndpointDispatcher.EndpointAddress.Uri, ref request);
                if (runtime.ExternalAuthorizationPolicies != null)
                    policies = policies.Concat(runtime.ExternalAuthorizationPolicies).ToList().AsReadOnly();
                request.Properties.Security = new SecurityMessageProperty { ServiceSecurityContext = new ServiceSecurityContext(policies) };

                if (runtime.ServiceAuthorizationManager != null && !runtime.ServiceAuthorizationManager.CheckAccess(context, ref request))
                    throw new FaultException("Access is denied.");
                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState) { }
        }
    }
}
