/*
 * Backs the mirroring options control for two sides, principal and mirror. Each side holds a
 * machine name and walks from performance counter categories to instances to counters on that
 * machine. Each step is loaded by a command whose CanExecute needs the previous choice: a machine
 * name for categories, a category for instances, and a category plus an instance for counters.
 * Every setter raises PropertyChanged so bound lists refresh. Choosing a new category clears that
 * side's instance list and chosen instance. An empty result is stored as null, not as an empty
 * collection. Principal categories are filtered and sorted, while mirror categories are listed as
 * returned.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MvvmFoundation.Wpf;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace SqlMiM.SqlMirroring.Options
{
    public class ViewModel : ObservableObject
    {
        string principalMachineName;
        public string PrincipalMachineName
        {
            get
            {
                return principalMachineName;
            }
            set
            {
                principalMachineName = value; RaisePropertyChanged("PrincipalMachineName");
            }
        }

        PerformanceCounterCategory principalCategory;
        public PerformanceCounterCategory PrincipalCategory
        {
            get
            {
                return principalCategory;
            }
            set
            {
                // The instances of a previously chosen category are cleared, so none of them can
                // reach the counters command of this one.
                principalCategory = value; RaisePropertyChanged("PrincipalCategory");
                PrincipalInstances = null; PrincipalInstance = null;
            }
        }

        /// <summary>
        /// Reset to null by the PrincipalCategory setter, so after a new category is chosen the
        /// counters command stays disabled until an instance is picked again.
        /// </summary>
        string principalInstance;
        public string PrincipalInstance
        {
            get
            {
                return principalInstance;
            }
            set
            {
                principalInstance = value;
                RaisePropertyChanged("PrincipalInstance");
            }
        }

        string mirrorMachineName;
        public string MirrorMachineName
        {
            get
            {
                return mirrorMachineName;
            }
            set
            {
                mirrorMachineName = value; RaisePropertyChanged("MirrorMachineName");
            }
        }

        PerformanceCounterCategory mirrorCategory;
        public PerformanceCounterCategory MirrorCategory
        {
            get
            {
                return mirrorCategory;
            }
            set
            {
                mirrorCategory = value; RaisePropertyChanged("MirrorCategory");
                // Same reset as the principal side. MirrorCounters is left as it was and only
                // changes when the counters command runs again.
                MirrorInstances = null; MirrorInstance = null;
            }
        }

        string mirrorInstance;
        public string MirrorInstance
        {
            get
            {
                return mirrorInstance;
            }
            set
            {
                mirrorInstance = value;
                RaisePropertyChanged("MirrorInstance");
            }
        }

        ObservableCollection<PerformanceCounterCategory> mirrorCategories;
        public ObservableCollection<PerformanceCounterCategory> MirrorCategories
        {
            get
            {
                return mirrorCategories;
            }
            set
            {
                mirrorCategories = value; RaisePropertyChanged("MirrorCategories");
            }
        }

        ObservableCollection<PerformanceCounter> mirrorCounters;
        public ObservableCollection<PerformanceCounter> MirrorCounters
        {
            get
            {
                return mirrorCounters;
            }
            set
            {
                mirrorCounters = value; RaisePropertyChanged("MirrorCounters");
            }
        }

        ObservableCollection<PerformanceCounterCategory> principalCategories;
        public ObservableCollection<PerformanceCounterCategory> PrincipalCategories
        {
            get
            {
                return principalCategories;
            }
            set
            {
                principalCategories = value; RaisePropertyChanged("PrincipalCategories");
            }
        }

        ObservableCollection<PerformanceCounter> principalCounters;
        public ObservableCollection<PerformanceCounter> PrincipalCounters
        {
            get
            {
                return principalCounters;
            }
            set
            {
                principalCounters = value; RaisePropertyChanged("PrincipalCounters");
            }
        }

        ObservableCollection<string> mirrorInstances;
        public ObservableCollection<string> MirrorInstances
        {
            get
            {
                return mirrorInstances;
            }
            set
            {
                mirrorInstances = value; RaisePropertyChanged("MirrorInstances");
            }
        }

        /// <summary>
        /// Set to null both by the PrincipalCategory setter and when the chosen category reports no
        /// instances.
        /// </summary>
        ObservableCollection<string> principalInstances;
        public ObservableCollection<string> PrincipalInstances
        {
            get
            {
                return principalInstances;
            }
            set
            {
                principalInstances = value; RaisePropertyChanged("PrincipalInstances");
            }
        }

        /// <summary>
        /// Each command is created on the first read and cached, so every binding gets the same
        /// RelayCommand instance.
        /// </summary>
        RelayCommand selectPrincipalCategories;
        public ICommand SelectPrincipalCategoriesCommand
        {
            get
            {
                if (selectPrincipalCategories == null)
                {
                    // The second delegate drives CanExecute, so a control bound to this command is
                    // enabled only while a principal machine name is set.
                    selectPrincipalCategories = new RelayCommand(() => SelectPrincipalCategories(), () => CanExecuteSelectPrincipalCategories());
                }
                return selectPrincipalCategories;
            }
        }

        private bool CanExecuteSelectPrincipalCategories()
        {
            // Only null or empty disables the command. The default "." passes, and GetCategories
            // reads "." as the local computer.
            return !string.IsNullOrEmpty(PrincipalMachineName);
        }

        public void SelectPrincipalCategories()
        {
            // Queries every performance counter category registered on the named machine.
            PerformanceCounterCategory[] categories = PerformanceCounterCategory.GetCategories(PrincipalMachineName);
            if (categories == null || categories.Length == 0) PrincipalCategories = null;
            else
            {
                // Keeps only categories whose name contains "Database", with case-sensitive
                // matching: a category named "SQLServer:Databases" is kept, while
                // "SQLServer:Locks" and any lower-case "database" name are dropped.
                IEnumerable<PerformanceCounterCategory> selection = from p in categories where p.CategoryName.Contains("Database") select p;
                // Sorts by category name. The query is deferred, so both Any and the collection
                // constructor below run the filter and sort over the array.
                selection = selection.OrderBy(p => p.CategoryName);
                // When no category matched, the list becomes null, the same state as a machine
                // that returned no categories, so the view only has one empty case to handle.
                PrincipalCategories = selection.Any() ? new ObservableCollection<PerformanceCounterCategory>(selection) : null;
            }
        }

        RelayCommand selectPrincipalInstances;
        public ICommand SelectPrincipalInstancesCommand
        {
            get
            {
                if (selectPrincipalInstances == null)
                {
                    selectPrincipalInstances = new RelayCommand(() => SelectPrincipalInstances(), () => CanExecuteSelectPrincipalInstances());
                }
                return selectPrincipalInstances;
            }
        }

        private bool CanExecuteSelectPrincipalInstances()
        {
            // Instances need only a chosen category, not a machine name.
            return (PrincipalCategory != null);
        }

        public void SelectPrincipalInstances()
        {
            // A category without instances returns an empty array, which leaves PrincipalInstances
            // null.
            string[] instances = PrincipalCategory.GetInstanceNames();
            if (instances == null || instances.Length == 0) PrincipalInstances = null;
            else PrincipalInstances = new ObservableCollection<string>(instances);
        }

        RelayCommand selectPrincipalCounters;
        public ICommand SelectPrincipalCountersCommand
        {
            get
            {
                if (selectPrincipalCounters == null)
                {
                    selectPrincipalCounters = new RelayCommand(() => SelectPrincipalCounters(), () => CanExecuteSelectPrincipalCounters());
                }
                return selectPrincipalCounters;
            }
        }

        private bool CanExecuteSelectPrincipalCounters()
        {
            // Both a category and a non-empty instance name are needed, because the counters are
            // read for one instance.
            return PrincipalCategory != null && !string.IsNullOrEmpty(PrincipalInstance);
        }

        public void SelectPrincipalCounters()
        {
            // Reads the counters of the chosen category for the chosen instance only.
            PerformanceCounter[] counters = PrincipalCategory.GetCounters(PrincipalInstance);
            if (counters == null || counters.Length == 0) PrincipalCounters = null;
            else PrincipalCounters = new ObservableCollection<PerformanceCounter>(counters);
        }

        RelayCommand selectMirrorCategories;
        public ICommand SelectMirrorCategoriesCommand
        {
            get
            {
                if (selectMirrorCategories == null)
                {
                    selectMirrorCategories = new RelayCommand(() => SelectMirrorCategories(), () => CanExecuteSelectMirrorCategories());
                }
                return selectMirrorCategories;
            }
        }

        private bool CanExecuteSelectMirrorCategories()
        {
            // Works like the principal check: an empty name disables the command and "." selects
            // the local computer.
            return !string.IsNullOrEmpty(MirrorMachineName);
        }

        public void SelectMirrorCategories()
        {
            // Unlike the principal side, the mirror list keeps every category the machine returns,
            // unfiltered and in the order returned.
            PerformanceCounterCategory[] categories = PerformanceCounterCategory.GetCategories(MirrorMachineName);
            if (categories == null || categories.Length == 0) MirrorCategories = null;
            else MirrorCategories = new ObservableCollection<PerformanceCounterCategory>(categories);
        }

        RelayCommand selectMirrorInstances;
        public ICommand SelectMirrorInstancesCommand
        {
            get
            {
                if (selectMirrorInstances == null)
                {
                    selectMirrorInstances = new RelayCommand(() => SelectMirrorInstances(), () => CanExecuteSelectMirrorInstances());
                }
                return selectMirrorInstances;
            }
        }

        private bool CanExecuteSelectMirrorInstances()
        {
            return (MirrorCategory != null);
        }

        public void SelectMirrorInstances()
        {
            // Reads the instance names of the chosen mirror category; an empty array gives a null
            // list.
            string[] instances = MirrorCategory.GetInstanceNames();
            if (instances == null || instances.Length == 0) MirrorInstances = null;
            else MirrorInstances = new ObservableCollection<string>(instances);
        }

        RelayCommand selectMirrorCounters;
        public ICommand SelectMirrorCountersCommand
        {
            get
            {
                if (selectMirrorCounters == null)
                {
                    selectMirrorCounters = new RelayCommand(() => SelectMirrorCounters(), () => CanExecuteSelectMirrorCounters());
                }
                return selectMirrorCounters;
            }
        }

        private bool CanExecuteSelectMirrorCounters()
        {
            // Both a mirror category and a non-empty instance name are required before counters
            // can be read.
            return MirrorCategory != null && !string.IsNullOrEmpty(MirrorInstance);
        }

        public void SelectMirrorCounters()
        {
            // Reads the counters of the chosen mirror category for the chosen instance; an empty
            // result gives a null list.
            PerformanceCounter[] counters = MirrorCategory.GetCounters(MirrorInstance);
            if (counters == null || counters.Length == 0) MirrorCounters = null;
            else MirrorCounters = new ObservableCollection<PerformanceCounter>(counters);
        }
    }
}
