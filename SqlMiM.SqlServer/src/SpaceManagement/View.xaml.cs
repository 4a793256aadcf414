/*
 * Code-behind for a user control that builds its XAML content and keeps mouse-wheel events from
 * going past any ItemsControl they come from.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SqlMiM.SqlServer.SpaceManagement
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        ViewModel viewModel;

        public View()
        {
            InitializeComponent();
        }

        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the preview event handled stops WPF from passing the wheel event further
            // along its route, including to the ItemsControl itself.
            if (e.Source as ItemsControl != null)
                e.Handled = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
