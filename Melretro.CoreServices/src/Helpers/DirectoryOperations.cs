using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Melretro.CoreServices.Common;
using Ionic.Zip;
using Melretro.CoreServices.Helpers;
using PluginCommon;

namespace Melretro.CoreServices.Helpers
{
    internal static class DirectoryOperations
    {
        private static readonly TracerX.Logger LogX = TracerX.Logger.GetLogger("DirectoryOperations");

        // Extracting the received product bundle.
        public static void ProductExtracter(string fileName, bool isWarEnabled, bool isSelfHosted)
        {
            //Getting the zip file.
            string[] filePath = { AppDomain.CurrentDomain.BaseDirectory, fileName };
            var pathOfZippedFile = System.IO.Path.Combine(filePath);
            var baseDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                using (var zipFile = ZipFile.Read(pathOfZippedFile)) //using ionic dll
                {
                    foreach (var zip in zipFile)
                    {
                        if (!IsInsideDirectory(baseDirectoryPath, zip.FileName))
                        {
                            LogX.WarnFormat("Skipping zip entry {0} in {1} as it points outside the extraction folder", zip.FileName, fileName);
                            continue;
                        }
                        zip.Extract(baseDirectoryPath, ExtractExistingFileAction.DoNotOverwrite); // Extracting the zip from the path.
                    }
                }
            }
            catch (Exception ex)
            {
                LogX.WarnFormat("Error in Product Extracter. Exception: {0}", ex.Message);
                LogX.Debug(ex);
            }

            var productFolder = ProductFolderName(fileName);

            //if product is not self hosted i.e - it uses plug-in - Copies the AddIn file to NOT OVERWRITE AddIns folder.
            if (!isSelfHosted)
            {
                var filepath = AppDomain.CurrentDomain.BaseDirectory + "\\" + productFolder + "\\AddIns";
                if (Directory.GetFiles(filepath, "*.dll", SearchOption.AllDirectories).Length < 1)
                {
                    LogX.Error("The Addin folder exists but the dlls are not present");
                    throw new CoreWebFaultException(HttpStatusCode.BadRequest,
                        "Error occured trying to obtain the addin file. The Addin folder exists but the dlls are not present");
                }
                try
                {
                    DirectoryCopy(
                        AppDomain.CurrentDomain.BaseDirectory + "\\" + productFolder + "\\AddIns",
                        AppDomain.CurrentDomain.BaseDirectory + "\\ProductPlugins\\AddIns", true); //copying to this location
                }
                catch (Exception ex)
                {
                    LogX.Error("Error trying to copy the product addin file.", ex);
                    throw new CoreWebFaultException(HttpStatusCode.BadRequest,
                       "Error occured trying to read the passed addin file");
                }

            }
            //Copies the Jar file to NOT OVERWRITE Jar folder.
            try
            {
                DirectoryCopy(AppDomain.CurrentDomain.BaseDirectory + "\\" + productFolder + "\\Jars",
                    AppDomain.CurrentDomain.BaseDirectory + "\\ProductPlugins\\Jars", true);
            }
            catch (Exception ex)
            {
                LogX.Error("Error trying to copy the product JAR file.", ex);
                throw new CoreWebFaultException(HttpStatusCode.BadRequest,
                    "Error occured trying to read the passed JAR file");
            }

            if (isWarEnabled)
            {
                /*Copies the war file to the Tomcat Webapps folder DO NOT OVERWRITE*/
                try
                {
                    DirectoryCopy(
                        AppDomain.CurrentDomain.BaseDirectory + "\\" + productFolder + "\\War",
                        AppDomain.CurrentDomain.BaseDirectory + "\\ProductPlugins\\War", true);
                }
                catch (Exception ex)
                {
                    LogX.Error("Error trying to copy the product WAR file.", ex);
                    throw new CoreWebFaultException(HttpStatusCode.BadRequest,
                       "Error occured trying to read the passed WAR file");
                }
            }

        }

        /// <summary>
        /// Create CWF Zip.
        /// </summary>
        /// <param name="fileName">
        /// The file(directory) name.
        /// </param>
        public static void CreateZip(string fileName)
        {
            using (ZipFile zip = new ZipFile())
            {
                LogX.DebugFormat("File Name Path{0}", (AppDomain.CurrentDomain.BaseDirectory + "\\" + fileName));
                zip.AddDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\" + fileName);
                zip.Comment = "This zip was created at " + System.DateTime.Now.ToString("G");
                zip.Save(AppDomain.CurrentDomain.BaseDirectory + "\\" + fileName + ".zip");
            }
        }

        /// <summary>
        /// Create product Zip File. (Get/Download Bundle)
        /// </summary>
        /// <param name="product">
        /// The product.
        /// </param>
        public static void CreateProductZip(Product product)
        {
            // Creating sub-directory for AddIns, Jar and War
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\" + product.Name + "\\" + product.Name + "\\");

            if (!product.IsSelfHosted)
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\" + product.Name + "\\" + product.Name + "\\" + "AddIns");
            
                //Copying all the AddInFiles from AddIn folders to current product
                var source = AppDomain.CurrentDomain.BaseDirectory + "\\ProductPlugins\\AddIns\\" + product.Name + "-" + product.Version;
                DirectoryCopy(source,
                    AppDomain.CurrentDomain.BaseDirectory + product.Name + "\\" + product.Name + "\\AddIns" + "\\" + product.Name + "-" + product.Version,
                    true);
            }

            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\" + product.Name + "\\" + product.Name + "\\" + "Jars");
            
