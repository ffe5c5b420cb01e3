/*
 * Wraps the SQL Server Reporting Services SOAP endpoints so reports can be listed per user,
 * deployed, and granted or revoked per user. Report and folder paths all hang off
 * Constants.SSRSBasePath as base/product/instance/report, and GetAllReportsFromFolder relies on
 * that depth to recover the product and instance of each report. Deployment creates the product
 * and instance folders first, then uploads the file and writes admin policies. Permission changes
 * read the current policy array of a catalog item, edit it in memory, and write the whole array
 * back with SetPolicies. One shared instance holds both service proxies, built once with the
 * configured network credentials.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Web.Services.Protocols;
using Microsoft.SqlServer.ReportingServices2010;
using Microsoft.SqlServer.ReportingExecutionServices2005;
using Role = Microsoft.SqlServer.ReportingServices2010.Role;
using Melretro.CoreServices.Common;
using PluginCommon;
using TracerX;
using Melretro.CoreServices.Helpers;
using Melretro.CoreServices.Common.Extensions;

namespace Melretro.CoreServices.SSRS
{
    internal class ReportingService
    {
        private static readonly Logger logger = Logger.GetLogger ("ReportingService");

        /// <summary>
        /// Volatile so a thread that skips the lock in Instance cannot see a reference to a
        /// half-constructed object.
        /// </summary>
        private static volatile  ReportingService instance;
        private static object syncRoot=new Object();
        private ReportingService2010 webService;
        private ReportExecutionService executionService;

        private ReportingService()
        {
            var credentials=new NetworkCredential (Constants.SSRSUsername, Constants.SSRSPassword);
            // Both proxies point at endpoints under the same configured web service URL and share
            // one credential object.
            webService =new ReportingService2010(Constants.SSRSWebserviceUrl+"/ReportService2010.asmx", credentials);
            executionService=new ReportExecutionService(Constants.SSRSWebserviceUrl+"/ReportExecution2005.asmx", credentials);
        }

        public static ReportingService Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids locking once the instance exists,
                // and the inner test stops two threads that both saw null from each building an
                // instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ReportingService();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets the deployed SSRS URLs
        /// </summary>
        /// <returns></returns>
        public SSRSConfigurations getSSRSConfigurations()
        {
            return new SSRSConfigurations (Constants.SSRSWebserviceUrl, Constants.SSRSReportManagerUrl);
        }

        public string getSSRSHomePage()
        {
            return Constants.SSRSReportManagerUrl + "/Pages/Folder.aspx";
        }

        public Reports getReportsForUser(User user, string reportId, string path = null)
        {
            // Normalises the folder: null or empty means the base path, the base path itself is
            // kept, and any other value is treated as relative, so "Sales" becomes base +
            // "/Sales".
            if (string.IsNullOrEmpty(path))
                path = Constants.SSRSBasePath;
            else if (!path.Equals(Constants.SSRSBasePath))
                path = Constants.SSRSBasePath+"/"+path;

            logger.DebugFormat("Obtaining reports for user {0} from path {1}.", user.Account, path);

            // Listing is recursive, so reports in every subfolder are checked, but
            // GetAllReportsFromFolder keeps only those at the product/instance depth.
            var reports = GetAllReportsFromFolder(path, true);
            // Check if user is a member of any AD group
            var groupUsers = WebHelper.getGroups(user.Account);
            var userReports = new Reports ();

            foreach (var report in reports)
            {
                bool inherit = false;
                logger.DebugFormat("Obtaining policies/permissions of the report {0}.", report.Path);
                var policies = webService.GetPolicies(report.Path, out inherit);
                // A report qualifies if any policy names the user directly (case-insensitive) or
                // names one of the user's groups; groupUsers may be null, in which case only the
                // direct match counts.
                foreach (var policy in policies)
                {
                    if (policy.GroupUserName.Equals(user.Account, StringComparison.OrdinalIgnoreCase) ||
                        (groupUsers != null && groupUsers.Contains(policy.GroupUserName)))
                    {
                        // With no reportId every permitted report is returned; with a reportId
                        // only the matching one is, though policies are still fetched for every
                        // report in the folder.
                        if (reportId == null)
                        {
                            userReports.Add(report);
                            // Break after the first matching policy so a report is added at most
                            // once even if the user and several groups all have policies.
                            break;
                        }
                        else if (reportId.Equals(report.Id))
                        {                          
                            userReports.Add(report);
                            break;
                        }
                    }
                }
            }
            return userReports;
        }

        public List<string> GetAllFolders()
        {
            var folder = Constants.SSRSBasePath;
            logger.Debug("Obtaining folders in SSRS Directory");
            // Recursive listing, so nested folders are returned too, each as its full catalog
            // path.
            var items = webService.ListChildren(folder, true);
            var folders = new List<string>();
            foreach (CatalogItem itm in items)
            {
                if (itm.TypeName.Equals("Folder"))
                    folders.Add(itm.Path);
            }
            return folders;     
        }

        /// <summary>
        /// Upload and deploy the .rdl, .png files (SSRS Report) to the target product and instance folder
        /// </summary>
        /// <param name="uploadData"></param>
        /// <returns></returns>
        public bool DeploySSRSReport(UploadReportData uploadData)
        {
            Warning[] warnings = null;
            string parentFolder = null;
            try
            {
                //convert file contents to bytes
                var fileBytes = System.Text.Encoding.UTF8.GetBytes(uploadData.FileContents);

                //create folder hierachy
                var product = RepositoryHelper.GetProduct(uploadData.ProductId);
                parentFolder = Constants.SSRSBasePath + "/" + product.Name + "/" + product.InstanceName;
                // Creates the product and instance folders if missing, which must happen before
                // the item is created inside them.
                CreateReportFolderForProduct(product.Name, product.InstanceName);

                webService.CreateCatalogItem("Report", uploadData.FileName, parentFolder, uploadData.OverwriteReport, fileBytes, null, out warnings);

                //Set CWF and product admins with Admin permission on the deployed report
                var productAdmins = RepositoryHelper.GetCWFandProductAdministratorsForProduct(product.Id);
                var policyList = new List<Policy>();
                foreach (var admin in productAdmins)
                {
                    var policy = new Policy();
                    policy.GroupUserName = admin.Account;
                    var role = new Role ();
                    role.Name = ReportRolesEnum.ReportAdmin.GetDescription();
                    var roles = new Role[] { role };
                    policy.Roles = roles;
                    policyList.Add(policy);
                }
                webService.SetPolicies(parentFolder, policyList.ToArray());
            }
            catch (Exception e)
            {
                logger.Error("Unable to deploy the report.", e);
                // SSRS faults are classified by message text: an existing item maps to 406, an
                // oversized request to 406, and anything else to 500 with the raw message.
                if (e.Message.Contains("The item '" + parentFolder + "/" + uploadData.FileName + "' already exists"))
                    throw new CoreWebFaultException(HttpStatusCode.NotAcceptable, "Deployment failed. The provided report already exists.");
                if(e.Message.Contains("Maximum request length exceeded"))
                    throw new CoreWebFaultException(HttpStatusCode.NotAcceptable, "Deployment failed. The provided file exceeds the maximum file size allowed.");
                throw new CoreWebFaultException(HttpStatusCode.InternalServerError, e.Message);
            }
            // Only reached on success; every failure path throws instead of returning false.
            return true;
        }

        public Reports GetAllReportsFromFolder(string folder, bool recursive)
        {
            var items=webService.ListChildren(folder, recursive);
            var reports = new Reports();
            Product product = null;
            foreach (CatalogItem itm in items)
            {
                if (itm.TypeName.Equals("Report"))
                {
                    var path = itm.Path;
                    // Paths start with "/", so "/a/b/Prod/Inst/Rpt" splits into "", "a", "b",
                    // "Prod", "Inst", "Rpt"; index 3 is read as the product and 4 as the instance,
                    // and reports at any other depth are skipped.
                    var splitArray = path.Split('/');
                    var productName = string.Empty;
                    var instanceName = string.Empty;
                    if (splitArray.Length == 6)
                    {
                        productName = splitArray[3];
                        instanceName = splitArray[4];

                        // Caches the last product looked up, so consecutive reports in the same
                        // instance folder cost one repository call; a null result is looked up
                        // again on the next report.
                        if (product == null || !product.Name.Equals(productName) || !product.InstanceName.Equals(instanceName))
                            product = RepositoryHelper.GetProduct (productName, instanceName);

                        // Reports whose product/instance pair is not found in the repository are
                        // left out.
                        if (product != null)
                            reports.Add (new Report(itm.ID, itm.Name, Constants.SSRSWebserviceUrl+"/Pages/ReportViewer.aspx?"+itm.Path, itm.Description, itm.CreatedBy, itm.Path, itm.ModifiedDate, itm.Path, product.Id, productName, instanceName));
                    }
                }
            }
            return reports;
        }
        
        /// <summary>
        /// Give read and read/admin permission
        /// </summary>
        /// <param name="addReportPermission"></param>
        internal void SetReportPermission(AddReportPermission addReportPermission)
        {
            // Validated up front because later steps read User.Account.
            if (addReportPermission.User == null)
            {
                var errorMessage = "User cannot be null";
                logger.ErrorFormat(errorMessage);
                throw new CoreWebFaultException(HttpStatusCode.BadRequest, errorMessage);
            }
            // All policy arrays are built and every report checked before any write, so a missing
            // report aborts the call without changing permissions on any report.
            var policyDictinary = GetPoliciesWithNewPermission(addReportPermission);
            foreach (var report in addReportPermission.Reports)
            {
                // Looks up by report name, matching the key used when the dictionary was built.
                webService.SetPolicies(report.Path, policyDictinary[report.Name]);
            }
        }

        private Dictionary<string, Policy[]> GetPoliciesWithNewPermission(AddReportPermission addReportPermission)
        {
            var inherit = false;
            Dictionary<string,Policy[]> returnDictionary=new Dictionary<string, Policy[]>();
            Role[] roles = null;
            // CWF and product administrators get the admin role; every other product role gets
            // read-only.
            if (addReportPermission.UserProductRole == UserRolesEnum.CWFAdministrator || addReportPermission.UserProductRole == UserRolesEnum.ProductAdministrator)
                roles = GetAdminRoles ();
            else
                roles=GetReadonlyRoles();

            var parentFolder = Constants.SSRSBasePath + "/" + addReportPermission.Product.Name + "/" + addReportPermission.Product.InstanceName;
            // Non-recursive listing, so a report counts only if it sits directly in the instance
            // folder. Both the name and the caller's path must match a child item.
            var childReports = webService.ListChildren(parentFolder, false);
            foreach (var report in addReportPermission.Reports)
            {
               // The path comparison ignores case, the name comparison does not.
               if(!childReports.Any(x => x.Name == report.Name && string.Equals(x.Path, report.Path, StringComparison.OrdinalIgnoreCase)))
               {
                    var errorMessage=string.Format("The report: {0} doesnot exist in the folder: {1}", report.Name, addReportPermission.Product.Name);
                    logger.Error(errorMessage);
                    throw new CoreWebFaultException(HttpStatusCode.BadRequest, errorMessage);
               }

                var policies = webService.GetPolicies(report.Path, out inherit);
                // An existing policy for the user has its roles replaced, so granting read to a
                // current admin downgrades them rather than adding a second policy.
                var currentPolicie = policies.Where(obj => obj.GroupUserName.Equals(addReportPermission.User.Account, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                if (currentPolicie != null)
                    currentPolicie.Roles = roles;
                else
                {
                    var newIndex = policies.Length;
                    // Appends the new policy by growing the array by one; a report with three
                    // policies ends up with four.
                    Array.Resize(ref policies, newIndex + 1);
                    policies[newIndex] = new Policy();
                    policies[newIndex].GroupUserName = addReportPermission.User.Account;
                    policies[newIndex].Roles = roles;
                }
                // Throws if the same report name appears twice in the request.
                returnDictionary.Add (report.Name, policies);
            }
            return returnDictionary;
        }
        
        /// <summary>
        /// Revoke read/write permission for the user to all the folder and its child catalog items
        /// </summary>
        /// <param name="userName"></param>
        public void RevokeAllFolderPermissionOfUser(string userName)
        {
            logger.InfoFormat("Revoking all report permissions of User :{0}",userName);
            //check if user have any policies on parent folder
            var products = RepositoryHelper.GetProducts(false);

            foreach (var product in products)
            {
                var path = Constants.SSRSBasePath + "/" + product.Name + "/" + product.InstanceName;
                // True whenever the folder's policies could be read, not only when the user had a
                // policy there.
                var isPolicyFound = RevokeUserPermissionForCatalog(userName, path);

                if (isPolicyFound)
                {
                    //find reports bound to this folder and revoke user permission to those reports manually
                    var childReports = webService.ListChildren(path, true);
                    foreach (var report in childReports)
                    {
                        if (report.TypeName.Equals("Report"))
                        {
                            RevokeUserPermissionForCatalog(userName, report.Path);
                        }
                    }
                }
            }
        }

        public bool RevokeUserPermissionForCatalog(string userName, string catalogPath)
        {
            Policy[] policies = null;
            var inherit = false;
            try
            {
                // A SOAP fault here is taken as "item not found" and reported as false; other
                // exceptions propagate to the caller.
                policies = webService.GetPolicies(catalogPath, out inherit);
            }
            catch (SoapException e)
            {
                logger.InfoFormat("The file/folder:{0} not found\nException: {1}", catalogPath, Misc.GetInnerExceptionMessage(e));
                return false;
            }

            if (policies != null)
            {
                // Drops every policy whose name equals the user, ignoring case, and writes back
                // the rest even if nothing was removed.
                var newPolicies = policies.Where(policy => !policy.GroupUserName.Equals(userName, StringComparison.CurrentCultureIgnoreCase)).ToArray();
                webService.SetPolicies(catalogPath, newPolicies);
            }
            return true;
        }

        private Role[] GetReadonlyRoles()
        {
            // Both role helpers return a fresh one-element array each call, so callers may assign
            // it to a policy without sharing it.
            var roles = new Role[] { new Role() };
            roles[0].Name = ReportRolesEnum.ReportRead.GetDescription();
            return roles;
        }

        private Role[] GetAdminRoles()
        {
            var roles = new Role[] { new Role() };
            roles[0].Name = ReportRolesEnum.ReportAdmin.GetDescription();
            return roles;
        }

        #region SSRS Folder Related Utility methods
        /// <summary>
        /// Skips creation of the folder if folder already exists
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="parentPath"></param>
        /// <param name="folderDescription"></param>
        public void CreateReportFolder(string folderName, string parentPath, string folderDescription)
        {
            // A null parent means the base folder; other parents must already exist for
            // ListChildren to succeed.
            if(parentPath==null)
                parentPath=Constants.SSRSBasePath;
            var items=webService.ListChildren(parentPath, false);
            // Only direct children are checked, and the name match is case-sensitive, so a folder
            // differing only in case is not seen as existing.
            var folder=items.Where(x=>x.Name.Equals(folderName)).FirstOrDefault();

            if (folder == null)
            {
                logger.InfoFormat("Creating folder:{0}", folderName);
                webService.CreateFolder(folderName, parentPath, new[] { new Property() { Name = "Description", Value = folderDescription } });
            }
            else
            {
                logger.InfoFormat("Folder:{0} already exists.", folderName);
            }
        }

        /// <summary>
        /// Utility method to create SSRS folder heirarchy for products
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="instanceName"></param>
        internal void CreateReportFolderForProduct(string productName, string instanceName)
        {
            // Order matters: the product folder must exist before the instance folder is created
            // beneath it, and both calls are no-ops when the folder is already there.
            CreateReportFolder(productName, Constants.SSRSBasePath, "Directory to deploy reports for " + productName);
            CreateReportFolder(instanceName, Constants.SSRSBasePath + "/" + productName, "Directory to deploy reports for " + productName + "(" + instanceName + ")");
        }
        #endregion
    }
}
