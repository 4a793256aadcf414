/*
 * Builds the Reporting Services plugin group. The constructor loads the group icon from a resource
 * in this assembly, and Start creates the plugin list with one import plugin and one export
 * plugin, each given this group as its owner. Plugins stays null until Start or the setter runs,
 * and calling Start again replaces the list with new plugin instances.
 */
using System;
using System.Collections.Generic;

namespace SqlMiM.ReportingServices
{
    using SqlMiM.Common;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class PluginGroup : IPluginGroup
    {
        /// <summary>
        /// Starts at 2 until a caller assigns Index.
        /// </summary>
        private int index = 2;
        private List<IPlugin> plugins;
        private ImageSource icon;

        public string Name { get { return "Reporting Services"; } }

        public string Description { get { return "Management de Reporting Services par Batch"; } }

        public ImageSource Icon { get { return icon; } }

        public List<IPlugin> Plugins
        {
            get { return plugins; }
            set { plugins = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public void Start()
        {
            plugins = new List<IPlugin>();

            plugins.Add(new ReportImportPlugin.Plugin(this));
            plugins.Add(new ReportExportPlugin.Plugin(this));
        }

        public void End()
        {
        }

        public PluginGroup()
        {
            icon = new BitmapImage(new Uri("/SqlMiM.ReportingServices;component/Images/groupIcon.png", UriKind.Relative));
        }
    }
}
