/*
 * Loads the report server catalog as a checkable tree and exports the ticked items into a chosen
 * local directory. Loading runs GetRecursiveCatalogItems on a background worker and swaps in a new
 * Catalog. Exporting runs a second worker that clears the directory and walks the tree with
 * RecurseWriteCatalog, calling one RS export per item type. Each outcome is marshalled through
 * ReportProgress to the starting thread and added to ResultWarnings. The IsLoadingCatalog and
 * IsGenerating flags bracket both workers and gate CanWriteCatalog, so an export cannot overlap a
 * load or another export.
 */
using System;
using System.Collections.Generic;
using MvvmFoundation.Wpf;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using SqlMiM.Common.Trace;
using SqlMiM.ReportingServices.SqlRs;
using SqlMiM.ReportingServices.Core;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Forms;
using SqlMiM.ReportingServices.ReportExportPlugin;

namespace SqlMiM.ReportingServices.ReportExportToSharepoint
{
    public class ViewModel : ObservableObject
    {
        private ReportingService2005 rs;

        /// <summary>
        /// Created anew by each WriteCatalog call and used by RecurseWriteCatalog to report
        /// results, so it must be in place before the walk runs.
        /// </summary>
        private BackgroundWorker workerWriterCatalog;

        /// <summary>
        /// Read directly by AsyncWriteCatalog on the worker thread when it sets up its proxy.
        /// </summary>
        private string webServiceUrl;
        private string outputDirectory;
        private bool isLoadingCatalog;
        /// <summary>
        /// Starts true and turns false when a refresh begins; nothing here restores it.
        /// </summary>
        private bool isFirstLoad;
        private bool isGenerating;
        /// <summary>
        /// Stays null until a refresh assigns it, and CanWriteCatalog rejects both null and empty.
        /// </summary>
        private ObservableCollection<CatalogItemViewModel> catalog;
        private ObservableCollection<ResultWarningViewModel> resultWarnings;

        /// <summary>
        /// These fields are filled on the first read of the matching command property and then
        /// reused.
        /// </summary>
        private RelayCommand refrehCatalogCommand;
        private RelayCommand navigateWebServiceCommand;
        private RelayCommand outputDirectoryCommand;
        private RelayCommand writeCatalogCommand;

        #region constructor

        public ViewModel()
        {
            // The initial URL comes from the RS helper; the public setter can replace it later.
            WebServiceUrl = RS.Current.GetReportingServicesWebServiceUrl();

            IsLoadingCatalog = false;
            IsFirstLoad = true;
            IsGenerating = false;

            // An empty list is ready for the view before any export.
            ResultWarnings = new ObservableCollection<ResultWarningViewModel>();
        }

        #endregion

        #region members

        public string WebServiceUrl
        {
            get { return webServiceUrl; }
            set
            {
                webServiceUrl = value;
                RaisePropertyChanged("WebServiceUrl");
            }
        }

        public string OutputDirectory
        {
            get { return outputDirectory; }
            set
            {
                outputDirectory = value;
                RaisePropertyChanged("OutputDirectory");
            }
        }

        public bool IsLoadingCatalog
        {
            get { return isLoadingCatalog; }
            set
            {
                isLoadingCatalog = value;
                RaisePropertyChanged("IsLoadingCatalog");
            }
        }

        public bool IsFirstLoad
        {
            get { return isFirstLoad; }
            set
            {
                isFirstLoad = value;
                RaisePropertyChanged("IsFirstLoad");
            }
        }

        public bool IsGenerating
        {
            get { return isGenerating; }
            set
            {
                isGenerating = value;
                RaisePropertyChanged("IsGenerating");
            }
        }

        public ObservableCollection<CatalogItemViewModel> Catalog 
        {
            get { return catalog; }
            set 
            {
                catalog = value;
                RaisePropertyChanged("Catalog");
            }
        }

        public ObservableCollection<ResultWarningViewModel> ResultWarnings
        {
            get { return resultWarnings; }
            set
            {
                resultWarnings = value;
                RaisePropertyChanged("ResultWarnings");
            }
        }

        public ICommand NavigateWebServiceCommand
        {
            get
            {
                if (navigateWebServiceCommand == null)
                {
                    navigateWebServiceCommand = new RelayCommand(NavigateWebServiceUrl, CanNavigateWebServiceUrl);
                }
                return navigateWebServiceCommand;
            }
        }

        /// <summary>
        /// Refresh shares the navigation predicate, so it is enabled only for a non-empty
        /// WebServiceUrl.
        /// </summary>
        public ICommand RefrehCatalogCommand
        {
            get
            {
                if (refrehCatalogCommand == null)
                {
                    refrehCatalogCommand = new RelayCommand(RefreshCatalog, CanNavigateWebServiceUrl);
                }
                return refrehCatalogCommand;
            }
        }

