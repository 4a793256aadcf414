using System;
using System.Windows;
using SqlMiM.Common.Trace;

namespace SqlMiM
{
    /// <summary>
    /// The program: the login window first, then the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Services notify from worker threads; the message is shown on the window's thread.
            Notifier.Current.Notified += exception =>
                Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(exception.Message, "Sql MiM", MessageBoxButton.OK, MessageBoxImage.Error)));
        }
    }
}
