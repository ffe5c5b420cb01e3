/*
 * Runs as a Windows service, or from the console, and hosts three sets of WCF REST endpoints:
 * authentication, bus and dashboard. OnStart starts Run on a task and blocks until Run has opened
 * the hosts or has ended. Run then starts Initialize on a second task, a group-cache refresh loop
 * that waits for it, and a loop that checks grooming every five seconds. Run's waits and loop
 * watch one CancellationTokenSource. OnStop cancels it, waits for Run, whose finally block closes
 * the hosts, and then gives the Initialize task up to fifteen seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IdentityModel.Claims;
using System.IdentityModel.Selectors;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Melretro.CoreServices.Authentication;
using Melretro.CoreServices.Authorization;
using Melretro.CoreServices.Bus;
using Melretro.CoreServices.Common;
using Melretro.CoreServices.Common.Authentication;
using Melretro.CoreServices.Common.Core;
using Melretro.CoreServices.Common.Diagnostics.Web;
using Melretro.CoreServices.Common.Rest;
using Melretro.CoreServices.Helpers;
using Melretro.CoreServices.Repository;
using PluginCommon;
using System.IdentityModel.Policy;
using TracerX;
using Melretro.CoreServices.Common.Dashboard;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization.Json;
using Melretro.CoreServices.Helpers.Interfaces;
using System.ServiceModel.Channels;

namespace Melretro.CoreServices
{
    public class CoreServices : ServiceBase
    {
        private static readonly Logger LogX = Logger.GetLogger("CoreServices");
        private volatile bool _consoleMode;
        ManualResetEvent stopEvent;
        /// <summary>
        /// Static AutoResetEvent: one Set releases one waiting thread and then resets itself.
        /// </summary>
        private static readonly EventWaitHandle _serviceStartEvent = new AutoResetEvent(false);

        private WebServiceHost _authHost = null;
        private WebServiceHost _busHost = null;
        private WebServiceHost _dashboardHost = null;
        /// <summary>
        /// Created once in the constructor and shared by Run, the Initialize task,
        /// InitializeRepository and OnStop; cancelling it is how OnStop ends Run's waits and loop.
        /// </summary>
        CancellationTokenSource _serviceCancellationToken;

        private Task _mainTask;
        /// <summary>
        /// Holds the Initialize task; UpdateGroupCache waits on it before its first load, and
        /// OnStop gives it extra time to finish.
        /// </summary>
        private Task _workTask;        

        private IContainer components;

        /// <summary>
        /// Reports only that cancellation has not been requested, not whether the hosts actually
        /// opened.
        /// </summary>
        internal bool IsRunning
        {
            get { return !_serviceCancellationToken.IsCancellationRequested; }
        }

        public CoreServices()
        {
            using (LogX.InfoCall("CoreServices()"))
            {
                InitializeComponent();
                _serviceCancellationToken = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Drives the same OnStart and OnStop path the SCM uses, with null args, and blocks on the
        /// console in between; a key press ends the wait and starts the normal shutdown.
        /// </summary>
        internal void RunFromConsole()
        {
            LogX.InfoFormat("Current FileTraceLevel = {0}", LogX.FileTraceLevel);
            Console.WriteLine("\nService is running.  Press Ctrl-C to stop service.");
            
            using (LogX.InfoCall("RunFromConsole"))
            {
                _consoleMode = true;
                OnStart(null);
                Console.ReadKey();
                LogX.Info("Exiting Service.");
                OnStop();
            }
        }

        /// <summary>
        /// Run executes on its own task, and OnStart waits until Run has opened the hosts and
        /// signalled, or has ended on a failed start. The SCM therefore sees the service as started
        /// only once the endpoints are listening or the start has failed.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            using (LogX.InfoCall("OnStart"))
            {
                LogX.Info("Starting main thread...");
                _mainTask = new Task(Run, _serviceCancellationToken.Token);
                _mainTask.Start();
                WaitUntilServiceIsRunning();
            }
        }

        protected override void OnStop()
        {
            using (LogX.InfoCall("OnStop"))
            {
                LogX.Info("Shutdown beginning...");
				if(_mainTask == null)
					return;
				// Cancelling wakes Run's waits: its grooming loop throws
				// OperationCanceledException, Run logs it and closes the hosts in its finally
				// block, and the main task completes.
				_serviceCancellationToken.Cancel();                
                try
                {
                    _mainTask.Wait();
                }
                catch (AggregateException ae)
                {
                    // Run rethrew a failure of Initialize, which it has logged already.
                    LogX.Debug(ae);
                }

                // Only the Initialize task is waited on here; the cache-refresh, grooming and
                // port-notification tasks are not tracked.
                if ((_workTask != null) && !_workTask.IsCompleted)
                {
                    if (!Environment.UserInteractive) // If not running as a console, must tell the SCM we would like additional time
                        this.RequestAdditionalTime(30000); // in milliseconds

                    // The SCM is asked for 30 seconds, but the wait lasts at most 15; if
                    // Initialize is still running after that, OnStop returns without it.
                    _workTask.Wait(TimeSpan.FromMilliseconds(15000)); // wait for _workTask to finish
                }
            }
        }

        /// <summary>
        /// Handles system shutdown the same way as a normal stop.
        /// </summary>
        protected override void OnShutdown()
        {
            using (LogX.InfoCall("OnShutdown"))
            {
                // OnStop's cancel-and-wait runs first, so the hosts are closed before Stop reports
                // the service stopped.
                this.OnStop();
                this.Stop();
            }
        }

        /// <summary>
        /// Called by main task and starts workers for different operations.
        /// </summary>
        protected void Run()
        {
            using (LogX.InfoCall("Run"))
            {
                try
                {
                    try
                    {
                        // The repository is set up and leftover files are removed before any host
                        // opens.
                        InitializeRepository();
                        CleanUpBeforeStart();

                        var sw = new Stopwatch();
                        sw.Start();
                        // A failure here is rethrown by StartWebServices and caught by the general
                        // catch below. Run then ends, the finally block closes any host already
                        // opened, and the completed task releases OnStart.
                        StartWebServices();                                                
                        LogX.InfoFormat("Startup time: {0}", sw.ElapsedMilliseconds);

                        // Signalled only after the hosts are open, so OnStart cannot return before
                        // the endpoints exist, unless Run ends first.
                        SetServiceIsRunning();
                        Task.Factory.StartNew(() =>
                            {
                                // Runs on its own task after the hosts are open, so OnStart does
                                // not wait for it.
                                WebHelper.NotifyProductCWFHostedPort();
                            });

                        CancellationToken cancellationToken = _serviceCancellationToken.Token;
                        using (Task task = Task.Factory.StartNew(Initialize, cancellationToken))
                        {
                            // Assigned before the cache task starts, so UpdateGroupCache finds a
                            // non-null task to wait on.
                            _workTask = task;
                            // Not awaited. The cache refresh waits for this Initialize and keeps
                            // looping on its own.
                            Task.Factory.StartNew(() => 
                                {
                                    UpdateGroupCache();
                                });
                            // If Initialize throws, this Wait throws AggregateException, handled
                            // by the catch below; a stop request instead throws
                            // OperationCanceledException.
                            task.Wait(cancellationToken);
                        }


                        WaitHandle waitHandle = cancellationToken.WaitHandle;
                        // Checks grooming about every five seconds. The wait returns early once
                        // the token is cancelled, and the next pass throws
                        // OperationCanceledException to leave the loop.
                        while (true)
                        {
                            try
                            {
                                cancellationToken.ThrowIfCancellationRequested();
                                CheckGrooming();
                                waitHandle.WaitOne(TimeSpan.FromSeconds(5));
                            }
                            catch (ThreadInterruptedException ex)
                            {
                                // An interrupt of the waiting thread is logged and the loop
                                // carries on.
                                LogX.WarnFormat("sleepus interruptus. Exception: {0}", ex.Message);
                                LogX.Debug(ex);
                            }
                        }
                    }
                    catch (AggregateException ae)
                    {
                        LogX.Error("Run cancelled. Caught an AggregateException.", ae);
                        LogX.Error("Inner excepton of the AggregateException.", ae.InnerException);
                        // The finally block still closes the hosts, so a failed Initialize leaves
                        // the service with no open endpoints and a faulted main task.
                        throw ae.InnerException;
                    }
                    catch (Exception ex)
                    {
                        // Cancellation and any other failure, including a failed StartWebServices,
                        // end Run here without a rethrow, so the main task completes normally.
                        if (ex is OperationCanceledException)
                            LogX.Warn("Run cancelled");
                        else
                            LogX.Warn("Run cancelled due to exception: ", ex.Message);
                        LogX.Debug(ex);
                    }
                }
                finally
                {
                    // Runs on every exit path, so hosts opened before a failure are closed.
                    StopWebServices();
                }
            }
        }
        private static void CleanUpBeforeStart()
        {
            try
            {
                // The cleanup is best effort: any exception is logged and startup continues.
                var actionsPoolProcessor = new Helpers.ActionsPoolProcessor(new Helpers.Repository(), LogX);
                actionsPoolProcessor.DeleteFiles();
            }
            catch (Exception ex)
            {
                LogX.WarnFormat("Failed to cleanup before start!. Exception: {0}.", ex.Message);
                LogX.Debug(ex);
            }
        }


        /// <summary>
        /// This method handles initializing the Repository Databsae.
        /// </summary>
        protected void InitializeRepository()
        {
            RepositoryManager.Initialize(Constants.RepositoryHost, Constants.RepositoryDatabase, _serviceCancellationToken.Token, true);
        }
        internal void Initialize()
        {
            using (LogX.InfoCall("Initialize"))
            {
                // InitialUsers is a ';'-separated account list. When it is empty,
                // DOMAIN\Administrator for the current domain is the only entry. Split keeps empty
                // entries, so "a;b;" gives three entries, the last one empty.
                var userAccounts = Constants.InitialUsers;

                if (string.IsNullOrEmpty(userAccounts))
                    userAccounts = string.Format("{0}\\{1}", Environment.UserDomainName, "Administrator");

                var usersArray = userAccounts.Split(new[] { ';' });

                var ver = Assembly.GetExecutingAssembly().GetName().Version;

                var initHelper = new CoreInitializationHelper(LogX);
                var app = initHelper.Initialize(Constants.BaseUrl, ver.ToString(), usersArray);

                // On a null app, CoreServicesApplicationID keeps its earlier value, and the claims
                // below are built with that value.
                if (app == null)
                    LogX.Error("Initialize may not have completed successfully.  Returned application is null.");
                else
                    Constants.CoreServicesApplicationID = app.Id;

                // replace core services internal service account with an account that the core services service can use
                var user = new AuthenticatedUser();
                // The Id 2 set here becomes the PPID claim value "2" below.
                user.User = new User()
                {
                    Id = 2,
                    Account = "ServiceUser",
                    IsEnabled = true,
                };

                var appClaims = new UserApplication()
                {
                    ApplicationId = Constants.CoreServicesApplicationID,
                };

                // Four claims are attached for the core services application: name identifier
                // "ServiceUser", PPID "2", and the roles "admin" and "user".
                appClaims.Claims.Add(new UserApplicationClaim()
                {
                    ClaimType = ClaimTypes.NameIdentifier,
                    Resource = user.User.Account,
                    Right = Rights.Identity,
                });

                appClaims.Claims.Add(new UserApplicationClaim()
                {
                    ClaimType = ClaimTypes.PPID,
                    Resource = user.User.Id.ToString(),
                    Right = Rights.PossessProperty,
                });

                appClaims.Claims.Add(new UserApplicationClaim()
                {
                    ClaimType = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                    Resource = "admin",
                    Right = Rights.PossessProperty,
                });

                appClaims.Claims.Add(new UserApplicationClaim()
                {
                    ClaimType = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                    Resource = "user",
                    Right = Rights.PossessProperty,
                });

                user.ApplicationClaims.Add(appClaims);

                // The header value is computed once, at this point, and stored in
                // RestClient.StandardHeaders.
                RestClient.StandardHeaders.Add(HttpRequestHeader.Authorization, user.GetAuthorizationHeaderWithDateSerialized());

                try
                {
                    // A failure to start add-ins is logged and does not fail Initialize;
                    // exceptions earlier in this method do propagate to Run.
                    Productplugins.Instance.StartAddIns();
                }
                catch (Exception ex)
                {
                    LogX.WarnFormat("Unable to Start AddIn. Exception: {0}", ex.Message);
                    LogX.Debug(ex);
                }

            }
        }
       
        internal void StartWebServices()
        {
            using (LogX.InfoCall("StartWebServices"))
            {
                try
                {
                    // The authentication host has three endpoints under /authenticate: basic, ntlm
                    // and token. They differ only in the transport client credential type; token
                    // sets none, so the binding default applies.
                    _authHost = new WebServiceHost(typeof(Authenticate), new Uri(Constants.BaseUrl + "/authenticate"));

                    WebHttpBinding basicWb = new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly);
                    basicWb.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

                    ServiceEndpoint basicEP = _authHost.AddServiceEndpoint(typeof(IAuthenticate), basicWb, "basic");

                    basicEP.Behaviors.Add(new ErrorHandlerBehavior());
                    basicEP.Behaviors.Add(new WebHttpBehaviorEx()
                    {
                        HelpEnabled = true,
                    });

                    WebHttpBinding ntlmWb = new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly);
                    ntlmWb.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;

                    ServiceEndpoint ntlmEP = _authHost.AddServiceEndpoint(typeof(IAuthenticate), ntlmWb, "ntlm");

                    ntlmEP.Behaviors.Add(new ErrorHandlerBehavior());
                    ntlmEP.Behaviors.Add(new WebHttpBehaviorEx()
                    {
                        HelpEnabled = true,
                    });

                    WebHttpBinding tokenWb = new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly);

                    ServiceEndpoint tokenEP = _authHost.AddServiceEndpoint(typeof(IAuthenticate), tokenWb, "token");

                    tokenEP.Behaviors.Add(new ErrorHandlerBehavior());
                    tokenEP.Behaviors.Add(new WebHttpBehaviorEx()
                    {
                        HelpEnabled = true,
                    });

                    // The custom validator checks user name and password credentials, such as
                    // those sent to the basic endpoint.
                    _authHost.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = System.ServiceModel.Security.UserNamePasswordValidationMode.Custom;
                    _authHost.Credentials.UserNameAuthentication.CustomUserNamePasswordValidator = new CustomUserValidator();

                    // One policy list serves the auth host in every case, and the bus and
                    // dashboard hosts only when EnableSecurity is set.
                    var policyList = new List<IAuthorizationPolicy>();
                    policyList.Add(new CustomAuthorizationPolicy());

                    HostAuthentication.SetServiceAuthenticationManager(_authHost, new CustomAuthenticationManager());
                    _authHost.Authorization.ServiceAuthorizationManager = new CustomAuthorizationManager();
                    _authHost.Authorization.ExternalAuthorizationPolicies = policyList.AsReadOnly();

                    var busService = new BusService();
                    // Because the host is given an object rather than a type, every bus request is
                    // handled by this one BusService.
                    _busHost = new WebServiceHost(busService, new Uri(Constants.BaseUrl + "/"));

                    

                    WebHttpBinding transferbindings = new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly);
                    ServiceEndpoint transferEP = _busHost.AddServiceEndpoint(typeof(IBusService), transferbindings, "RegisterProduct");
                    // The binding is configured after AddServiceEndpoint; the endpoint holds this
                    // same binding object, and its settings are read when the host opens.
                    // StreamedRequest streams request bodies and buffers responses, and the size
                    // limits are raised to Int32.MaxValue.
                    transferbindings.MaxReceivedMessageSize = Int32.MaxValue;
                    transferbindings.TransferMode = TransferMode.StreamedRequest;
                    transferbindings.MaxBufferPoolSize = Int32.MaxValue;
                    transferbindings.MaxBufferSize = Int32.MaxValue;
                    transferEP.Behaviors.Add(new ErrorHandlerBehavior());
                    transferEP.Behaviors.Add(new WebHttpBehaviorEx()
                        {
                            HelpEnabled = true,
                        });

                    WebHttpBinding wb = new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly);
                    // Root endpoint for the same contract, buffered in both directions, with the
                    // same raised limits.
                    ServiceEndpoint busEP = _busHost.AddServiceEndpoint(typeof (IBusService), wb, "");
                    wb.MaxReceivedMessageSize = Int32.MaxValue;
                    wb.MaxBufferPoolSize = Int32.MaxValue;
                    wb.MaxBufferSize = Int32.MaxValue;
                    busEP.Behaviors.Add(new ErrorHandlerBehavior());
                    busEP.Behaviors.Add(new WebHttpBehaviorEx()
                    {
                        HelpEnabled = true,
                    });

                    if (Melretro.CoreServices.Properties.Settings.Default.EnableSecurity)
                    {
                        HostAuthentication.SetServiceAuthenticationManager(_busHost, new CustomAuthenticationManager());
                        _busHost.Authorization.ServiceAuthorizationManager = new CustomAuthorizationManager();
                        _busHost.Authorization.ExternalAuthorizationPolicies = policyList.AsReadOnly();
                    }

                    


                    // A null DashboardUrl becomes new Uri(""), which throws UriFormatException and
                    // fails the whole start through the catch below.
                    _dashboardHost = new WebServiceHost(typeof(Melretro.CoreServices.Bus.DashboardService), new Uri(Constants.DashboardUrl??""));
                    WebHttpBinding http = new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly);
                    ServiceEndpoint httpEP = _dashboardHost.AddServiceEndpoint(typeof(IDashboardService), http,"");
                    
                    httpEP.Behaviors.Add(new ErrorHandlerBehavior());
                    httpEP.Behaviors.Add(new WebHttpBehaviorEx()
                    {
                        HelpEnabled = true,
                    });
                    if (Melretro.CoreServices.Properties.Settings.Default.EnableSecurity)
                    {
                        HostAuthentication.SetServiceAuthenticationManager(_dashboardHost, new CustomAuthenticationManager());
                        _dashboardHost.Authorization.ServiceAuthorizationManager = new CustomAuthorizationManager();
                        _dashboardHost.Authorization.ExternalAuthorizationPolicies = policyList.AsReadOnly();
                    }
                    // Hosts open only after all three are configured, in the order auth, bus,
                    // dashboard; if a later Open throws, the earlier ones are closed by Run's
                    // finally block.
                    _authHost.Open();
                    LogX.Info("Authentication REST Service started...");

                    _busHost.Open();
                    LogX.Info("Bus REST Service started...");

                    _dashboardHost.Open();
                    LogX.Info("Dasboard REST Service started...");


                }
                catch (Exception ex)
                {
                    LogX.Error("Error while starting REST services.", ex);
                    throw ex;
                }
            }
        }
       
        internal void StopWebServices()
        {
            using (LogX.InfoCall("StopWebServices"))
            {
                // All three closes share one try, so an exception from one Close skips the hosts
                // after it; the error is logged and not rethrown.
                try
                {
                    if (_authHost != null)
                    {
                        // Only hosts that are Opened or Opening are closed; a host in the Created
                        // or Faulted state is left as it is.
                        if (_authHost.State == CommunicationState.Opened || _authHost.State == CommunicationState.Opening)
                        {
                            LogX.Info("Stopping the Authentication REST Service...");
                            _authHost.Close();
                        }
                    }

                    if (_busHost != null)
                    {
                        if (_busHost.State == CommunicationState.Opened || _busHost.State == CommunicationState.Opening)
                        {
                            LogX.Info("Stopping the Bus REST Service...");
                            _busHost.Close();
                        }
                    }

                    if (_dashboardHost != null)
                    {
                        if (_dashboardHost.State == CommunicationState.Opened || _dashboardHost.State == CommunicationState.Opening)
                        {
                            LogX.Info("Stopping the Dashboard REST Service...");
                            _dashboardHost.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogX.WarnFormat("Error while stopping the web services. Exception: {0}", ex.Message);
                    LogX.Debug(ex);
                }
            }
        }
        /// <summary>
        /// Reloads the group-users cache every CacheExpiryInMinutes, starting only once Initialize
        /// has finished.
        /// </summary>
        private void UpdateGroupCache()
        {
            using (LogX.InfoCall("UpdateGroupCache"))
            {
                // This source is local and never cancelled, so OnStop does not end this loop and
                // each wait lasts the full expiry period.
                var token = new CancellationTokenSource();
                var cancellationToken = token.Token;
                // The first cache load waits for Run's Initialize to finish.
                _workTask.Wait(cancellationToken);
                
                // If Initialize faulted, the Wait above throws AggregateException, which leaves
                // this method before the loop starts.
                var waitHandle = cancellationToken.WaitHandle;
                while (true)
                {
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        LogX.Info("Updating groups cache");
                        try
                        {
                            Helpers.WebHelper.LoadGroupUsersCache();
                        }
                        catch (Exception ex)
                        {
                            // A failed load is tried again after the same wait.
                            LogX.WarnFormat("Failed to update groups cache. Exception: {0}", ex.Message);
                            LogX.Debug(ex);
                        }

                        // With CacheExpiryInMinutes = 15, for example, loads happen about every 15
                        // minutes plus the time each load takes.
                        waitHandle.WaitOne(TimeSpan.FromMinutes(Constants.CacheExpiryInMinutes));
                    }
                    catch (ThreadInterruptedException ex)
                    {
                        LogX.WarnFormat("sleep interrupt Exception: {0}", ex.Message);
                        LogX.Debug(ex);
                    }
                }
            }
        }
        /// <summary>
        /// Static initializers run in textual order, so groomat holds the current time before
        /// getNextGroomTime reads it to set the first due time.
        /// </summary>
        private static DateTime groomat = DateTime.Now;
        private static DateTime nextGroomTime = getNextGroomTime();
        /// <summary>
        /// Once groomat has passed, moves it one GroomingPeriod past now; otherwise returns it
        /// unchanged. For example, with a period of 30 and groomat already passed at 12:00, it
        /// returns 12:30.
        /// </summary>
        private static DateTime getNextGroomTime()
        {
            var now = DateTime.Now;
            if (now > groomat)
                groomat = now + TimeSpan.FromMinutes(Constants.GroomingPeriod);
            return groomat;
        }
        internal void CheckGrooming()
        {
            // A GroomingPeriod of 0 turns grooming off. Run checks about every five seconds, so
            // grooming starts at most about five seconds after it is due.
            if (DateTime.Now > nextGroomTime && Constants.GroomingPeriod != 0)
            {
                nextGroomTime = getNextGroomTime();
                // Grooming runs on its own task so Run's loop keeps its five-second rhythm; the
                // next due time is set before grooming starts.
                Task.Factory.StartNew(() => 
                    {
                        RepositoryHelper.GroomRepository();
                    });                
            }
        }

        /// <summary>
        /// Blocks until Run calls SetServiceIsRunning, or until Run ends without it when the start
        /// fails.
        /// </summary>
        private void WaitUntilServiceIsRunning()
        {
            // Task implements IAsyncResult explicitly, hence the cast to reach the handle that is
            // set when Run finishes by any path.
            WaitHandle.WaitAny(new[] { _serviceStartEvent, ((IAsyncResult)_mainTask).AsyncWaitHandle });
        }

        private void SetServiceIsRunning()
        {
            // Releases the OnStart waiting in WaitUntilServiceIsRunning, and the event then resets
            // itself.
            _serviceStartEvent.Set();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// CanShutdown makes the SCM call OnShutdown at system shutdown; ServiceName is the name
        /// under which the SCM knows the service.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = "Melretro Core Services";
        }
    }

}
