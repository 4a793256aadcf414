/*
 * Code-behind for the fragmented-index view. Besides loading its XAML, it only stops mouse-wheel
 * input that comes from an ItemsControl.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SqlMiM.SqlIndexes.FragmentedIndexes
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

        private void scroll_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Marking the preview event handled also marks the bubbling MouseWheel, so elements
            // further along the route do not scroll on it.
            if (e.Source as ItemsControl != null)
            {
                e.Handled = true;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
