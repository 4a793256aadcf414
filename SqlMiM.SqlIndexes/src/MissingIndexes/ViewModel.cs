/*
 * Lets the user check databases and lists the potential indexes suggested for them, grouped by
 * database name. Construction builds the grouped result view and calls Load, which fetches
 * databases on a BackgroundWorker and adds them to Databases on completion.
 * SelectPotentialIndexesCommand clears the results and runs a second worker that queries each
 * checked database and sends each batch through ProgressChanged. Each handler checks that its
 * sender is still the worker in the matching field, so a newer Load or search overrides an older
 * one.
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

namespace SqlMiM.SqlIndexes.MissingIndexes {
    public class ViewModel : ObservableObject {
        /// <summary>
        /// One worker per run, replaced each time: bgw for the database list,
        /// bgwGetPotentialIndexes for the search.
        /// </summary>
        private BackgroundWorker bgw, bgwGetPotentialIndexes;
        private ObservableCollection<DatabaseView> databases;
        /// <summary>
        /// Its Source is always the ObservableCollection&lt;PotentialIndexView&gt; set in the
        /// constructor; other methods cast Source back to that type.
        /// </summary>
        private CollectionViewSource potentialIndexes;
        private ConfigurationObject configurationObject;
        private RelayCommand<SelectType> selectElements;
        private RelayCommand getPotentialIndexesCommand;


        public CollectionViewSource PotentialIndexesView {
            get {
                return potentialIndexes;
            }
            set {
                potentialIndexes = value;
                RaisePropertyChanged("PotentialIndexesView");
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
        /// Lazily created; the SelectType argument decides the checkbox action.
        /// </summary>
        public ICommand SelectElements {
            get {
                if (selectElements == null)
                    selectElements = new RelayCommand<SelectType>(param => SelectUnselectReverse(param));

                return selectElements;
            }
        }

        /// <summary>
        /// Built on first read and cached.
        /// </summary>
        public ICommand SelectPotentialIndexesCommand {
            get {
                if (getPotentialIndexesCommand == null) {
                    getPotentialIndexesCommand = new RelayCommand(() => GetPotentialIndexes());
                }

                return getPotentialIndexesCommand;
            }
        }


        private void GetPotentialIndexes() {
            // clear all first
            ObservableCollection<PotentialIndexView> PotentialIndexes = PotentialIndexesView.Source as ObservableCollection<PotentialIndexView>;
            // Results are emptied before the worker starts, on the caller's thread.
            PotentialIndexes.Clear();

            // starting the search
            bgwGetPotentialIndexes = new BackgroundWorker();
            // Needed so that ReportProgress is allowed; otherwise it throws
            // InvalidOperationException.
            bgwGetPotentialIndexes.WorkerReportsProgress = true;

            // Executes on a pool thread with the copied list from args.Argument.
            bgwGetPotentialIndexes.DoWork += (sender, args) => {
                if (Databases != null)
                    internalGetPotentialIndexes((BackgroundWorker)sender, (List<DatabaseView>)args.Argument);
            };

            bgwGetPotentialIndexes.ProgressChanged += (sender, args) => {
                // Reports of an earlier search still running are dropped, so they do not mix in.
                if (sender != bgwGetPotentialIndexes)
                    return;
                // Any UserState that is not a List<PotentialIndex> is ignored.
                List<PotentialIndex> indexes = args.UserState as List<PotentialIndex>;
                if (indexes == null)
                    return;
                ObservableCollection<PotentialIndexView> PotentialIndexes = PotentialIndexesView.Source as ObservableCollection<PotentialIndexView>;

                // Runs on the UI thread. Each view joins the group named by
                // PotentialIndex.DatabaseName.
                foreach (PotentialIndex potentialIndex in indexes) {
                    PotentialIndexes.Add(new PotentialIndexView(potentialIndex));
                }
            };

            // A DoWork exception arrives in args.Error and goes to Notifier; results already added
            // are kept.
            bgwGetPotentialIndexes.RunWorkerCompleted += (sender, args) => {
                if (args.Error != null)
                    Notifier.Current.Notify(args.Error);
            };

            // The worker reads a copy of the list, which a refresh may rebuild meanwhile.
            bgwGetPotentialIndexes.RunWorkerAsync(new List<DatabaseView>(Databases));
        }

        /// <summary>
        /// Unchecked databases are skipped. Each checked one costs one GetPotentialIndexes call and
        /// produces one report at progress 0.
        /// </summary>
        private void internalGetPotentialIndexes(BackgroundWorker worker, List<DatabaseView> databases) {
            if (databases == null || databases.Count == 0)
                return;

            List<PotentialIndex> indexes;
            foreach (DatabaseView dbView in databases) {
                if (dbView.IsChecked) {
                    indexes = IndexesService.Current.GetPotentialIndexes(dbView.Database);
                    // Reports through the worker that runs this search.
                    worker.ReportProgress(0, indexes);
                }
            }
        }

        /// <summary>
        /// For example, with two databases, SelectAll checks both and ReverseSelection then
        /// unchecks both. An empty or null list does nothing.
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
        /// Order matters: Load clears Source through a cast and its worker reads
        /// configurationObject, so both are set first.
        /// </summary>
        public ViewModel() {
            PotentialIndexesView = new CollectionViewSource();
            PotentialIndexesView.Source = new ObservableCollection<PotentialIndexView>();
            PotentialIndexesView.GroupDescriptions.Add(new PropertyGroupDescription("PotentialIndex.DatabaseName"));
            Databases = new ObservableCollection<DatabaseView>();
            configurationObject = Common.Context.Current.Configuration[Options.IndexOptionsPage.NAME];

            Load();
        }

        /// <summary>
        /// Callers see both lists empty right away; Databases fills once the worker completes.
        /// </summary>
        public void Load() {
            Databases.Clear();
            (PotentialIndexesView.Source as ObservableCollection<PotentialIndexView>).Clear();

            bgw = new BackgroundWorker();
            bgw.DoWork += (sender, args) => {
                // A non-bool setting makes the cast throw, and the exception then reaches
                // RunWorkerCompleted as args.Error.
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