        /// <summary>
        /// Without a CanExecute predicate, the directory picker can be opened at any time,
        /// including during an export.
        /// </summary>
        public ICommand OutputDirectoryCommand
        {
            get
            {
                if (outputDirectoryCommand == null)
                {
                    outputDirectoryCommand = new RelayCommand(GetOutputDirectoryCommand);
                }
                return outputDirectoryCommand;
            }
        }

        public ICommand WriteCatalogCommand
        {
            get
            {
                if (writeCatalogCommand == null)
                {
                    writeCatalogCommand = new RelayCommand(WriteCatalog, CanWriteCatalog);
                }
                return writeCatalogCommand;
            }
        }

        #endregion

        #region commands

        /// <summary>
        /// Navigate to the WebServiceUrl
        /// </summary>
        private void NavigateWebServiceUrl()
        {
            string link = WebServiceUrl;
            // The URL goes to Process.Start as it is; the command is enabled only while it is
            // non-empty.
            Process.Start(new ProcessStartInfo(link));
        }

        /// <summary>
        /// Is the WebServiceUrl navigatable ?
        /// </summary>
        private bool CanNavigateWebServiceUrl()
        {
            return !string.IsNullOrEmpty(WebServiceUrl);
        }

        /// <summary>
        /// Refresh the current SSRS catalog
        /// </summary>
        private void RefreshCatalog()
        {
            // The flags are set before the worker starts, so CanWriteCatalog returns false
            // throughout the load.
            IsLoadingCatalog = true;
            IsFirstLoad = false;
            BackgroundWorker workerRefreshCatalog = new BackgroundWorker();

            workerRefreshCatalog.DoWork += (sender, e) =>
            {
                // The walk begins at "/" with a null parent, so root items have no Parent.
                List<CatalogItemViewModel> result = this.GetRecursiveCatalogItems(null, this.WebServiceUrl, "/");
                if (result != null)
                {
                    // A single assignment raises one Catalog change. If GetRecursiveCatalogItems
                    // throws, this line is never reached and the previous Catalog remains.
                    Catalog = new ObservableCollection<CatalogItemViewModel>(result);
                }
            };

            // Raised on the thread that started the worker, even when DoWork throws, so the
            // loading flag is always cleared and the failure is notified.
            workerRefreshCatalog.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null) Notifier.Current.Notify(e.Error);
                IsLoadingCatalog = false;
            };

