/*
 * Holds a database and its file group views for binding, and derives from them a list of name and
 * size pairs.
 */
using SqlMiM.Common.Model;
using SqlMiM.Common.ViewModel;
using System.Collections.ObjectModel;
using Model=SqlMiM.SqlServer.Model;
using MvvmFoundation.Wpf;

namespace SqlMiM.SqlServer.ViewModel
{
    public class DatabaseFilesGroupsView : ObservableObject
    {
        Database database;
        public Database Database
        {
            get { return database; }
            set { database = value; RaisePropertyChanged("Database"); }
        }

        public ObservableCollection<FileGroupView> FileGroupsView
        {
            get { return fileGroups; }
            set { fileGroups = value; RaisePropertyChanged("FileGroupsView"); }
        }
        public ObservableCollection<Model.Size> AllSizes
        {
            get
            {
                // Each read rebuilds the same collection instance: it is cleared and refilled with
                // one entry per file group, named by the group and valued by its current size. For
                // example, two groups give two entries. FileGroupsView must not be null here.
                allSizes.Clear();

                foreach (FileGroupView item in FileGroupsView)
                {
                    allSizes.Add(new Model.Size() { Name = item.FileGroup.FileGroupName, Value = item.FileGroup.CurrentSize });

                }

                return allSizes;
            }
        }

        ObservableCollection<FileGroupView> fileGroups;


        ObservableCollection<Model.Size> allSizes;



        public DatabaseFilesGroupsView()
        {
            FileGroupsView = new ObservableCollection<FileGroupView>();
            allSizes = new ObservableCollection<Model.Size>();

        }

    }
}
