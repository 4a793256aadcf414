/*
 * Wraps one UnusedIndex for binding and raises PropertyChanged only when a different object is
 * assigned.
 */
using Microsoft.Win32;
using SqlMiM.SqlMirroring.Model;
using MvvmFoundation.Wpf;
namespace SqlMiM.SqlMirroring.ViewModel
{
    public class UnusedIndexView : ObservableObject
    {
        SqlMiM.SqlMirroring.Model.UnusedIndex unusedIndex;
        public SqlMiM.SqlMirroring.Model.UnusedIndex UnusedIndex
        {
            get { return unusedIndex; }
            // Assigning the value already held does nothing, so bound views get no redundant
            // refresh.
            set { if (value != unusedIndex) { unusedIndex = value; RaisePropertyChanged("UnusedIndex"); } }
        }

        public UnusedIndexView(SqlMiM.SqlMirroring.Model.UnusedIndex UnusedIndex)
        {
            // Goes through the setter; since the field starts null, any non-null argument is
            // stored.
            this.UnusedIndex = UnusedIndex;
        }

        /// <summary>
        /// Leaves UnusedIndex null until a caller assigns one.
        /// </summary>
        public UnusedIndexView() { }
    }
}
