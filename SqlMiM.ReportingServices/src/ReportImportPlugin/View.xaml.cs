/*
 * Code-behind for the import view: it uses a new ViewModel as its data context and sends wheel
 * scrolling over item lists to the outer scroll viewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SqlMiM.ReportingServices.ReportImportPlugin {
    public partial class View : UserControl {

        private ViewModel viewModel;

        public View() {
            InitializeComponent();
            viewModel = new ViewModel();
            this.DataContext = viewModel;
        }

        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // A wheel delta of 120 moves the outer viewer up 120 units, and setting Handled stops
            // later handlers from also scrolling.
            if (e.Source as ItemsControl != null) {
                scroll.ScrollToVerticalOffset(scroll.VerticalOffset - e.Delta);
                e.Handled = true;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }
    }
}
