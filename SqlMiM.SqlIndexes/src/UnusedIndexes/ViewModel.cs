/*
 * Backs a WPF view that lists databases with check boxes and shows the unused indexes of the
 * checked ones, grouped by database name. Construction calls Load, which fetches the databases on
 * a background worker and fills Databases when the worker completes. The search command clears the
 * results and passes a copy of Databases to a second worker. That worker queries IndexesService
 * once for each checked database and reports each batch, which ProgressChanged appends to the
 * collection behind UnusedIndexesView. The load completion and search progress handlers drop
 * events from a worker that a newer one has replaced.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using SqlMiM.Common;
using SqlMiM.Common.Core;
using SqlMiM.Common.Framework.Configuration;
using SqlMiM.Common.Model;
using SqlMiM.SqlIndexes.Core;
using SqlMiM.SqlIndexes.ViewModel;
using MvvmFoundation.Wpf;
using SqlMiM.Common.Framework;
using SqlMiM.Common.Trace;

namespace SqlMiM.SqlIndexes.UnusedIndexes
{
    public class ViewModel : ObservableObject
    {
        #region private Members
        /// <summary>
        /// Latest load worker; the completion handler compares its sender with this field.
        /// </summary>
        private BackgroundWorker bgw;
        /// <summary>
        /// Latest search worker; ProgressChanged compares its sender with this field.
        /// </summary>
        private BackgroundWorker bgwGetUnusedIndexes;
        private ObservableCollection<DatabaseView> databases;
        /// <summary>
        /// Its Source must stay an ObservableCollection&lt;UnusedIndexView&gt;, because
        /// GetUnusedIndexes, its progress handler and Load all cast it back to that type.
        /// </summary>
        private CollectionViewSource unusedIndexes;
        /// <summary>
        /// Assigned in the constructor before Load runs, since Load's DoWork reads it.
        /// </summary>
        private ConfigurationObject configurationObject;
        private RelayCommand<SelectType> selectElements;
        private RelayCommand getUnusedIndexesCommand;
        #endregion

        #region Public Members
        public CollectionViewSource UnusedIndexesView
        {
            get { return unusedIndexes; }
            set
            {
                unusedIndexes = value;
                RaisePropertyChanged("UnusedIndexesView");
            }
        }

        public ObservableCollection<DatabaseView> Databases
        {
            get { return databases; }
            set
            {
                databases = value;
                RaisePropertyChanged("Databases");
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Created once on first access, so every binding shares one command instance.
        /// </summary>
        public System.Windows.Input.ICommand SelectElements
        {
            get
            {
                if (selectElements == null)
                {
                    selectElements = new RelayCommand<SelectType>((param) => SelectUnselectReverse(param));
                }
                return selectElements;
            }
        }
        public System.Windows.Input.ICommand SelectUnusedIndexesCommand
        {
            get
            {
                if (getUnusedIndexesCommand == null)
                {
                    getUnusedIndexesCommand = new RelayCommand(() => GetUnusedIndexes());
                }
                return getUnusedIndexesCommand;
            }
        }

        private void GetUnusedIndexes()
        {
            // Old results are cleared at once, before any new batch arrives.
            ObservableCollection<UnusedIndexView> unusedIndexView = UnusedIndexesView.Source as ObservableCollection<UnusedIndexView>;
            unusedIndexView.Clear();
            // Assigning a new worker here is what makes an older search's progress reports be
            // ignored.
            bgwGetUnusedIndexes = new BackgroundWorker();
            bgwGetUnusedIndexes.WorkerReportsProgress = true;
            bgwGetUnusedIndexes.DoWork += (sender, args) =>
            {
                if (Databases != null)
                    internalGetUnusedIndexes((BackgroundWorker)sender, (List<DatabaseView>)args.Argument);
            };
            bgwGetUnusedIndexes.ProgressChanged += (sender, args) =>
            {
                // Reports of an earlier search still running are dropped, so they do not mix in.
                if (sender != bgwGetUnusedIndexes)
                    return;
                // The percentage is always 0; only UserState carries data.
                List<Model.UnusedIndex> tmpIndexes = args.UserState as List<Model.UnusedIndex>;
                if (tmpIndexes == null)
                    return;
                ObservableCollection<UnusedIndexView> collection = UnusedIndexesView.Source as ObservableCollection<UnusedIndexView>;
                // Each batch holds one database's indexes, so groups fill one database at a time.
                foreach (Model.UnusedIndex index in tmpIndexes)
                {
                        collection.Add(new UnusedIndexView(index));
                }
            };
            // An exception from the index service ends the loop at that database, and batches
            // already shown stay. This handler has no sender check, so an older search's failure
            // is still notified.
            bgwGetUnusedIndexes.RunWorkerCompleted += (sender, args) =>
            {
                if (args.Error != null)
                    Notifier.Current.Notify(args.Error);
            };
            // The worker reads a copy of the list, which a refresh may rebuild meanwhile.
            bgwGetUnusedIndexes.RunWorkerAsync(new List<DatabaseView>(Databases));
        }

        /// <summary>
        /// Runs on the worker thread and reads IsChecked as it reaches each view, so a box toggled
        /// mid-search counts only for databases not yet queried. An empty list produces no reports.
        /// </summary>
        private void internalGetUnusedIndexes(BackgroundWorker worker, List<DatabaseView> databases)
        {
            if (databases == null || databases.Count == 0)
                return;

            foreach (DatabaseView view in databases)
            {
                if (view.IsChecked)
                {
                    // Example: with three databases and only the first and third checked, there
                    // are two service calls and two reports.
                    List<Model.UnusedIndex> indexes = IndexesService.Current.GetUnusedIndexes(view.Database);
                    // The list reaches the UI thread through ReportProgress, so the bound
                    // collection is never touched from the worker.
                    worker.ReportProgress(0, indexes);
                }
            }

        }

        /// <summary>
        /// Example: reversing the states [checked, unchecked] gives [unchecked, checked]. An empty
        /// or null Databases is left as is.
        /// </summary>
        private void SelectUnselectReverse(SelectType type)
        {
            if (Databases == null || Databases.Count == 0)
                return;
            if (type == SelectType.SelectAll)
            {
                foreach (DatabaseView databaseView in Databases)
                {
                    databaseView.IsChecked = true;
                }

            }
            else if (type == SelectType.UnselectAll)
            {
                foreach (DatabaseView databaseView in Databases)
                {
                    databaseView.IsChecked = false;
                }
            }
            else if (type == SelectType.ReverseSelection)
            {
                foreach (DatabaseView databaseView in Databases)
                {
                    databaseView.IsChecked = !databaseView.IsChecked;
                }
            }
        }
        #endregion

        #region Constructor
        public ViewModel()
        {
            Databases = new ObservableCollection<DatabaseView>();
            UnusedIndexesView = new CollectionViewSource();
            UnusedIndexesView.Source = new ObservableCollection<UnusedIndexView>();
            // Groups rows by the path UnusedIndex.DatabaseName on each UnusedIndexView.
            UnusedIndexesView.GroupDescriptions.Add(new PropertyGroupDescription("UnusedIndex.DatabaseName"));
            configurationObject = Context.Current.Configuration[Options.IndexOptionsPage.NAME];
            Load();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Also callable as a refresh: it empties both the database list and the results before
        /// loading again.
        /// </summary>
        internal void Load()
        {
            Databases.Clear();
            ((ObservableCollection<UnusedIndexView>)UnusedIndexesView.Source).Clear();
            bgw = new BackgroundWorker();
            bgw.DoWork += (sender, args) =>
            {
                // The setting is read on each load, so a changed option takes effect at the next
                // Load.
                var getSystemDatabases = (bool)configurationObject.GetProperty(Options.IndexOptionsPage.GET_SYSTEM_TABLES_PROPERTY, Options.IndexOptionsPage.GET_SYSTEM_TABLES_DEFAULT_VALUE);
                // The list is handed to the completion handler through Result.
                args.Result = DatabasesService.Current.GetDatabases(getSystemDatabases);
            };
            // Runs on the UI thread, so the bound list is filled here rather than in DoWork. A load
            // that a newer one replaced adds nothing, and a failed one is notified.
            bgw.RunWorkerCompleted += (sender, args) =>
            {
                if (sender != bgw)
                    return;
                if (args.Error != null)
                {
                    Notifier.Current.Notify(args.Error);
                    return;
                }
                List<Database> databases = args.Result as List<Database>;
                // A result that is not a List<Database> leaves Databases empty without notice.
                if (databases == null)
                    return;
                foreach (Database database in databases)
                {
                    Databases.Add(new DatabaseView(database));
                }
            };
            bgw.RunWorkerAsync();
        }

        #endregion
    }
}
