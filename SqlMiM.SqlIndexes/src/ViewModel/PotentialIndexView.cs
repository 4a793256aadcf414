/*
 * Wraps a PotentialIndex for binding. The results view groups on the path
 * PotentialIndex.DatabaseName, which relies on this property's name.
 */
using MvvmFoundation.Wpf;

using SqlMiM.SqlIndexes.Model;
using SqlMiM.Common.Model;
using SqlMiM.Common.Core;

namespace SqlMiM.SqlIndexes.ViewModel {
    public class PotentialIndexView : ObservableObject {
        private PotentialIndex potentialIndex;

        public PotentialIndex PotentialIndex {
            get { return potentialIndex; }
            set {
                // A change is raised only when the value differs.
                if (value != potentialIndex) {
                    potentialIndex = value;
                    RaisePropertyChanged("PotentialIndex");
                }
            }
        }

        public PotentialIndexView(PotentialIndex potentialIndex) {
            PotentialIndex = potentialIndex;
        }

        public PotentialIndexView() {
        }
    }
}
