/*
 * Wraps a FragmentedIndex for binding. The results view groups on the path
 * FragmentedIndex.DatabaseName, so that grouping depends on this property's name.
 */
using MvvmFoundation.Wpf;

using SqlMiM.SqlIndexes.Model;
using SqlMiM.Common.Model;
using SqlMiM.Common.Core;

namespace SqlMiM.SqlIndexes.ViewModel {
    public class FragmentedIndexView : ObservableObject {

        private FragmentedIndex fragmentedIndex;

        public FragmentedIndex FragmentedIndex {
            get { return fragmentedIndex; }
            set {
                // A change is raised only when a different value is assigned.
                if (value != fragmentedIndex) {
                    fragmentedIndex = value;
                    RaisePropertyChanged("FragmentedIndex");
                }
            }
        }


        public FragmentedIndexView(FragmentedIndex fragmentedIndex) {
            FragmentedIndex = fragmentedIndex;
        }

        public FragmentedIndexView() {
        }
    }
}
