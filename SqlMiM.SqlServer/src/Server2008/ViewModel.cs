/*
 * Tracks the SQL Server user connection count over time for a view bound to UserConnections.
 * Counter setup runs on a background worker. Its completion handler runs on the thread that
 * started the worker, and there it creates a dispatcher timer that calls GetPerfs_DoWork every ten
 * seconds. Each tick reads the counter and records the value against the current second of the
 * minute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using SqlMiM.Common.Model;
using SqlMiM.SqlServer.Model;
using SqlMiM.Common.Core;
using MvvmFoundation.Wpf;
using SqlMiM.Common.Trace;
using SqlMiM.SqlServer.Core;
using System.Diagnostics;
using System.Windows.Threading;
using Perf=SqlMiM.SqlServer.Core;


namespace SqlMiM.SqlServer.Server2008
{
    public class ViewModel : ObservableObject
    {

        #region Fields and Properties

        int totalInterval;

        /// <summary>
        /// Starts as ten null slots; the timer is created only after SetUpPerformanceCounters has
        /// replaced it, so the tick loop never meets a null entry.
        /// </summary>
        PerformanceCounter[] perfCounters = new PerformanceCounter[10];


        public int TotalInterval
        {
            get { return totalInterval; }
            set { totalInterval = value; RaisePropertyChanged("TotalInterval"); }
        }


        int maxConnections;

        public int MaxConnections
        {
            get { return maxConnections; }
            set { maxConnections = value; RaisePropertyChanged("MaxConnections"); }
        }


        ObservableCollection<Perf.ConnectionStat> userConnections;

        public ObservableCollection<Perf.ConnectionStat> UserConnections
        {
            get { return userConnections; }
            set { userConnections = value; RaisePropertyChanged("UserConnections"); }
        }



        System.Collections.Queue internalUserConnectionsQueue;

        #endregion




        BackgroundWorker workerGetPerfs;

        DispatcherTimer timer;


        #region constructor

        public ViewModel()
        {

            TotalInterval = 60;
            MaxConnections = 100;

            UserConnections = new ObservableCollection<ConnectionStat>();


            // Creating performance counters can be slow, so it runs off the UI thread. The timer
            // is created only after setup has succeeded; a failed setup is notified.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork +=
                (object sender, DoWorkEventArgs args) =>
                {
                    SetUpPerformanceCounters();
                };
            worker.RunWorkerCompleted +=
                (object sender, RunWorkerCompletedEventArgs args) =>
                {
                   if (args.Error != null)
                   {
                       Notifier.Current.Notify(args.Error);
                       return;
                   }
                   // This DispatcherTimer constructor starts the timer at once. Its handler runs
                   // on the dispatcher of the thread running this completion handler, which is the
                   // UI thread when the view model was built there.
                   timer = new DispatcherTimer(TimeSpan.FromSeconds(10), DispatcherPriority.Background, GetPerfs_DoWork, Dispatcher.CurrentDispatcher);
                };
            worker.RunWorkerAsync();

        }


        private void workerGetPerfs_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion





        #region WorkerGetPerfs


        /// <summary>
        /// UserConnections holds at most 60 entries, keyed by second of the minute. For example, a
        /// tick at second 5 adds an entry with Time 5; a later tick that again falls on second 5
        /// overwrites that entry's Number instead of adding one.
        /// </summary>
        void GetPerfs_DoWork(object sender, EventArgs e)
        {
            if (perfCounters == null || perfCounters.Length == 0) return;

            // get the values of the performance counters
            foreach (PerformanceCounter info in perfCounters)
            {
                if (info.CounterName == "User Connections")
                {
                    int time = DateTime.Now.Second;
                    // The float reading is truncated toward zero by the int cast.
                    int count =(int) info.NextValue();

                    var cs = UserConnections.Where(c => c.Time == time).FirstOrDefault();
                    if (cs == null)
                        UserConnections.Add(new Perf.ConnectionStat(){Number=count,Time=time});
                    else
                        cs.Number = count;
                }

            }

        }

        #endregion

        #region Set Up Perfs counters

        /// <summary>
        /// Reads the counter from a fixed, instance-specific category. If that category or counter
        /// does not exist, the constructor throws, the worker reports the error and no timer is
        /// created.
        /// </summary>
        private void SetUpPerformanceCounters()
        {

            perfCounters = new PerformanceCounter[1];
            perfCounters[0] = new PerformanceCounter("MSSQL$SQL2008:General Statistics", "User Connections");

        }
        #endregion

        #region Enum


        enum ADO_Net_Performance_Counters
        {
            NumberOfActiveConnectionPools,
            NumberOfReclaimedConnections,
            HardConnectsPerSecond,
            HardDisconnectsPerSecond,
            NumberOfActiveConnectionPoolGroups,
            NumberOfInactiveConnectionPoolGroups,
            NumberOfInactiveConnectionPools,
            NumberOfNonPooledConnections,
            NumberOfPooledConnections,
            NumberOfStasisConnections
        }
        #endregion
    }
}
