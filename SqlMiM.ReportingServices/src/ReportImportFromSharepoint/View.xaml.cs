using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Interop;
using MvvmFoundation.Wpf;
using System.Xml.Serialization;
using ViewModel = SqlMiM.ReportingServices.ReportImportPlugin.ViewModel;

namespace SqlMiM.ReportingServices.ReportImportFromSharepoint
{
    /// <summary>
    /// Définit le comportement des contrôles d'interaction pour le ReportImportFromSharepoint
    /// </summary>
    public partial class View : UserControl
    {
        private ViewModel viewModel;

        public View()
        {
            this.InitializeComponent();
            viewModel = new ViewModel();
            this.DataContext = viewModel;
        }

        
        /// <summary>
        /// Gestion du scroll de la liste
        /// </summary>
        private void scroll_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
            // Only wheel events whose source is an ItemsControl are taken over here; other events
            // fall through to the ScrollViewer as usual.
            if (e.Source as ItemsControl != null) {
                // Delta is positive when the wheel turns away from the user, so subtracting it
                // moves the view up, e.g. offset 300 with delta 120 becomes 180.
                scroll.ScrollToVerticalOffset(scroll.VerticalOffset - e.Delta); // Actually scroll here.
                // Marking the event handled stops the inner list from also scrolling the same turn
                // of the wheel.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Chargement de la zone utilisateur
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            
        }
    }
}
