using System.Windows.Controls;

namespace SqlMiM.Common.View
{
    /// <summary>
    /// The theme options page; its DataContext is a ThemeOptionsView.
    /// </summary>
    public partial class ThemeOptions : UserControl
    {
        public ThemeOptions()
        {
            InitializeComponent();
        }
    }
}
