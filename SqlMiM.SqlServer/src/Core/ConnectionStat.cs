using MvvmFoundation.Wpf;

namespace SqlMiM.SqlServer.Core
{
    /// <summary>
    /// The user connection count sampled at a second of the minute (0 to 59).
    /// </summary>
    public class ConnectionStat : ObservableObject
    {
        int number;
        public int Number
        {
            get { return number; }
            set { number = value; RaisePropertyChanged("Number"); }
        }

        int time;
        public int Time
        {
            get { return time; }
            set { time = value; RaisePropertyChanged("Time"); }
        }
    }
}
