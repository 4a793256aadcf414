using MvvmFoundation.Wpf;
using SqlMiM.SqlServer.Model;

namespace SqlMiM.SqlServer.ViewModel
{
    /// <summary>
    /// One database row of the I/O usage page.
    /// </summary>
    public class FilesStatView : ObservableObject
    {
        FilesStat filesStat;
        public FilesStat FilesStat
        {
            get { return filesStat; }
            set { filesStat = value; RaisePropertyChanged("FilesStat"); }
        }
    }
}
