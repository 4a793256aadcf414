/*
 * Lets the user pick databases and then lists the fragmented indexes of the checked ones, grouped
 * by database name. The constructor builds the grouped result view and calls Load, which fetches
 * the database list on a BackgroundWorker and fills Databases when it completes. SelectElements
 * changes the checkboxes. SelectFragmentedIndexesCommand clears the results and starts a second
 * worker that queries each checked database and reports one batch per database. Each worker is
 * kept in a field, and its handlers compare sender with that field, so only the latest run of each
 * kind changes the lists.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Input;

using MvvmFoundation.Wpf;

using SqlMiM.SqlIndexes.Core;
using SqlMiM.SqlIndexes.Model;
using SqlMiM.SqlIndexes.ViewModel;
using SqlMiM.Common.Core;
using SqlMiM.Common.Framework.Configuration;
using SqlMiM.Common.Model;
using SqlMiM.Common.Trace;

namespace SqlMiM.SqlIndexes.FragmentedIndexes {
    public class ViewModel : ObservableObject {
        /// <summary>
        /// bgw loads the database list and bgwGetFragmentedIndexes runs the search; each is
        /// replaced by a new instance on every run.
        /// </summary>
        private BackgroundWorker bgw, bgwGetFragmentedIndexes;
        private ObservableCollection<DatabaseView> databases;
        /// <summary>
        /// Source is set in the constructor to an ObservableCollection&lt;FragmentedIndexView&gt;,
        /// and Load, GetFragmentedIndexes and ProgressChanged all reach the results by casting
        /// Source to that type.
        /// </summary>
        private CollectionViewSource fragmentedIndexes;
        /// <summary>
        /// Configuration section named by IndexOptionsPage.NAME; Load reads the system-database
        /// flag from it.
        /// </summary>
        private ConfigurationObject configurationObject;
        private RelayCommand<SelectType> selectElements;
        private RelayCommand getFragmentedIndexesCommand;

        public CollectionViewSource FragmentedIndexesView {
            get {
                return fragmentedIndexes;
            }
            set {
                fragmentedIndexes = value;
                RaisePropertyChanged("FragmentedIndexesView");
            }
        }

        public ObservableCollection<DatabaseView> Databases {
            get { return databases; }
            set {
                databases = value;
                RaisePropertyChanged("Databases");
            }
        }

        /// <summary>
        /// Created on first read; its SelectType parameter picks select all, unselect all or
        /// reverse.
        /// </summary>
        public ICommand SelectElements {
            get {
                if (selectElements == null)
                    selectElements = new RelayCommand<SelectType>(param => SelectUnselectReverse(param));

                return selectElements;
            }
        }

        /// <summary>
        /// Created once on first read and reused after that.
        /// </summary>
        public ICommand SelectFragmentedIndexesCommand {
            get {
                if (getFragmentedIndexesCommand == null) {
                    getFragmentedIndexesCommand = new RelayCommand(() => GetFragmentedIndexes());
                }

                return getFragmentedIndexesCommand;
            }
        }


        /// <summary>
        /// Clears old results on the calling thread before the worker starts, so the list holds
        /// only the new search.
        /// </summary>
        private void GetFragmentedIndexes() {
            // clear all first
            ObservableCollection<FragmentedIndexView> FragmentedIndexes = FragmentedIndexesView.Source as ObservableCollection<FragmentedIndexView>;
            FragmentedIndexes.Clear();

            // starting the search
            bgwGetFragmentedIndexes = new BackgroundWorker();
            // Without this, ReportProgress throws InvalidOperationException.
            bgwGetFragmentedIndexes.WorkerReportsProgress = true;

            // Runs on a pool thread. args.Argument is the copied list, and the sender worker is
            // passed on so that reports go through this run's worker.
            bgwGetFragmentedIndexes.DoWork += (sender, args) => {
                if (Databases != null)
                    internalGetFragmentedIndexes((BackgroundWorker)sender, (List<DatabaseView>)args.Argument);
            };

            bgwGetFragmentedIndexes.ProgressChanged += (sender, args) => {
                // Reports of an earlier search still running are dropped, so they do not mix in.
                if (sender != bgwGetFragmentedIndexes)
                    return;
                // A batch that is null or of another type is skipped.
                List<FragmentedIndex> indexes = args.UserState as List<FragmentedIndex>;
                if (indexes == null)
                    return;
                ObservableCollection<FragmentedIndexView> FragmentedIndexes =
                    FragmentedIndexesView.Source as ObservableCollection<FragmentedIndexView>;

                // Batches are appended on the UI thread, and the grouping files each one under its
                // database name.
                foreach (FragmentedIndex fragmentedIndex in indexes) {
                    FragmentedIndexes.Add(new FragmentedIndexView(fragmentedIndex));
                }
            };

            // Exceptions thrown in DoWork, service failures included, arrive here in args.Error
            // and are shown through Notifier; batches already reported stay in the list.
            bgwGetFragmentedIndexes.RunWorkerCompleted += (sender, args) => {
                if (args.Error != null)
                    Notifier.Current.Notify(args.Error);
            };

            // The worker reads a copy of the list, which a refresh may rebuild meanwhile.
            bgwGetFragmentedIndexes.RunWorkerAsync(new List<DatabaseView>(Databases));
        }

        /// <summary>
        /// One service call and one report for each checked database, in list order. For example,
        /// with three databases where the first and third are checked, it makes two calls and two
        /// reports. Progress is always 0.
        /// </summary>
        private void internalGetFragmentedIndexes(BackgroundWorker worker, List<DatabaseView> databases) {
            // With an empty list nothing is reported and the results stay empty.
            if (databases == null || databases.Count == 0)
                return;

            List<FragmentedIndex> indexes;
            foreach (DatabaseView dbView in databases) {
                if (dbView.IsChecked) {
                    indexes = IndexesService.Current.GetFragmentedIndexes(dbView.Database);
                    // Reports through the worker that runs this search.
                    worker.ReportProgress(0, indexes);
                }
            }
        }

        /// <summary>
        /// Values other than the three handled do nothing. Reverse turns [checked, unchecked] into
        /// [unchecked, checked]. IsChecked raises a change only for rows whose value actually
        /// changes.
        /// </summary>
        private void SelectUnselectReverse(SelectType type) {
            if (Databases == null || Databases.Count == 0)
                return;

            if (type == SelectType.SelectAll) {
                foreach (DatabaseView db in Databases) {
                    db.IsChecked = true;
                }
            } else if (type == SelectType.UnselectAll) {
                foreach (DatabaseView db in Databases) {
                    db.IsChecked = false;
                }
            } else if (type == SelectType.ReverseSelection) {
                foreach (DatabaseView db in Databases) {
                    db.IsChecked = !db.IsChecked;
                }
            }
        }

        /// <summary>
        /// Source must be set before Load, which clears it through a cast. configurationObject must
        /// also be set before Load, because Load's worker reads it.
        /// </summary>
        public ViewModel() {
            FragmentedIndexesView = new CollectionViewSource();
            FragmentedIndexesView.Source = new ObservableCollection<FragmentedIndexView>();
            FragmentedIndexesView.GroupDescriptions.Add(new PropertyGroupDescription("FragmentedIndex.DatabaseName"));
            Databases = new ObservableCollection<DatabaseView>();
            configurationObject = Common.Context.Current.Configuration[Options.IndexOptionsPage.NAME];

            Load();
        }

        /// <summary>
        /// Clears both lists at once, then refills Databases asynchronously. Results stay empty
        /// until a new search runs.
        /// </summary>
        internal void Load() {
            Databases.Clear();
            (FragmentedIndexesView.Source as ObservableCollection<FragmentedIndexView>).Clear();

            bgw = new BackgroundWorker();
            bgw.DoWork += (sender, args) => {
                // The cast to bool throws if the stored value is not a bool, and the exception
                // then reaches RunWorkerCompleted as args.Error.
                bool getSystemDatabases = (bool)configurationObject.GetProperty(Options.IndexOptionsPage.GET_SYSTEM_TABLES_PROPERTY, Options.IndexOptionsPage.GET_SYSTEM_TABLES_DEFAULT_VALUE);
                args.Result = DatabasesService.Current.GetDatabases(getSystemDatabases);
            };

            // Runs on the UI thread, so filling the bound Databases list is allowed. A null result
            // leaves the list empty, as does a load that a newer one replaced or that failed.
            bgw.RunWorkerCompleted += (sender, args) => {
                if (sender != bgw)
                    return;
                if (args.Error != null) {
                    Notifier.Current.Notify(args.Error);
                    return;
                }
                List<Database> databases = args.Result as List<Database>;
                if (databases == null)
                    return;
                foreach (Database db in databases) {
                    Databases.Add(new DatabaseView(db));
                }
            };
            bgw.RunWorkerAsync();
        }
    }
}
