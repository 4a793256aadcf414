/*
 * Loads file I/O totals per database in the background and shows them through the bound
 * SpaceUsages collection. The constructor starts the first load. The worker thread calls
 * GetFilesStatistics, and the completion handler, back on the thread that called Load, wraps each
 * FilesStat in a FilesStatView and adds it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using MvvmFoundation.Wpf;
using SqlMiM.SqlServer.ViewModel;
using SqlMiM.SqlServer.Core;
using SqlMiM.SqlServer.Model;
using SqlMiM.Common.Trace;

namespace SqlMiM.SqlServer.SpaceUsage
{
    public class ViewModel : ObservableObject 
    {
        #region fields
        RelayCommand selectElements;
        BackgroundWorker bgw;

        ObservableCollection<FilesStatView> spaceUsages;
        #endregion

        #region Properties

        public ObservableCollection<FilesStatView> SpaceUsages
        {
            get { return spaceUsages; }
            set { spaceUsages = value; RaisePropertyChanged("SpaceUsages"); }
        }
        #endregion

        #region ctors
        public ViewModel()
        {
            SpaceUsages = new ObservableCollection<FilesStatView>( );
            Load( );
        }
        #endregion
        #region methods

        public void Load( )
        {
            // Clearing first means a refresh shows only the rows from this run. A load still in
            // flight keeps its own worker, whose rows are dropped when it completes.
            SpaceUsages.Clear( );
            bgw = new BackgroundWorker( );

            bgw.DoWork += ( sender, args ) =>
            {
                args.Result = SpaceManagementServices.Current.GetFilesStatistics( );
            };

            bgw.RunWorkerCompleted += ( sender, args ) =>
            {
                if( sender != bgw )
                    return;
                if( args.Error != null )
                {
                    Notifier.Current.Notify( args.Error );
                    return;
                }
                // A null list means the query returned no rows or failed inside the service, which
                // has already notified the failure, so the collection stays empty.
                List<FilesStat> stats = args.Result as List<FilesStat>;
                if( stats == null )
                    return;

                foreach( FilesStat stat in stats )
                {
                    SpaceUsages.Add( new FilesStatView{ FilesStat = stat } );
                }
            };
            bgw.RunWorkerAsync( );
        }
        #endregion
    }
}
