/*
 * Lists a folder written by the export as a tree of catalog items, lets the user tick items and
 * then creates the ticked ones on a report server, one result row per item. Choosing a folder or
 * refreshing rebuilds Catalog on a BackgroundWorker while IsLoadingCatalog is true. The import
 * runs on a second worker while IsImporting is true. Those two flags, WebServiceUrl and Catalog
 * decide whether the import command is enabled. The import worker is kept in a field so the
 * recursive walk can report each result through it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using SqlMiM.Common.Trace;
using SqlMiM.ReportingServices.Core;
using SqlMiM.ReportingServices.ReportExportPlugin;
using SqlMiM.ReportingServices.SqlRs;

namespace SqlMiM.ReportingServices.ReportImportPlugin
{
    /// <summary>
    /// Page model for importing into the report server catalog what the export wrote: lists the
    /// chosen folder as the catalog tree, lets the user tick items, then creates the ticked items
    /// in the background, one result row each.
    /// </summary>
    public class ViewModel : ObservableObject
    {
        /// <summary>
        /// Set anew by each import and used by RecurseImportCatalog to send rows back, so it must
        /// hold the running worker before the walk starts.
        /// </summary>
        private BackgroundWorker workerImportCatalog;

        private string webServiceUrl;
        private string inputDirectory;
        private bool isLoadingCatalog;
        private bool isImporting;
        private ObservableCollection<CatalogItemViewModel> catalog;
        private ObservableCollection<ResultWarningViewModel> resultWarnings;

        private RelayCommand refreshCatalogCommand;
        private RelayCommand inputDirectoryCommand;
        private RelayCommand importCatalogCommand;

        public ViewModel()
        {
            // Only a starting value: the property is public, and the import uses whatever it holds
            // when the import starts.
            WebServiceUrl = RS.Current.GetReportingServicesWebServiceUrl();
            ResultWarnings = new ObservableCollection<ResultWarningViewModel>();
        }

        public string WebServiceUrl
        {
            get { return webServiceUrl; }
            set { webServiceUrl = value; RaisePropertyChanged("WebServiceUrl"); }
        }

        public string InputDirectory
        {
            get { return inputDirectory; }
            set { inputDirectory = value; RaisePropertyChanged("InputDirectory"); }
        }

        public bool IsLoadingCatalog
        {
            get { return isLoadingCatalog; }
            set { isLoadingCatalog = value; RaisePropertyChanged("IsLoadingCatalog"); }
        }

        public bool IsImporting
        {
            get { return isImporting; }
            set { isImporting = value; RaisePropertyChanged("IsImporting"); }
        }

        public ObservableCollection<CatalogItemViewModel> Catalog
        {
            get { return catalog; }
            set { catalog = value; RaisePropertyChanged("Catalog"); }
        }

        public ObservableCollection<ResultWarningViewModel> ResultWarnings
        {
            get { return resultWarnings; }
            set { resultWarnings = value; RaisePropertyChanged("ResultWarnings"); }
        }

        public ICommand RefreshCatalogCommand
        {
            get
            {
                if (refreshCatalogCommand == null)
                    refreshCatalogCommand = new RelayCommand(RefreshCatalog, () => !string.IsNullOrEmpty(InputDirectory));
                return refreshCatalogCommand;
            }
        }

        public ICommand InputDirectoryCommand
        {
            get
            {
                if (inputDirectoryCommand == null)
                    inputDirectoryCommand = new RelayCommand(GetInputDirectory);
                return inputDirectoryCommand;
            }
        }

        public ICommand ImportCatalogCommand
        {
            get
            {
                if (importCatalogCommand == null)
                    importCatalogCommand = new RelayCommand(ImportCatalog, CanImportCatalog);
                return importCatalogCommand;
            }
        }

        /// <summary>
        /// Asks for the folder that an export wrote, then lists it.
        /// </summary>
        private void GetInputDirectory()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            // Reopening the dialog starts at the folder already chosen.
            if (!string.IsNullOrEmpty(InputDirectory))
                dialog.SelectedPath = InputDirectory;

            // Only OK changes the folder and reloads; Cancel keeps both the folder and the current
            // tree.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                InputDirectory = dialog.SelectedPath;
                RefreshCatalog();
            }
        }

        /// <summary>
        /// Reads the folder's tree in the background; Catalog is replaced only once it is whole.
        /// </summary>
        private void RefreshCatalog()
        {
            IsLoadingCatalog = true;
            BackgroundWorker workerRefreshCatalog = new BackgroundWorker();
            workerRefreshCatalog.DoWork += (sender, e) =>
            {
                // The whole tree is built first and assigned in one step, so the page never shows
                // half a tree; if reading throws, the assignment never happens and the previous
                // Catalog stays.
                Catalog = new ObservableCollection<CatalogItemViewModel>(GetRecursiveDirectoryItems(null, "/"));
            };
            workerRefreshCatalog.RunWorkerCompleted += (sender, e) =>
            {
                // The loading flag is cleared whether or not reading succeeded.
                if (e.Error != null) Notifier.Current.Notify(e.Error);
                IsLoadingCatalog = false;
            };
            workerRefreshCatalog.RunWorkerAsync();
        }

        /// <summary>
        /// Builds one level from what RS.Current lists under path in InputDirectory and descends
        /// into each Folder with its own Path. Example: a folder Sales at /Sales holding one report
        /// gives a Sales node whose Childrens holds the report node, whose Parent is Sales;
        /// top-level nodes have a null Parent because the first call passes null and "/".
        /// </summary>
        private List<CatalogItemViewModel> GetRecursiveDirectoryItems(CatalogItemViewModel parent, string path)
        {
            List<CatalogItemViewModel> items = new List<CatalogItemViewModel>();
            foreach (CatalogItem item in RS.Current.GetDirectoryItems(InputDirectory, path))
            {
                CatalogItemViewModel catalogItem = new CatalogItemViewModel(item);
                catalogItem.Parent = parent;
                if (catalogItem.Type == ItemTypeEnum.Folder)
                    catalogItem.Childrens = new ObservableCollection<CatalogItemViewModel>(GetRecursiveDirectoryItems(catalogItem, catalogItem.Path));
                items.Add(catalogItem);
            }
            return items;
        }

        private bool CanImportCatalog()
        {
            // A null Catalog, before any folder is read, also keeps the import disabled, as does
            // an empty one.
            return !IsImporting && !IsLoadingCatalog && !string.IsNullOrEmpty(WebServiceUrl) && Catalog != null && Catalog.Count > 0;
        }

        /// <summary>
        /// Creates the ticked items in the background; each result row is added on the thread that
        /// started the import.
        /// </summary>
        private void ImportCatalog()
        {
            IsImporting = true;
            // A fresh collection per run, so rows of an earlier import disappear instead of mixing
            // with the new ones.
            ResultWarnings = new ObservableCollection<ResultWarningViewModel>();

            workerImportCatalog = new BackgroundWorker();
            // ReportProgress throws unless this is set, and progress is the only channel for the
            // result rows.
            workerImportCatalog.WorkerReportsProgress = true;
            workerImportCatalog.DoWork += (sender, e) =>
            {
                // The proxy is made on the worker with the address at this moment and the
                // process's Windows credentials; the walk uses this one proxy for every item.
                ReportingService2005 rs = new ReportingService2005();
                rs.Url = WebServiceUrl;
                rs.Credentials = System.Net.CredentialCache.DefaultCredentials;
                RecurseImportCatalog(rs, Catalog);
            };
            // The percentage is ignored; UserState carries the row.
            workerImportCatalog.ProgressChanged += (sender, e) => ResultWarnings.Add(e.UserState as ResultWarningViewModel);
            workerImportCatalog.RunWorkerCompleted += (sender, e) =>
            {
                // An exception that escapes the walk ends the whole import here; items already
                // created stay on the server and rows added so far remain.
                if (e.Error != null) Notifier.Current.Notify(e.Error);
                IsImporting = false;
                workerImportCatalog.Dispose();
            };
            workerImportCatalog.RunWorkerAsync();
        }

        /// <summary>
        /// A folder is created before its children are visited, so they have their parent.
        /// </summary>
        private void RecurseImportCatalog(ReportingService2005 rs, ObservableCollection<CatalogItemViewModel> subCatalog)
        {
            foreach (CatalogItemViewModel catalogItem in subCatalog)
            {
                // Only a check state equal to true creates the item; an unticked item is skipped
                // but its children are still visited, so a ticked report inside an unticked folder
                // is still imported.
                if (catalogItem.IsChecked == true)
                {
                    ResultWarning result = null;
                    // Types without a case here, such as LinkedReport, leave result null, and a
                    // row is still reported for them.
                    switch (catalogItem.Type)
                    {
                        case ItemTypeEnum.Folder: result = RS.Current.ImportDirectory(rs, catalogItem.Item, InputDirectory); break;
                        case ItemTypeEnum.DataSource: result = RS.Current.ImportDataSource(rs, catalogItem.Item, InputDirectory); break;
                        case ItemTypeEnum.Model: result = RS.Current.ImportModel(rs, catalogItem.Item, InputDirectory); break;
                        case ItemTypeEnum.Report: result = RS.Current.ImportReport(rs, catalogItem.Item, InputDirectory); break;
                        case ItemTypeEnum.Resource: result = RS.Current.ImportResource(rs, catalogItem.Item, InputDirectory); break;
                    }
                    // Runs on the worker thread; the ProgressChanged handler adds the row to
                    // ResultWarnings.
                    workerImportCatalog.ReportProgress(0, new ResultWarningViewModel(result, catalogItem.Type));
                }

                if (catalogItem.Childrens != null && catalogItem.Childrens.Count > 0)
                    RecurseImportCatalog(rs, catalogItem.Childrens);
            }
        }
    }
}
