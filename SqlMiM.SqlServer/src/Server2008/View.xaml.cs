/*
 * Code-behind for a live graph of two SQL Server counters, user connections and logins per second.
 * The constructor attaches both data series to userConnectionsGraph and starts a graph group
 * ticking at the updateInterval resource. It then creates the Windows performance counters on a
 * background worker. A dispatcher timer starts only after that, and on each tick GetPerfs_DoWork
 * samples both counters into their series. Changes to the visible interval rescale the time axis,
 * and two buttons resize the graph.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Threading;
using SqlMiM.Common.UserControls.PerfGraph;
using SqlMiM.Common.Trace;

namespace SqlMiM.SqlServer.Server2008
{
    /// <summary>
    /// Logique d'interaction pour View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        #region fields
        private ViewModel viewModel;
        /// <summary>
        /// Replaced by a two-element array in SetUpPerformanceCounters.
        /// </summary>
        private PerformanceCounter[] perfCounters = new PerformanceCounter[10];
        private HistoryData frameUserConnections;
        private HistoryData frameLoginsSec;
        private HistoryGraphGroup _historyGraphGroup;
        private DispatcherTimer timer;
        #endregion


        #region ctors

        public View()
        {
            InitializeComponent();

            _historyGraphGroup = new HistoryGraphGroup( ( TimeSpan )FindResource( "updateInterval" ) );
            _historyGraphGroup.ClearData();            
            InitializeHistoryData();
            
            _historyGraphGroup.Add( userConnectionsGraph );

            _historyGraphGroup.Start( );

            //force to load perf counters
            BackgroundWorker loader = new BackgroundWorker( );
            loader.DoWork += ( sender, args ) =>
            {
                SetUpPerformanceCounters( );
            };
            loader.RunWorkerCompleted += ( sender, args ) =>
            {
                // The timer is only created once the counters exist, so GetPerfs_DoWork never runs
                // against an array with null entries; a failed setup is notified instead. The
                // DispatcherTimer constructor with a handler starts it immediately.
                if( args.Error != null )
                {
                    Notifier.Current.Notify( args.Error );
                    return;
                }
                timer = new DispatcherTimer( ( TimeSpan )FindResource( "updateInterval" ), DispatcherPriority.Background, GetPerfs_DoWork, Dispatcher.CurrentDispatcher );
            };

            loader.RunWorkerAsync( );
        }

        /// <summary>
        /// Both series span GraphDuration and share the same fill and pen brushes, differing only
        /// in pen width. User connections are plotted as an average per second, and logins as a
        /// difference between samples.
        /// </summary>
        private void InitializeHistoryData()
        {
            frameUserConnections = new HistoryData( "UserConnections", userConnectionsGraph.GraphDuration );
            frameUserConnections.Fill = ( Brush )FindResource( "UserConnectionsFill" );
            frameUserConnections.Stroke = new Pen( ( Brush )FindResource( "UserConnectionsPen" ), 0.1d );
            frameUserConnections.Type = HistoryDataType.AveragePerSecond;

            userConnectionsGraph.AddHistoryData( frameUserConnections );

            frameLoginsSec = new HistoryData( "LoginsSec", userConnectionsGraph.GraphDuration );
            frameLoginsSec.Fill = ( Brush )FindResource( "UserConnectionsFill" );
            frameLoginsSec.Stroke = new Pen( ( Brush )FindResource( "UserConnectionsPen" ), 0.2d );
            frameLoginsSec.Type = HistoryDataType.Difference;

            userConnectionsGraph.AddHistoryData( frameLoginsSec );

            userConnectionsGraph.Group = _historyGraphGroup;
            // Axis labels go through RemoveDataMultiplier, which divides each value by 100.
            userConnectionsGraph.VerticalAxisConverter = new ValueToLabelHandler( RemoveDataMultiplier );
            userConnectionsGraph.PropertyChanged += new PropertyChangedEventHandler( HistoryGraphPropertyChanged );
        }

        void SetUpPerformanceCounters( )
        {
            perfCounters = new PerformanceCounter[ 2 ];

            // An exception raised while creating these counters reaches the constructor's
            // completion handler as args.Error, and the timer is then never created.
            perfCounters[ 0 ] = new PerformanceCounter( "MSSQL$SQL2008:General Statistics", "User Connections" );
            perfCounters[ 1 ] = new PerformanceCounter( "MSSQL$SQL2008:General Statistics", "Logins/sec" );

        }

        #endregion
        #region events
        /// <summary>
        /// Marking the tunnelling wheel event handled when it comes from an ItemsControl stops
        /// ordinary MouseWheel handlers, scrolling included, from running for it.
        /// </summary>
        private void scroll_PreviewMouseWheel( object sender, MouseWheelEventArgs e )
        {
            if( e.Source as System.Windows.Controls.ItemsControl != null )
            {
                e.Handled = true;
            }
        }



        /// <summary>
        /// Each counter is matched to its series by CounterName, and its value is stored with the
        /// current UTC time.
        /// </summary>
        private void GetPerfs_DoWork( object sender, EventArgs e )
        {
            if( perfCounters == null || perfCounters.Length == 0 )
                return;

            foreach( var counter in perfCounters )
            {
                int now_seconds = DateTime.Now.Second;
                double value = counter.NextValue( );
                DateTime utc = DateTime.UtcNow;

                if( counter.CounterName == "User Connections" )
                    frameUserConnections.AddData( utc, value );

                if( counter.CounterName == "Logins/sec" )
                    frameLoginsSec.AddData( utc, value );

            }
        }
        /// <summary>
        /// Only VisibleInterval changes trigger a recalculation; YMaxValue and any other property
        /// leave the axes as they are.
        /// </summary>
        private void HistoryGraphPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            HistoryGraph historyGraph = ( HistoryGraph )sender;
            switch( e.PropertyName )
            {
                case "YMaxValue": return;
                case "VisibleInterval":
                    UpdateTimeIntervals( historyGraph );
                    break;
            }
        }

        /// <summary>
        /// Picks value-axis ticks from the power of ten just below YMaxValue. For 4,500 the power
        /// is 1,000 and the ratio 4.5, so major is 1,000 and minor 200. For 800 the power is 100
        /// and the ratio 8, so major is 200 and minor is held at the 100 floor.
        /// </summary>
        void UpdateValueIntervals( HistoryGraph historyGraph )
        {
            double YMaxValue = historyGraph.YMaxValue;
            int digitsInMaxValue = ( int )Math.Pow( 10, ( int )Math.Log10( YMaxValue ) );
            double ratio = YMaxValue / digitsInMaxValue;
            int majorValueInterval;
            if( ratio > 6 )
                majorValueInterval = digitsInMaxValue * 2;
            else if( ratio > 2 )
                majorValueInterval = digitsInMaxValue;
            else
                majorValueInterval = digitsInMaxValue / 2;
            historyGraph.MajorValueInterval = Math.Max( majorValueInterval, 100 );
            historyGraph.MinorValueInterval = Math.Max( majorValueInterval / 5, 100 );
        }

        /// <summary>
        /// Uses the same scheme for the time axis, with a 1-second floor. A 60-second window gives
        /// power 10 and ratio 6, which is not above 6, so major ticks fall every 10 s and minor
        /// ticks every 2 s.
        /// </summary>
        void UpdateTimeIntervals( HistoryGraph historyGraph )
        {
            double TotalSeconds = historyGraph.VisibleInterval.TotalSeconds;
            int digitsInMaxValue = ( int )Math.Pow( 10, ( int )Math.Log10( TotalSeconds ) );
            double ratio = TotalSeconds / digitsInMaxValue;

            int majorValueInterval;
            if( ratio > 6 )
                majorValueInterval = digitsInMaxValue * 2;
            else if( ratio > 2 )
                majorValueInterval = digitsInMaxValue;
            else
                majorValueInterval = digitsInMaxValue / 2;
            historyGraph.MajorTimeInterval = TimeSpan.FromSeconds( Math.Max( majorValueInterval, 1 ) );
            historyGraph.MinorTimeInterval = TimeSpan.FromSeconds( Math.Max( majorValueInterval / 5, 1 ) );
        }

        /// <summary>
        /// Gives the label text for an axis value, so 2,500 shows as 25, formatted in the current
        /// culture.
        /// </summary>
        string RemoveDataMultiplier( double value )
        {
            value /= 100;
            return value.ToString( );
        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {

        }

        private void button1_Click( object sender, RoutedEventArgs e )
        {

        }

        private void btnZoomIn_Click( object sender, RoutedEventArgs e )
        {
            userConnectionsGraph.Width += 20;
            userConnectionsGraph.Height += 20;
        }

        private void btnZoomOut_Click( object sender, RoutedEventArgs e )
        {
            // Each zoom step changes both width and height by 20. Shrinking stops once the width
            // is 120 or less or the height is 70 or less.
            if( userConnectionsGraph.Width >120 && userConnectionsGraph.Height >70)
            {
                userConnectionsGraph.Width -= 20;
                userConnectionsGraph.Height -= 20;
            }
        }
        #endregion
    }
}