            workerRefreshCatalog.RunWorkerAsync();
        }

        /// <summary>
        /// Recursively return all the child of the selected supbath
        /// </summary>
        /// <param name="url">The current webservice url</param>
        /// <param name="path">The current subpath to lookup</param>
        /// <returns>A List<CatalogItem> of childrens</returns>
        private List<CatalogItemViewModel> GetRecursiveCatalogItems(CatalogItemViewModel parent, string url, string path)
        {
            // The result is never null; it is an empty list when the helper returns null or
            // nothing.
            List<CatalogItemViewModel> items = new List<CatalogItemViewModel>();
            // Each folder costs one sequential web call: a root holding 2 folders, one of them
            // holding another folder, makes 4 calls.
            List<CatalogItem> childrens = RS.Current.GetChildrenItems(url, path);

            if (childrens != null)
            {
                foreach (CatalogItem item in childrens)
                {
                    CatalogItemViewModel catalogItem = new CatalogItemViewModel(item);

                    // Assigned before descending; top-level items get null.
                    catalogItem.Parent = parent;

                    // Recursion happens only for folders; other types get no children set here.
                    if (catalogItem.Type == ItemTypeEnum.Folder)
                    {
                        List<CatalogItemViewModel> catalogItems;
                        catalogItems = GetRecursiveCatalogItems(catalogItem, url, catalogItem.Path);

                        if (catalogItems != null)
                        {
                            catalogItem.Childrens = new ObservableCollection<CatalogItemViewModel>(catalogItems);
                        }
                    }

                    items.Add(catalogItem);
                }
            }

            return items;
        }

        /// <summary>
        /// Ask the user about a output directory
        /// </summary>
        private void GetOutputDirectoryCommand()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();

            // Opens the dialog at the previously chosen directory when there is one.
            if (!string.IsNullOrEmpty(this.OutputDirectory))
            {
                dialog.SelectedPath = OutputDirectory;
            }

            // A cancelled dialog keeps the old OutputDirectory.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.OutputDirectory = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Returns true if the WriteCatalog command is invokable
        /// Determines if the Catalog have been loaded, if an output directory have been indicated, and if it's not already writing
        /// </summary>
        private bool CanWriteCatalog()
        {
            // Example: with 3 root items loaded, a directory set and no run active, this returns
            // true. Setting IsGenerating at the start of an export, or clearing the directory
            // string, turns it false.
            return !IsGenerating && !IsLoadingCatalog && !string.IsNullOrEmpty(OutputDirectory) && Catalog != null && Catalog.Count > 0;
        }

        /// <summary>
        /// Write recursively the catalog
        /// </summary>
        private void WriteCatalog()
        {
            // Raised before the worker starts, so a second export is blocked at once.
            IsGenerating = true;
            // Each run starts with a new collection, so earlier rows disappear and the view is
            // told of the swap.
            ResultWarnings = new ObservableCollection<ResultWarningViewModel>();

            workerWriterCatalog = new BackgroundWorker();
            // Must be true, because RecurseWriteCatalog calls ReportProgress, which throws
            // InvalidOperationException otherwise.
            workerWriterCatalog.WorkerReportsProgress = true;
            workerWriterCatalog.DoWork += new DoWorkEventHandler(AsyncWriteCatalog);
            workerWriterCatalog.ProgressChanged += new ProgressChangedEventHandler(AsyncWriteCatalog_ProgressChanged);
            // Raised on the UI thread after every item is written or DoWork fails, which is
            // notified; the export can run again afterwards.
            workerWriterCatalog.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null) Notifier.Current.Notify(e.Error);
                IsGenerating = false;
                workerWriterCatalog.Dispose();
            };

            workerWriterCatalog.RunWorkerAsync();
        }

        /// <summary>
        /// Add the reported result to the warnings list
        /// </summary>
        private void AsyncWriteCatalog_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the thread that started the worker. UserState is always the
            // ResultWarningViewModel built in RecurseWriteCatalog.
            ResultWarnings.Add(e.UserState as ResultWarningViewModel);
        }

        /// <summary>
        /// Write recursively the catalog
        /// </summary>
        private void AsyncWriteCatalog(object sender, DoWorkEventArgs e)
        {
            // A fresh proxy per run, created on the worker thread with the current process
            // credentials and the URL as it stands when the run begins.
            ReportingService2005 rs = new ReportingService2005();
            rs.Url = webServiceUrl;
            rs.Credentials = System.Net.CredentialCache.DefaultCredentials;

            // ClearDirectory runs before any export call.
            RS.Current.ClearDirectory(OutputDirectory);

            // The walk starts at the root collection, which CanWriteCatalog required to be
            // non-empty when the command ran.
            RecurseWriteCatalog(rs, Catalog, e);
        }

        /// <summary>
        /// Write recursively the catalog
        /// </summary>
        private void RecurseWriteCatalog(ReportingService2005 rs, ObservableCollection<CatalogItemViewModel> subCatalog, DoWorkEventArgs e)
        {
            foreach (CatalogItemViewModel catalogItem in subCatalog)
            {
                    // Exports only items ticked true; false and null are both skipped.
                    if (catalogItem.IsChecked.HasValue && catalogItem.IsChecked.Value)
                    {
                        ResultWarning result = null;

                        // The item's type picks one RS export call.
                        switch (catalogItem.Type)
                        {
                            case ItemTypeEnum.Folder: result = RS.Current.ExportDirectory(rs, catalogItem.Item, OutputDirectory); break;
                            case ItemTypeEnum.DataSource: result = RS.Current.ExportDataSource(rs, catalogItem.Item, OutputDirectory); break;
                            // Linked reports and unknown items make no export call and leave
                            // result null, yet the null result is still wrapped and reported
                            // below, so they also add a row.
                            case ItemTypeEnum.LinkedReport: break;
                            case ItemTypeEnum.Model: result = RS.Current.ExportModel(rs, catalogItem.Item, OutputDirectory); break;
                            case ItemTypeEnum.Report: result = RS.Current.ExportReport(rs, catalogItem.Item, OutputDirectory); break;
                            case ItemTypeEnum.Resource: result = RS.Current.ExportRessource(rs, catalogItem.Item, OutputDirectory); break;
                            case ItemTypeEnum.Unknown: break;
                        }

                        // Each ticked item sends exactly one row, with the percentage always 0.
                        ResultWarningViewModel viewm = new ResultWarningViewModel(result, catalogItem.Type);
                        workerWriterCatalog.ReportProgress(0, viewm);
                    }

                    // Descends into children even when the item itself is unticked, after handling
                    // the item: with folder A unticked and its report B ticked, only B produces a
                    // row.
                    if (catalogItem.Childrens != null && catalogItem.Childrens.Count > 0) RecurseWriteCatalog(rs, catalogItem.Childrens, e);
            }
        }

        #endregion
    }
}
