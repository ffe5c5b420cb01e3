/*
 * Takes five arguments (dashboard address, account, password, product location, display name) and
 * builds a CreateProduct record and a zip bundle of the built SQL safe add-in folder. It posts
 * both as one multipart form to the dashboard's product registration address and prints the reply.
 * It then asks the dashboard whether that product is available and returns 0 when it is, 1 when it
 * is not, and 2 on wrong usage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Ionic.Zip;
using Melretro.SQLsafe.CWFPlugin.Common;
using Melretro.SQLsafe.CWFPlugin.Common.Models;
using PluginCommon;

namespace RegisterSqlSafeProduct
{
    /// <summary>
    /// Registers the SQL safe add-in that the build laid out (the core services' ProductPlugins/AddIns/SQLSafe-9.1.0.65) as a product
    /// of a running dashboard through Melretro.SQLsafe.CWFPlugin.Common's calls, and prints the registered product.
    /// </summary>
    internal static class Program
    {
        private const string Bundle = "Melretro_SQLSafe-9.1.0.65";

        private static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine(@"Usage: RegisterSqlSafeProduct.exe http://HOST:PORT DOMAIN\user password http://HOST:PORT/SqlSafeRestService displayName");
                return 2;
            }
            var dashboard = new Uri(args[0]);
            // Only the host and port of the first argument are kept, so any path in the dashboard
            // address is dropped.
            var urls = new CwfUrlHelper(new HostUrlData { HostName = dashboard.Host, PortNumber = dashboard.Port.ToString() });
            var product = new CreateProduct
            {
                Name = "SQLSafe", ShortName = "SQLsafe", Version = "9.1.0.65", Location = args[3], ConnectionUser = args[1], ConnectionPassword = args[2],
                RestURL = "/SqlSafeRestService", WebURL = "/sqlsafe", IsTaggable = 1, RegistrationDateTime = DateTime.UtcNow
            };
            var json = new MemoryStream();
            // The record's JSON text goes into the form as the string field product, next to the
            // zip as the field file.
            new DataContractJsonSerializer(typeof(CreateProduct)).WriteObject(json, product);
            // The bundle is named after its root folder, which holds the add-in under AddIns and a Jars folder.
            var zip = new MemoryStream();
            using (var file = new ZipFile())
            {
                // The add-in folder is looked up four levels above the running executable's
                // directory, so the path resolves only when the tool runs from an output folder
                // that deep beside Melretro.CoreServices.
                file.AddDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "Melretro.CoreServices", "bin", "Debug",
                    "ProductPlugins", "AddIns", "SQLSafe-9.1.0.65"), Bundle + "/AddIns/SQLSafe-9.1.0.65");
                file.AddDirectoryByName(Bundle + "/Jars");
                file.Save(zip);
            }
            var form = new Dictionary<string, object>
            {
                { "product", Encoding.UTF8.GetString(json.ToArray()) }, { "file", new FileParameter(zip.ToArray(), Bundle + ".zip", "application/zip") }
            };
            using (var response = HttpWrapper.MultipartFormDataPost(urls.ProductRegistrationUrl() + "?displayName=" + Uri.EscapeDataString(args[4]),
                "RegisterSqlSafeProduct", form, args[1], args[2]))
                Console.WriteLine(new StreamReader(response.GetResponseStream()).ReadToEnd());
            // Looks up the same name, version and display name that were just registered, with the
            // same account and password.
            if (HttpWrapper.CheckIfGetResponseIsOk(urls.IsPruductAvailableUrl(product.Name, product.Version, args[4]), args[1], args[2]))
                return 0;
            Console.Error.WriteLine("The dashboard does not list the product.");
            return 1;
        }
    }
}
