// Stands in for the SQL safe management service's REST API, as far as the SQL safe add-in calls it: the three
// routes its synchronisation reads (alerts, managed instances, the centralized licence) answered in WCF's JSON
// (DataContractJsonSerializer over Melretro.SQLsafe.Services.Contracts's contracts) from a data file, and the dashboard's CWF/Properties
// notification, which is only logged. Any other route answers 404.
//   mono SqlSafeManagementService.exe <port> [data.json]     (listens on http://127.0.0.1:<port>/)
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Instance;
using Melretro.SQLsafe.Services.Contracts.DataContracts.v1.Licensing;

namespace SqlSafeManagementService
{
    /// <summary>The data file: what the service answers, written as WCF writes the contracts.</summary>
    [DataContract]
    public class Data
    {
        [DataMember] public AlertStatus[] Alerts { get; set; }
        [DataMember] public ManagedInstance[] Instances { get; set; }
        [DataMember] public CentralizedLicenseInfo License { get; set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            Data data;
            using (var stream = File.OpenRead(file))
                data = (Data)new DataContractJsonSerializer(typeof(Data)).ReadObject(stream);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("SQL safe management stand-in on http://127.0.0.1:{0}/ ({1})", args[0], file);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                string path = request.Url.AbsolutePath.TrimEnd('/');
                object reply = null;
                if (request.HttpMethod == "GET" && path.EndsWith("/IAlertService/Alerts/GetAlerts"))
                    reply = data.Alerts;
                else if (request.HttpMethod == "GET" && path.EndsWith("/IInstanceService/GetManagedInstances"))
                    reply = data.Instances;
                else if (request.HttpMethod == "GET" && path.EndsWith("/ILicensingService/GetCentralizedLicenseInfo"))
                    reply = data.License;
                else if (request.HttpMethod == "POST" && path.EndsWith("/CWF/Properties"))
                    reply = "";
                Console.WriteLine("{0} {1} {2} {3}", DateTime.UtcNow.ToString("o"), request.HttpMethod, request.Url.PathAndQuery, reply == null ? 404 : 200);
                if (reply is string)
                    Console.WriteLine(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                else if (reply != null)
                {
                    context.Response.ContentType = "application/json; charset=utf-8";
                    new DataContractJsonSerializer(reply.GetType()).WriteObject(context.Response.OutputStream, reply);
                }
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }
    }
}
