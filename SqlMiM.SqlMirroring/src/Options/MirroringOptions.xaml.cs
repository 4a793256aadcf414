/*
 * Builds the options control and gives it a new ViewModel as DataContext;
 * MirroringOptionsPage.Content then replaces that DataContext with the view model it seeds.
 */
using System.Windows.Controls;

namespace SqlMiM.SqlMirroring.Options
{
    public partial class MirroringOptions : UserControl
    {
        ViewModel vm;

        public MirroringOptions()
        {
            InitializeComponent();
            vm = new ViewModel();
            DataContext = vm;
        }
    }
}
