/*
 * Starts every plugin group when the window opens and sorts each group's plugins, and the groups,
 * by Index for the tree. It keeps one plugin active at a time and ends every group when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SqlMiM.Common;

namespace SqlMiM
{
    /// <summary>
    /// The plugin groups with their plugins, and the page of the chosen plugin.
    /// </summary>
    public partial class MainWindow : Window
    {
        readonly List<IPluginGroup> groups = new List<IPluginGroup>()
        {
            new SqlServer.PluginGroup(),
            new SqlIndexes.PluginGroup(),
            new SqlMirroring.PluginGroup(),
            new ReportingServices.PluginGroup()
        };

        IPlugin current;

        public MainWindow()
        {
            InitializeComponent();
            foreach (IPluginGroup group in groups)
            {
                group.Start();
                // The list is sorted after Start, so the order covers whatever Start left in it.
                group.Plugins = group.Plugins.OrderBy(p => p.Index).ToList();
            }
            plugins.ItemsSource = groups.OrderBy(g => g.Index).ToList();
        }

        void Plugins_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            IPlugin plugin = e.NewValue as IPlugin;
            // Selecting a group node rather than a plugin changes nothing; the current plugin
            // stays active.
            if (plugin == null)
                return;
            // The old plugin is deactivated before the new one is activated and shown.
            if (current != null)
                current.Deactivate();
            current = plugin;
            plugin.Activate();
            display.Content = plugin.Display;
        }

        void Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (current != null)
                current.Refresh();
        }

        void Options_Click(object sender, RoutedEventArgs e)
        {
            new OptionsWindow() { Owner = this }.ShowDialog();
        }

        protected override void OnClosed(EventArgs e)
        {
            foreach (IPluginGroup group in groups)
                group.End();
            base.OnClosed(e);
        }
    }
}