            // Creating the zip.
            File.Copy(product.JarFile, AppDomain.CurrentDomain.BaseDirectory +
                                       product.Name + "\\" + product.Name + "\\" + "Jars" + "\\" +
                                       GetJarFileName(product.JarFile), true);


            /*Creating the zip for products with war files*/
            if (product.IsWarEnabled)
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\" + product.Name + "\\" + product.Name + "\\" +
                                          "War");
                File.Copy(product.WarFilePath, AppDomain.CurrentDomain.BaseDirectory +
                                               product.Name + "\\" + product.Name + "\\" + "War" + "\\" +
                                               GetJarFileName(product.WarFilePath), true);
            }

            CreateZip(product.Name); //creating the zip (bundle).
        }

        // Checks that an entry name resolves to a location within the given directory.
        private static bool IsInsideDirectory(string baseDirectory, string entryName)
        {
            var basePath = Path.GetFullPath(baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        //Getting the JarFile name.
        public static string GetJarFileName(string jarfile)
        {
            var tokenizedJarFile = jarfile.Split('\\');
            return tokenizedJarFile[tokenizedJarFile.Length - 1];
        }

        /// <summary>
        /// Delete a zip file and extracted directory
        /// </summary>
        /// <param name="fileName">
        /// Name of file to be deleted
        /// </param>
        public static void DeleteZipDirectory(string fileName)
        {
            // Calculating product path from fileName
            var productFolder = ProductFolderName(fileName);

            // Deleting the zip file
            string[] filePath = { AppDomain.CurrentDomain.BaseDirectory, fileName };
            File.Delete(System.IO.Path.Combine(filePath));

            // Deleting the extracted folder
            string[] folderPath = { AppDomain.CurrentDomain.BaseDirectory, productFolder };
            DeleteDirectory(System.IO.Path.Combine(folderPath), true);
        }

        /// <summary>
        /// The product folder name.
        /// </summary>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        /// <exception cref="WebException">
        /// </exception>
        private static string ProductFolderName(string fileName)
        {
            //Product Naming Convention -- {MELRETRO_NAME}_{PRODUCT_NAME}-{PRODUCT_VERSION}.zip
            //Tokenizing the zip file name to remove '.zip'
            var tokenizedFile = fileName.Split(new[] { ".zip" }, StringSplitOptions.RemoveEmptyEntries);

            if (tokenizedFile.Length > 0)
            {
                return tokenizedFile[0];
            }

            //Log Error
            LogX.ErrorFormat("The posted file: {0} was not recognised", fileName);
            throw new WebException("The posted file was not recognised.", WebExceptionStatus.RequestCanceled);
        }

        /// <summary>
        /// Copy directory.
        /// </summary>
        /// <param name="sourceDirName">
        /// The source directory name.
        /// </param>
        /// <param name="destDirName">
        /// The destination directory name.
        /// </param>
        /// <param name="copySubDirs">
        /// The copy sub dirs.
        /// </param>
        /// <exception cref="DirectoryNotFoundException">
        /// </exception>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            var dirs = dir.GetDirectories();

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var destPath = Path.Combine(destDirName, file.Name);
                try
                {
                    file.CopyTo(destPath, false);
                }
                catch (IOException ex)
                {
                    LogX.WarnFormat("{0} File alreddy exists. Exception: {1}", destPath, ex.Message);
                    LogX.Debug(ex);
                    //ignore the file if already exists               	
                }
            }

            //Recursively Copying directory.
            if (copySubDirs)
            {
                foreach (var subdir in dirs)
                {
                    var destPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, destPath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// The delete directory.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        public static void DeleteDirectory(string path)
        {
            DeleteDirectory(path, false);
        }

        /// <summary>
        /// Delete Directory Recursively if required.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="recursive">
        /// The recursive.
        /// </param>
        public static void DeleteDirectory(string path, bool recursive)
        {
            // Delete all files and sub-folders?
            if (recursive)
            {
                var subfolders = Directory.GetDirectories(path);

                foreach (string s in subfolders)
                {
                    DeleteDirectory(s, recursive);
                }
            }

            var files = Directory.GetFiles(path);
            foreach (var file in files)
            {
                try
                {
                    File.GetAttributes(file);

                    File.SetAttributes(file, FileAttributes.Normal);

                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    LogX.WarnFormat("Unable to Set the Read Attribute. Exception: {0}", ex.Message);
                    LogX.Debug(ex);
                }
            }

            try
            {
                Directory.Delete(path);
            }
            catch (Exception ex)
            {
                LogX.WarnFormat("Unable to Delete the Directory.Exception: {0}", ex.Message);
                LogX.Debug(ex);
            }
        }

        /// <summary>
        /// Checks for the existence of PluginCommon.dll and if not copies it from CWF home folder to respective AddIn folder
        /// </summary>
        public static void copyPluginCommonToAddInFolders()
        {
            string[] addInFolders;
            //return list of subfolders present in AddIns folder
            addInFolders = Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory + "\\ProductPlugins\\AddIns");

            foreach (string folder in addInFolders)
            {
                try
                {
                    LogX.DebugFormat("Copying PluginCommon From {0} To {1}", AppDomain.CurrentDomain.BaseDirectory, folder);

                    //don't overwrite if already exists. Throw exception in that case
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginCommon.dll"), folder + @"\PluginCommon.dll", false);
                }
                catch (IOException ex)
                {
                    LogX.WarnFormat("Failed to copy PluginCommon dll. CWF will continue with the request as the required DLL is already present. {0}", ex.Message);
                    LogX.Debug(ex);
                }
               //copy will fail in 2 scenarios.
               //A) The destination file already exists - not an issue
               //B) CWF does not have permissions to access the folder
            }
        }
    }
}
