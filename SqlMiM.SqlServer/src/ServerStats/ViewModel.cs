/*
 * Loads the server snapshot off the UI thread and publishes it through the bindable ServerInfo
 * property. Each Load creates a new worker, so overlapping loads can each finish and set the
 * property. The constructor starts a first load immediately.
 */
using System.ComponentModel;
using SqlMiM.Common.Core;
using Model=SqlMiM.SqlServer.Model;
using MvvmFoundation.Wpf;
using SqlMiM.Common.Trace;

namespace SqlMiM.SqlServer.ServerStats
{
    public class ViewModel : ObservableObject
    {
        private BackgroundWorker bgw;

        private Model.ServerInfo serverInfo;

        public Model.ServerInfo ServerInfo
        {
            get { return serverInfo; }
            set { serverInfo = value; RaisePropertyChanged("ServerInfo"); }

        }

        public ViewModel()
        {
            Load();
        }

        public void Load()
        {

            bgw = new BackgroundWorker();

            bgw.DoWork +=
                (object sender, DoWorkEventArgs args) =>
                {

                    args.Result = Core.ServerInfoServices.Current.GetServerInfos();

                };

            bgw.RunWorkerCompleted +=
                (object sender, RunWorkerCompletedEventArgs args) =>
                {
                    // A failed load is notified and keeps the data shown.
                    if (args.Error != null)
                    {
                        Notifier.Current.Notify(args.Error);
                        return;
                    }
                    // ServerInfo becomes null when the service returned null, for instance when
                    // the first query returned no rows or an error was notified inside the
                    // service.
                    ServerInfo = args.Result as Model.ServerInfo;
                };
            bgw.RunWorkerAsync();
        }




    }
}
