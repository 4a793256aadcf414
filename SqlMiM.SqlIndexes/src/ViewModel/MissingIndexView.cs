/*
 * Wraps an Index together with a checkbox state for binding.
 */
using System;

using MvvmFoundation.Wpf;

using SqlMiM.Common.Model;

namespace SqlMiM.SqlIndexes.ViewModel {
    public class MissingIndexView : ObservableObject {
        private Index index;
        private bool isChecked = false;
        public Index Index {
            get { return index; }
            // Raises a change on every assignment, even when the same value is set again.
            set {
                index = value;
                RaisePropertyChanged("Index");
            }
        }
        public bool IsChecked {
            get { return isChecked; }
            set {
                // Unlike Index, this raises a change only on a real change.
                if (value != isChecked) {
                    isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }
        public MissingIndexView() { }
    }
}
