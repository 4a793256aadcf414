/*
 * Code-behind for the transfer-logs user control, which intercepts mouse-wheel input coming from
 * item lists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SqlMiM.SqlMirroring.TransferLogs
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        public View()
        {
            InitializeComponent();            
        }

        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the preview event handled also suppresses the bubbling MouseWheel event for
            // that ItemsControl.
            if (e.Source is ItemsControl)
                e.Handled = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

    }
}
