using System;
using System.Collections.Generic;
using System.Windows;
using SqlMiM.Common;
using SqlMiM.Common.Interfaces;
using SqlMiM.Common.Themes;

namespace SqlMiM
{
    /// <summary>
    /// The theme page and the pages the plugin groups registered, each loaded with the
    /// configuration object named after its class. OK commits them and saves the store; any other
    /// close cancels them.
    /// </summary>
    public partial class OptionsWindow : Window
    {
        readonly List<IOptionsPage> optionsPages = new List<IOptionsPage>();

        public OptionsWindow()
        {
            InitializeComponent();
            optionsPages.Add(new ThemeOptionsPage());
            optionsPages.AddRange(Context.Current.Options);
            foreach (IOptionsPage page in optionsPages)
                page.Load(Context.Current.Configuration[page.GetType().Name]);
            pages.ItemsSource = optionsPages;
            pages.SelectedIndex = 0;
        }

        void Ok_Click(object sender, RoutedEventArgs e)
        {
            foreach (IOptionsPage page in optionsPages)
                page.Commit();
            Context.Current.Configuration.Save();
            DialogResult = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (DialogResult != true)
            {
                foreach (IOptionsPage page in optionsPages)
                    page.Cancel();
            }
            base.OnClosed(e);
        }
    }
}
