/*
 * Gathers per-filegroup space figures for every database in the background and feeds them to the
 * bound SpaceDatabases collection one database at a time. internalGetSpaces runs on the worker
 * thread, builds a DatabaseFilesGroupsView per database and passes it through ReportProgress. The
 * ProgressChanged handler then adds that view to the collection, so rows appear as each database
 * is read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using SqlMiM.SqlServer.ViewModel;
using SqlMiM.Common.Core;
using SqlMiM.SqlServer.Core;
using SqlMiM.Common.Model;
using SqlMiM.SqlServer.Model;
using SqlMiM.Common.Trace;

namespace SqlMiM.SqlServer.SpaceManagement
{
    public class ViewModel : ObservableObject
    {
        #region fields
        RelayCommand selectElements;
        BackgroundWorker bgw;

        ObservableCollection<DatabaseFilesGroupsView> spaceDatabases;

        #endregion
        #region properties

        public ICommand SelectElements
        {
            get
            {
                if( selectElements == null )
                {
                }
                return selectElements;
            }
        }

        public ObservableCollection<DatabaseFilesGroupsView> SpaceDatabases
        {
            get { return spaceDatabases; }
            set { spaceDatabases = value; RaisePropertyChanged( "SpaceDatabases" ); }
        }



        #endregion
        #region ctors


        public ViewModel()
        {
            SpaceDatabases = new ObservableCollection<DatabaseFilesGroupsView>( );
            Load( );
        }
        #endregion
        #region methods

        public void Load()
        {
            SpaceDatabases.Clear( );
            bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;
            bgw.DoWork += ( sender, args ) =>
            {
                internalGetSpaces( ( BackgroundWorker )sender );            
            };

            // ProgressChanged runs on the thread that started the worker, which is the only place
            // the bound collection may be changed. Reports of a load that a newer one replaced
            // are dropped.
            bgw.ProgressChanged += ( sender, args ) =>
            {
                if( args.UserState == null || sender != bgw )
                    return;

                SpaceDatabases.Add( args.UserState as DatabaseFilesGroupsView );
            };
            // An exception thrown out of internalGetSpaces ends the run and is reported here.
            // Databases already reported stay in the collection.
            bgw.RunWorkerCompleted += ( sender, args ) =>
            {
                if( args.Error != null )
                    Notifier.Current.Notify( args.Error );
            };
            bgw.RunWorkerAsync();
        }
        
        void internalGetSpaces( BackgroundWorker worker )
        {
            // With a null database list nothing is reported, and the collection stays empty.
            List<Database> databases = DatabasesService.Current.GetDatabases(false);
            if( databases == null )
                return;

            List<FileGroup> groups;
            DatabaseFilesGroupsView dbfgView;
            foreach( Database db in databases )
            {
                // Each database is queried on its own connection. A database whose query returns
                // no rows or fails gives null and is skipped; failures are notified inside the
                // service, and the loop goes on with the next database.
                groups = SpaceManagementServices.Current.GetFileGroupsStatistics(db);
                if(groups != null)
                {
                    dbfgView = new DatabaseFilesGroupsView( );
                    dbfgView.Database = db;
                    foreach( FileGroup fg in groups )
                        dbfgView.FileGroupsView.Add( new FileGroupView( fg ) );

                    // The percentage argument is not read by the ProgressChanged handler; only the
                    // user state is used.
                    worker.ReportProgress( 0, dbfgView );
                }

            }
        }
	    #endregion
    }
}
