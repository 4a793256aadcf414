/*
 * Observable view model whose Load runs once during construction and again on each plugin Refresh.
 */
using MvvmFoundation.Wpf;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;

namespace SqlMiM.SqlMirroring.TransferLogs
{
    public class ViewModel : ObservableObject
    {
        RelayCommand selectElements;
        BackgroundWorker bgw;

        public ViewModel()
        {
            Load();
        }

        public void Load()
        {
        }
    }
}
