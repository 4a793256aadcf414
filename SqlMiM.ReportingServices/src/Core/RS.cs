/*
 * Copies Reporting Services catalog items between the report server and a local folder tree, in
 * both directions. Export methods map an item's catalog path to a local path with LocalPath, fetch
 * its definition through the ReportingService2005 proxy, and write it to disk. Import methods read
 * those files back and create the item under its parent catalog path. Each transfer is wrapped in
 * Run, which turns the outcome or any exception into a ResultWarning, so no error escapes.
 * GetChildrenItems lists a folder on the server, and GetDirectoryItems lists the same shape from
 * disk, so one tree walk can drive either export or import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using SqlMiM.Common.Trace;
using SqlMiM.ReportingServices.SqlRs;

namespace SqlMiM.ReportingServices.Core
{
    /// <summary>
    /// Moves catalog items between the report server and a folder: each catalog folder is a
    /// folder, each report, data source and model a file named after it with its extension, each
    /// resource a file of its own name.
    /// </summary>
    public class RS
    {
        /// <summary>
        /// GetDirectoryItems compares lowercased extensions with these values. A file whose
        /// extension matches none of them is treated as a resource.
        /// </summary>
        const string ReportExtension = ".rdl", DataSourceExtension = ".rds", ModelExtension = ".smdl";

        static RS current;
        public static RS Current
        {
            get
            {
                if (current == null)
                    current = new RS();
                return current;
            }
        }

        /// <summary>
        /// The web service address of the settings (the program's config file can change it).
        /// </summary>
        public string GetReportingServicesWebServiceUrl()
        {
            return Properties.Settings.Default.SqlMiM_ReportingServices_SqlRs_ReportingService2005;
        }

        /// <summary>
        /// The items of one catalog folder. Returns null after a failure, which is notified.
        /// </summary>
        public List<CatalogItem> GetChildrenItems(string url, string path)
        {
            try
            {
                ReportingService2005 rs = new ReportingService2005();
                rs.Url = url;
                // Calls to the service run under the current Windows identity.
                rs.Credentials = CredentialCache.DefaultCredentials;
                // Passing false lists only the folder's direct children, not its whole subtree.
                CatalogItem[] items = rs.ListChildren(path, false);
                return items == null ? null : items.ToList();
            }
            catch (Exception ex)
            {
                Notifier.Current.Notify(ex);
            }
            return null;
        }

        /// <summary>
        /// The items that an export wrote for one catalog folder: sub-folders, then files, by name.
        /// </summary>
        public List<CatalogItem> GetDirectoryItems(string directory, string path)
        {
            // For example, directory C:\out and path "/Sales" give C:\out\Sales.
            string folder = LocalPath(directory, path);
            List<CatalogItem> items = new List<CatalogItem>();
            // Entries are sorted by full path, which inside one folder is the same as sorting by
            // name. The catalog path is built from the parent catalog path, not the local one.
            foreach (string subFolder in Directory.GetDirectories(folder).OrderBy(f => f))
                items.Add(new CatalogItem() { Name = Path.GetFileName(subFolder), Path = ChildPath(path, Path.GetFileName(subFolder)), Type = ItemTypeEnum.Folder });
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                // For example, "Q1.RDL" lowercases to ".rdl" and becomes a Report named "Q1". A
                // file named "logo.png" becomes a Resource.
                ItemTypeEnum type = extension == ReportExtension ? ItemTypeEnum.Report
                    : extension == DataSourceExtension ? ItemTypeEnum.DataSource
                    : extension == ModelExtension ? ItemTypeEnum.Model : ItemTypeEnum.Resource;
                // Resources are exported under their catalog name with no extension added, so the
                // full file name is their name. Other types drop the extension that export
                // appended.
                string name = type == ItemTypeEnum.Resource ? Path.GetFileName(file) : Path.GetFileNameWithoutExtension(file);
                items.Add(new CatalogItem() { Name = name, Path = ChildPath(path, name), Type = type });
            }
            return items;
        }

        /// <summary>
        /// Empties the directory, creating it when it is missing.
        /// </summary>
        public void ClearDirectory(string directory)
        {
            // CreateDirectory does nothing when the folder already exists, so clearing an existing
            // folder and preparing a new one share this path.
            Directory.CreateDirectory(directory);
            foreach (string file in Directory.GetFiles(directory))
                File.Delete(file);
            // The recursive delete removes each sub-folder together with everything inside it.
            foreach (string folder in Directory.GetDirectories(directory))
                Directory.Delete(folder, true);
        }

        public ResultWarning ExportDirectory(ReportingService2005 rs, CatalogItem item, string outputDirectory)
        {
            return Run(item, "exported", () =>
            {
                // Only the local folder is created, so a catalog folder with no items still
                // appears on disk.
                Directory.CreateDirectory(LocalPath(outputDirectory, item.Path));
                return ResultWarningType.Completed;
            });
        }

        public ResultWarning ExportReport(ReportingService2005 rs, CatalogItem item, string outputDirectory)
        {
            // Write returns NoDataFound instead of creating a file when the server returns no
            // definition.
            return Run(item, "exported", () => Write(LocalPath(outputDirectory, item.Path) + ReportExtension, rs.GetReportDefinition(item.Path)));
        }

        public ResultWarning ExportModel(ReportingService2005 rs, CatalogItem item, string outputDirectory)
        {
            return Run(item, "exported", () => Write(LocalPath(outputDirectory, item.Path) + ModelExtension, rs.GetModelDefinition(item.Path)));
        }

        public ResultWarning ExportRessource(ReportingService2005 rs, CatalogItem item, string outputDirectory)
        {
            string mimeType;
            // The resource is written under its own name with nothing appended, which matches how
            // GetDirectoryItems reads resources back.
            return Run(item, "exported", () => Write(LocalPath(outputDirectory, item.Path), rs.GetResourceContents(item.Path, out mimeType)));
        }

        /// <summary>
        /// The server never gives a stored password back, so a data source that stores its
        /// credentials is written without one and reported as needing it.
        /// </summary>
        public ResultWarning ExportDataSource(ReportingService2005 rs, CatalogItem item, string outputDirectory)
        {
            return Run(item, "exported", () =>
            {
                DataSourceDefinition definition = rs.GetDataSourceContents(item.Path);
                if (definition == null)
                    return ResultWarningType.NoDataFound;
                string file = LocalPath(outputDirectory, item.Path) + DataSourceExtension;
                // Write is not used here, so the parent folder has to be created explicitly.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (FileStream stream = File.Create(file))
                    new XmlSerializer(typeof(DataSourceDefinition)).Serialize(stream, definition);
                // The definition is serialized as XML through the proxy's own type, which
                // ImportDataSource deserializes back.
                return definition.CredentialRetrieval == CredentialRetrievalEnum.Store ? ResultWarningType.DataSourcePasswordMustBeSupplied : ResultWarningType.Completed;
            });
        }

        public ResultWarning ImportDirectory(ReportingService2005 rs, CatalogItem item, string inputDirectory)
        {
            return Run(item, "imported", () =>
            {
                // The folder is created under its parent path. For example, "/Sales/East" creates
                // "East" inside "/Sales".
                rs.CreateFolder(item.Name, ParentPath(item.Path), null);
                return ResultWarningType.Completed;
            });
        }

        public ResultWarning ImportReport(ReportingService2005 rs, CatalogItem item, string inputDirectory)
        {
            return Run(item, "imported", () =>
            {
                // With overwrite set to false, an item that already exists makes the server raise
                // a SoapException, which Run reports as ItemAlreadyExists.
                rs.CreateReport(item.Name, ParentPath(item.Path), false, File.ReadAllBytes(LocalPath(inputDirectory, item.Path) + ReportExtension), null);
                return ResultWarningType.Completed;
            });
        }

        public ResultWarning ImportModel(ReportingService2005 rs, CatalogItem item, string inputDirectory)
        {
            return Run(item, "imported", () =>
            {
                rs.CreateModel(item.Name, ParentPath(item.Path), File.ReadAllBytes(LocalPath(inputDirectory, item.Path) + ModelExtension), null);
                return ResultWarningType.Completed;
            });
        }

        public ResultWarning ImportResource(ReportingService2005 rs, CatalogItem item, string inputDirectory)
        {
            return Run(item, "imported", () =>
            {
                // The MIME type is inferred from the extension in the item's name.
                rs.CreateResource(item.Name, ParentPath(item.Path), false, File.ReadAllBytes(LocalPath(inputDirectory, item.Path)), MimeMapping.GetMimeMapping(item.Name), null);
                return ResultWarningType.Completed;
            });
        }

        public ResultWarning ImportDataSource(ReportingService2005 rs, CatalogItem item, string inputDirectory)
        {
            return Run(item, "imported", () =>
            {
                DataSourceDefinition definition;
                using (FileStream stream = File.OpenRead(LocalPath(inputDirectory, item.Path) + DataSourceExtension))
                    definition = (DataSourceDefinition)new XmlSerializer(typeof(DataSourceDefinition)).Deserialize(stream);
                rs.CreateDataSource(item.Name, ParentPath(item.Path), false, definition, null);
                return ResultWarningType.Completed;
            });
        }

        /// <summary>
        /// Shared by the report, model and resource exports. It creates the parent folder before
        /// writing the bytes.
        /// </summary>
        static ResultWarningType Write(string file, byte[] contents)
        {
            if (contents == null)
                return ResultWarningType.NoDataFound;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, contents);
            return ResultWarningType.Completed;
        }

        /// <summary>
        /// Runs one item's transfer and tells how it ended. A server fault for an item that is
        /// there already is ItemAlreadyExists.
        /// </summary>
        static ResultWarning Run(CatalogItem item, string done, Func<ResultWarningType> transfer)
        {
            ResultWarning result = new ResultWarning();
            try
            {
                // A transfer returns its own outcome, such as NoDataFound or
                // DataSourcePasswordMustBeSupplied. Only Completed gets the short success message.
                result.Type = transfer();
                // For example, "/Sales/Q1" gives "/Sales/Q1 exported" when Completed and
                // "/Sales/Q1: NoDataFound" otherwise.
                result.Message = result.Type == ResultWarningType.Completed ? item.Path + " " + done : item.Path + ": " + result.Type;
            }
            catch (Exception ex)
            {
                // The exception is stored, not rethrown, so callers branch on Type.
                result.Exception = ex;
                result.Message = item.Path + ": " + ex.Message;
                SoapException soapException = ex as SoapException;
                // The server reports an existing item through the detail XML of the fault, so the
                // code looks for rsItemAlreadyExists there.
                if (soapException != null)
                    result.Type = soapException.Detail != null && soapException.Detail.InnerXml.Contains("rsItemAlreadyExists") ? ResultWarningType.ItemAlreadyExists : ResultWarningType.SoapException;
                else if (ex is WebException)
                    result.Type = ResultWarningType.WebException;
                else if (ex is IOException)
                    result.Type = ResultWarningType.IOException;
                else
                    result.Type = ResultWarningType.Exception;
            }
            return result;
        }

        static string LocalPath(string directory, string catalogPath)
        {
            // The leading slash must be trimmed: "\Sales\Q1" would be a rooted path, and
            // Path.Combine would then discard the directory. For example, "/Sales/Q1" becomes
            // Sales\Q1 under the directory.
            return Path.Combine(directory, catalogPath.Trim('/').Replace('/', Path.DirectorySeparatorChar));
        }

        static string ChildPath(string parent, string name)
        {
            // Trimming the trailing slash stops the root from producing a double slash: parent "/"
            // and name "Sales" give "/Sales".
            return parent.TrimEnd('/') + "/" + name;
        }

        static string ParentPath(string catalogPath)
        {
            int slash = catalogPath.LastIndexOf('/');
            // For example, "/Sales/Q1" gives "/Sales", while "/Sales" (slash at index 0) and a
            // path with no slash both give the root "/".
            return slash <= 0 ? "/" : catalogPath.Substring(0, slash);
        }
    }
}
