/*
 * Wraps an UnusedIndex for binding and raises a change when a different one is assigned.
 */
using MvvmFoundation.Wpf;
using SqlMiM.SqlIndexes.Model;

namespace SqlMiM.SqlIndexes.ViewModel
{
    public class UnusedIndexView : ObservableObject
    {
        private UnusedIndex unusedIndex;

        public UnusedIndex UnusedIndex
        {
            get { return unusedIndex; }
            set { if (value != unusedIndex)
                {
                    unusedIndex = value;
                    RaisePropertyChanged("UnusedIndex");
                }
            }
        }

        public UnusedIndexView(UnusedIndex UnusedIndex)
        {
            // The parameter shares the property's name, so this. is what routes the value through
            // the property setter.
            this.UnusedIndex = UnusedIndex;
        }

        public UnusedIndexView() { }

    }
}
