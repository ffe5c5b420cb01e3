using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melretro.CoreServices.Helpers.Interfaces;
using TracerX;
using System.ServiceProcess;
using Melretro.CoreServices.Common;

using PluginCommon;

namespace Melretro.CoreServices.Helpers
{
    /// <summary>
    /// Helper class used in removing a product 
    /// </summary>
    public class ProductCleanupHelper : IProductCleanup
    {
        private readonly IRepository _repository;

        private readonly Logger _logger;

        /// <summary>
        /// Set by each Remove call and read later by background tasks. Calling Remove again on the
        /// same instance replaces the product those tasks still use.
        /// </summary>
        private Product _product;
        private readonly IWebAppServiceController _serviceController;

        private string ProductId
        {
            get { return Convert.ToString(_product.Id); }
        }

        public ProductCleanupHelper(IRepository repository, Logger logger, IWebAppServiceController serviceController)
        {
            _repository = repository;
            _logger = logger;
            _serviceController = serviceController;
        }

        public void Remove(Product product, bool notify = true)
        {
            _product = product;

            // Evaluated before the repository row is deleted.
            bool addInsFolderExists = WebHelper.CanAddinsBeDeleted(_product.Name, _product.Version);

            // A result of 0 selects full removal. Any other value only stops the web services of
            // non-self-hosted products.
            var result = CleanUpRepository(_product);

            if (notify)
            {
                _logger.InfoFormat("Notifying the product: {0} about successful unregistration.", product.Name);
                // Outside the try block. A failed notification throws out of Remove after the
                // repository delete, so no cleanup below is scheduled.
                NotificationHelper.ProductUnRegistration(product);
            }
            else
            {
                _logger.InfoFormat("Notification is disabled for the product: {0}.", product.Name);
            }

            // Only covers scheduling. Exceptions thrown inside the started tasks are not caught
            // here.
            try
            {
                // If result == 0 remove all associated resources
                if (result == 0)
                {
                    if(!_product.IsSelfHosted)
                    {
                        _logger.InfoFormat("Scheduling tasks to deactivate and delete addins for product {0} with instance name {1}", _product.Name, _product.InstanceName);
                        //deactivate the token
                        var deactivateTask = Task.Factory.StartNew(() =>
                        {
                            Productplugins.Instance.DeactivateToken(ProductId, _product.Name, _product.Version);
                        });

                        if (addInsFolderExists == true)
                        {
                            //Remove the addins only if the folder was present
                            Task.Factory.StartNew(() =>
                            {
                                // Folder deletion waits for token deactivation to finish first.
                                DeleteAddInFolder(deactivateTask);
                            });
                        }
                    }

                    // Runs for self-hosted products too.
                    DeleteJarFilesAsync();
                }
                else if(!_product.IsSelfHosted)
                {
                    // if we are not removing everything. Just stop the webapp service.  
                    Task.Factory.StartNew(() =>
                    {
                        Productplugins.Instance.StopProductWebServices(ProductId, _product.Name, _product.Version);
                    });
                }
                else
                {
                    _logger.InfoFormat("Product {0} with instance name {1} is a self hosted service. Not stopping the product addins.", _product.Name, _product.InstanceName);
                }
            }
            catch (Exception e)
            {
                _logger.WarnFormat("Error While Deactivating the Token: {0}", e.Message);
                _logger.Debug(e);
            }
        }

        /// <summary>
        /// Check if we need to remove the Jar from the filesystem. We check if other products painting on the same instance are installed
        /// </summary>
        /// <returns></returns>
        private bool NeedToRemoveJar()
        {
            return _repository.GetProductsCountThatUseJar(_product.JarFile)==0;
        }

        /// <summary>
        /// Schedules the removal of the jar files in async.
        /// </summary>
        private void DeleteJarFilesAsync()
        {
            new Task(DeleteJarFiles).Start();

        }

        /// <summary>
        /// Schedules the removal of the jar file
        /// </summary>
        private void DeleteJarFiles()
        {
            // A missing jar file on disk returns silently. The WAR file is then not queued either.
            if (string.IsNullOrEmpty(_product.JarFile))
            {
                _logger.WarnFormat("Product Id: {0} has no Jar files.",_product.Id);
                return;
            }

            if (!File.Exists(_product.JarFile))
            {
                return;
            }

            // Nothing is deleted here. The path is recorded in the repository for later removal.
            if (NeedToRemoveJar())
            {
                DeleteLater(_product.JarFile);
            }

            // We need to check for the WEB flag. If this flag is on, then we need to remove the zip file too.
            if (_product.IsWarEnabled)
            {
                _logger.Info("Deleting the WAR file for product : "+_product.Id);
                DeleteLater(_product.WarFilePath);
            }
        }

        /// <summary>
        /// A failure to record the path is logged and swallowed. That file is then never queued for
        /// deletion.
        /// </summary>
        private void DeleteLater(string filePath)
        {
            try
            {
                _logger.InfoFormat("Add removing file {0} to actions pool.", filePath);
                _repository.AddDeleteFileLater(filePath);
            }
            catch (Exception ex)
            {
                _logger.WarnFormat("Fail to add action for delayed file remove: {0}", ex.Message);
                _logger.Debug(ex);
            }

        }

        /// <summary>
        /// Delete the AddIn folder for the product
        /// </summary>
        private void DeleteAddInFolder(Task task)
        {
            // Example: BaseDirectory plus ProductPlugins\AddIns\ plus "Foo-1.2" for a product
            // named Foo at version 1.2.
            var path = new[]
            {
                AppDomain.CurrentDomain.BaseDirectory, @"ProductPlugins\AddIns\",
                _product.Name + "-" + _product.Version
            };

            // Outside the try block. If deactivation threw, WaitAll throws AggregateException and
            // the folder is left in place.
            Task.WaitAll(task); // we need to complete the addin deactivate

            try
            {
                DirectoryOperations.DeleteDirectory(Path.Combine(path));
            }
            catch(Exception ex)
            {
                _logger.WarnFormat("Fail to remove addin folder: {0}", ex.Message);
                _logger.Debug(ex);
            }
        }

        /// <summary>
        /// Cleans the product information from the repository.
        /// </summary>
        private static int CleanUpRepository(Product product)
        {
            // Returns the DeleteProduct result, which Remove compares with 0.
            return RepositoryHelper.DeleteProduct(product.Id);
        }
    }
}
