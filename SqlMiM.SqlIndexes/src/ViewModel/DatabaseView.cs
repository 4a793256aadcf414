/*
 * Wraps a Database with a checkbox state for the database lists and the search loops.
 */
using SqlMiM.Common.Model;
using MvvmFoundation.Wpf;


namespace SqlMiM.SqlIndexes.ViewModel {
    public class DatabaseView : ObservableObject {
        private Database database;
        private bool isChecked = false;

        public DatabaseView() { }

        public DatabaseView(Database db) {
            Database = db;
        }

        public Database Database {
            get { return database; }
            set {
                database = value;
                RaisePropertyChanged("Database");
            }
        }

        /// <summary>
        /// Reads through database, so it throws NullReferenceException if the parameterless
        /// constructor was used and Database was never set. It raises no change when Database is
        /// replaced.
        /// </summary>
        public int DbID {
            get { return database.Id; }
        }

        public string DatabaseName {
            get { return database.Name; }
        }

        /// <summary>
        /// Raises a change only when the value actually flips.
        /// </summary>
        public bool IsChecked {
            get { return isChecked; }
            set {
                if (value != isChecked) {
                    isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }
    }
}
