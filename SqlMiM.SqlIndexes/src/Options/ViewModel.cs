/*
 * Holds four option values for binding: whether system databases are included, a maximum index
 * count, an average fragmentation percentage and a maximum timeout. Each setter stores the value
 * and raises PropertyChanged. Nothing in this class loads or saves them.
 */
using System.Windows;

using MvvmFoundation.Wpf;

using SqlMiM.SqlIndexes.Core;
using SqlMiM.SqlIndexes.Model;
using SqlMiM.SqlIndexes.ViewModel;
using SqlMiM.Common.Core;
using SqlMiM.Common.Model;



namespace SqlMiM.SqlIndexes.Options {
    public class ViewModel : ObservableObject {
        private bool isSystemDatabasesEnabled;
        private int maxIndexes;
        private byte avgPercentFragmentation;
        private byte timeoutMax;
        /// <summary>
        /// The choices offered for MaxIndexes; the MaxIndexes setter accepts any int, not only
        /// these.
        /// </summary>
        private int[] maxIndexesAvailables = new int[] { 10, 20, 30, 50, 100, 200, 500, 1000 };

        public bool IsSystemDatabasesEnabled {
            get { return isSystemDatabasesEnabled; }
            set {
                isSystemDatabasesEnabled = value;
                RaisePropertyChanged("IsSystemDatabasesEnabled");
            }
        }
        public int MaxIndexes {
            get { return maxIndexes; }
            set { maxIndexes = value; RaisePropertyChanged("MaxIndexes"); }
        }
        public int[] MaxIndexesAvailables {
            get { return maxIndexesAvailables; }
        }
        /// <summary>
        /// A byte, so values range from 0 to 255.
        /// </summary>
        public byte AvgPercentFragmentation {
            get { return avgPercentFragmentation; }
            set {
                avgPercentFragmentation = value;
                RaisePropertyChanged("AvgPercentFragmentation");
            }
        }
        /// <summary>
        /// Also a byte, limited to 0 to 255.
        /// </summary>
        public byte TimeoutMax {
            get { return timeoutMax; }
            set {
                timeoutMax = value;
                RaisePropertyChanged("TimeoutMax");
            }
        }
    }
}
