using System.Windows.Controls;

namespace SqlMiM.SqlIndexes.UnusedIndexes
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
    }
}
