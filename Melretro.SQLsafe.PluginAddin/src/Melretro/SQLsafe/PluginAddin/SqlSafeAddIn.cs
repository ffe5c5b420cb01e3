/*
 * Runs a Windows service that serves a local web HTTP endpoint and periodically copies product
 * data into the host object. On start it opens a WCF web host for the proxy service at a fixed
 * local address, starts a timer and registers widgets. Every timer tick reads the set of products
 * that the proxy service's requests add to. For each product it starts a background task that
 * pulls alerts, instances and licenses from that product's REST location and hands them to the
 * host object. InitializeHost has to run before OnStart, because StartWebServices passes on
 * whatever _host holds at that moment.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Web;
using System.Runtime.Serialization.Json;
using PluginCommon;
using PluginAddInView;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Linq;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance;
using System.ServiceModel.Web;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.Security.Principal;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using CoreWebSynchronization;


namespace Melretro.SQLsafe.PluginAddin
{
    public partial class SqlSafeAddIn : ServiceBase
    {
        #region Fields
        /// <summary>
        /// Used as the key in hosts and parsed to an integer for the widget registration, so it
        /// must stay a numeric string.
        /// </summary>
        public const string ProductId = "1";
        public const string RestURL = "http://localhost:9998/SqlSafeRestService/";
        private HostObject _host;
        private const int DueTime = 0;
        /// <summary>
        /// 120000 ms gives one sync tick every two minutes, and a DueTime of 0 fires the first tick
        /// at once.
        /// </summary>
        private const int Period = 120000;

        /// <summary>
        /// Kept in a field so the timer stays referenced for as long as the service runs.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Maps a product id to its opened host. Dictionary.Add throws on a repeated id, so a
        /// second start for the same product is logged and rethrown.
        /// </summary>
        private Dictionary<string, SqlSafeHosts> hosts = new Dictionary<string, SqlSafeHosts>();

        #endregion

        public void InitializeHost(HostObject host)
        {
            this._host = host;
        }

        public SqlSafeAddIn()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
			eventLog1.WriteEntry("In OnStart");
			StartWebServices(ProductId, RestURL);

        }


        protected override void OnStop()
        {
            eventLog1.WriteEntry("In onStop.");
            StopWebServices(ProductId);

        }

        public void StartWebServices(string productId, string urlAuthority)
        {
            try
            {
                SqlSafeHosts productHost = new SqlSafeHosts();
                // The single service instance gets the static ProductsToSync set, so products
                // added by incoming requests become visible to SynchronizeAction.
                SqlSafeAddinService service = new SqlSafeAddinService(_host, ProductsToSync);
                // A null authority becomes an empty string, which Uri rejects; the exception is
                // then logged and rethrown below.
                WebServiceHost webServiceHost = new WebServiceHost(service, new Uri(urlAuthority ?? ""));
                var binding = new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly);
                binding.MaxBufferSize = Int32.MaxValue;
                // Raised to the maximum so large proxied payloads are not refused by the binding.
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                webServiceHost.AddServiceEndpoint(typeof(ISQLSafeAddinProxy), binding, urlAuthority ?? "");
                // Endpoints[0] is the endpoint added just above. Under Mono,
                // GetPrincipalFromRequest throws UnauthorizedAccessException instead of
                // WebFaultException, and this behavior pairs with that.
                if (Type.GetType("Mono.Runtime") != null) webServiceHost.Description.Endpoints[0].Behaviors.Add(new ForbiddenOnMono());
                // Keeps exception details out of the faults returned to callers.
                webServiceHost.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = false;
                // The host is opened before it is stored, so an open that fails leaves hosts
                // unchanged.
                webServiceHost.Open();

                productHost.SQLSafeHost = webServiceHost;
                hosts.Add(productId, productHost);

                _timer = new Timer(SynchronizeAction, productId, DueTime, Period);
				// The registration gets a product with no principal; only later requests supply
				// principals for syncing.
				var reg = new WidgetRegistrator(_host, null, new SyncProduct(Int32.Parse(productId), urlAuthority, null));
				reg.RegisterWidgets();

			}
			catch (Exception e)
			{
				eventLog1.WriteEntry(e.Message, EventLogEntryType.Error);
                throw;
            }
            

        }
        /// <summary>
        /// Makes a tick return at once while an earlier tick is still running through the product
        /// list.
        /// </summary>
        private static bool isRunning = false;
        /// <summary>
        /// Static and shared with the service; both sides touch it only under a lock on the set
        /// itself.
        /// </summary>
        static HashSet<SyncProduct> ProductsToSync = new HashSet<SyncProduct>();
        /// <summary>
        /// Holds at most one task per product id, so a product is not synced again while its last
        /// sync is still running.
        /// </summary>
        static ConcurrentDictionary<int, Task> _tasks = new ConcurrentDictionary<int, Task>();

        private void SynchronizeAction(object state)
        {
            if (isRunning)
            { return; }
            isRunning = true;
            try
            {
                if (ProductsToSync.Count != 0)
                {
                    // A copy taken under the lock that the service's requests add under.
                    SyncProduct[] products;
                    lock (ProductsToSync)
                        products = ProductsToSync.ToArray();
                    foreach (var prod in products)
                    {
                        // Gives each lambda its own copy of the loop variable.
                        var tempProd = prod;
                        if (!_tasks.ContainsKey(prod.ProductId))
                        {
                            _tasks.TryAdd(prod.ProductId, Task.Factory.StartNew(() =>
                            {
                                // Each Sync method catches and logs its own errors, so a failure
                                // in alerts still lets instances and licenses run.
                                SyncAlerts(tempProd);
                                SyncInstances(tempProd);
                                SyncLicenses(tempProd);
                            }
                                ));
                        }
                        else
                        {
                            var task = _tasks[prod.ProductId];
                            if (!SyncronizerHelper.TaskIsRunning(task))
                            {
                                // IsCompleted is also true for faulted tasks, so a sync that threw
                                // gets replaced on the next tick as well.
                                if (task.IsCanceled || task.IsCompleted)
                                {
                                    _tasks[prod.ProductId] = Task.Factory.StartNew(() =>
                                    {

                                        SyncAlerts(tempProd);
                                        SyncInstances(tempProd);
                                        SyncLicenses(tempProd);

                                    });
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Only errors from the scheduling itself reach here; errors inside the tasks are
                // logged by the Sync methods.
                eventLog1.WriteEntry(e.Message, EventLogEntryType.Error);
            }
            finally
            {
                // Cleared in finally so an exception cannot block every later tick.
                isRunning = false;
            }
        }

        /// <summary>
        /// Fetches the product's centralized license, maps it and points its RestURL at the product
        /// location. A null reply skips the host update.
        /// </summary>
        private void SyncLicenses(SyncProduct prd)
        {
            try
            {
                RestClient request = new RestClient(string.Format("{0}/ILicensingService/GetCentralizedLicenseInfo", prd.Location), HttpVerb.GET);
                var cwfLicResult = request.MakeRequest<CentralizedLicenseInfo>();
                if (cwfLicResult != null)
                {
                    var cwfLic = SyncronizerHelper.MapToCwfLicense(cwfLicResult);
                    cwfLic.RestURL = prd.Location;
                    cwfLic.WebURL = string.Empty;
                    var prodLic = new CreateLicense(cwfLic, prd.ProductId);
                    _host.SynchronizeLicense(prd.ProductId.ToString(), prodLic, prd.Principal);
                }
            }
            catch (Exception e)
            {
                eventLog1.WriteEntry(e.Message, EventLogEntryType.Error);
            }

        }

        /// <summary>
        /// Every alert status is mapped with the product id before the whole list goes to the host
        /// in one call.
        /// </summary>
        private void SyncAlerts(SyncProduct prd)
        {
            try
            {
                RestClient request = new RestClient(string.Format("{0}/IAlertService/Alerts/GetAlerts", prd.Location), HttpVerb.GET);
                var alertStatuses = request.MakeRequest<List<Melretro.SQLsafe.Services.Contracts.DataContracts.v1.AlertStatus>>();
                if (alertStatuses != null)
                {
                    var alerts = new Alerts(alertStatuses.Select(a => SyncronizerHelper.MapFromStatuses(a, prd.ProductId)).ToList());
                    _host.SynchronizeAlerts(prd.ProductId.ToString(), alerts, prd.Principal);
                }
            }
            catch (Exception e)
            {
                eventLog1.WriteEntry(e.Message, EventLogEntryType.Error);
            }
        }

		private void SyncInstances(SyncProduct prd)
		{
			try
			{
				RestClient request = new RestClient(string.Format("{0}/IInstanceService/GetManagedInstances", prd.Location), HttpVerb.GET);
				var instanceResult = request.MakeRequest<List<ManagedInstance>>();
				if (instanceResult != null)
				{
					CreateInstances instances = new CreateInstances(instanceResult.Select(SyncronizerHelper.MapToCoreInstance).ToList());
					_host.SynchronizeInstances(prd.ProductId.ToString(), instances, prd.Principal);
					_host.GetProductInstances(null, null, null, null, "true", prd.Principal);
					var insResult = _host.GetProductInstances(null, null, null, null, null, prd.Principal);
					// The join matches names exactly. For example, a host instance "SQL1" pairs
					// only with a managed instance named "SQL1", not "sql1".
					IEnumerable<ProductInstance> registeredInstances = from instance in insResult
															join inst in instanceResult on instance.Name equals inst.InstanceName
															select instance;
					
					List<RegisterProductInstance> regProdInstances = registeredInstances.Select(res => new RegisterProductInstance(res.Id)).ToList();

					foreach (var reg in regProdInstances)
					{
						// The query is deferred and runs again for each registration. The ids came
						// from that same join, so a match is found.
						string instanceName = registeredInstances.FirstOrDefault(p => p.Id == reg.InstanceId).Name;
						// Because the join found an exact name match, this case-insensitive First
						// always finds at least that one.
						ManagedInstance mi = instanceResult.First(p =>p.InstanceName.Equals(instanceName,StringComparison.CurrentCultureIgnoreCase));
						if(mi != null)
							reg.Status = mi.IsLicensed ? InstanceStatus.Managed : InstanceStatus.Unmanaged;
					}

					// Registration is skipped when no host instance matched a managed instance.
					if (regProdInstances.Count > 0)
					{
						_host.RegisterProductInstances(prd.ProductId.ToString(), new RegisterProductInstances(regProdInstances), prd.Principal);
					}
				}
			}
			catch (Exception e)
			{
				// Unlike the other Sync methods, this one also logs the stack trace.
				eventLog1.WriteEntry(String.Format("{0}{1}Stack Trace : {2}", e.Message, Environment.NewLine, e.StackTrace), EventLogEntryType.Error);
			}
		}

        public void StopWebServices(string productId)
        {
            try
            {
                SqlSafeHosts hosttoStop = null;
                if (hosts.TryGetValue(productId, out hosttoStop))
                {
                    StopHost(hosttoStop.SQLSafeHost);
                    hosts.Remove(productId);
                }
                else
                {
                    // An unknown product id ends up as a logged error, not an exception to the
                    // caller.
                    throw new Exception("Unable to Stop Web Services");
                }
            }
            catch (Exception e)
            {
                eventLog1.WriteEntry(e.Message, EventLogEntryType.Error);

            }
        }

        private void StopHost(WebServiceHost webServiceHost)
        {
            if (webServiceHost != null)
            {
                // Only an opened or opening host is closed; a host in any other state is left as
                // it is.
                if (webServiceHost.State == CommunicationState.Opened || webServiceHost.State == CommunicationState.Opening)
                {
                    webServiceHost.Close();
                }
            }
        }
        #region debugservice
        /// <summary>
        /// Runs the service in the console: it starts, waits for a single key and then stops.
        /// </summary>
        internal void RunFromConsole()
        {
            Console.WriteLine("\nService is running.  Press Ctrl-C to stop service.");

            OnStart(null);
            Console.ReadKey();
            OnStop();
        }
        #endregion
    }

    public class SqlSafeHosts
    {
        public WebServiceHost SQLSafeHost;
    }
    public enum HttpVerb
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
