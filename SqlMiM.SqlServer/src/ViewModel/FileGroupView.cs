using MvvmFoundation.Wpf;
using SqlMiM.SqlServer.Model;

namespace SqlMiM.SqlServer.ViewModel
{
    /// <summary>
    /// One file group row of a database in the file sizes page.
    /// </summary>
    public class FileGroupView : ObservableObject
    {
        FileGroup fileGroup;
        public FileGroup FileGroup
        {
            get { return fileGroup; }
            set { fileGroup = value; RaisePropertyChanged("FileGroup"); }
        }

        public FileGroupView(FileGroup fileGroup)
        {
            FileGroup = fileGroup;
        }
    }
}
