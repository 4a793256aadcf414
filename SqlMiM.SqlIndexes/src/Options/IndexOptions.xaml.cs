using System.Windows.Controls;

namespace SqlMiM.SqlIndexes.Options
{
    /// <summary>
    /// The index options page; its DataContext is an Options.ViewModel.
    /// </summary>
    public partial class IndexOptions : UserControl
    {
        public IndexOptions()
        {
            InitializeComponent();
        }
    }
}
