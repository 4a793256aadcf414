/*
 * Describes the report export plugin to the host through IPlugin: fixed names, an index of 0, no
 * shortcut key, and a View and icon built once in the constructor. Activate, Start, Deactivate,
 * Stop and Refresh are empty, so any export work has to come from the View and the view model it
 * creates.
 */
using System;

namespace SqlMiM.ReportingServices.ReportExportPlugin
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;
    
    using SqlMiM.Common;

    public class Plugin : IPlugin
    {
        /// <summary>
        /// This GUID is a constant, so every instance reports the same identity.
        /// </summary>
        private Guid identity = new Guid("0B9C49F2-AECF-4829-8EB2-DA406A423E8C");
        private View view;
        private ImageSource icon;
        private IPluginGroup group;

        public Guid Identity { get { return identity; } }

        public IPluginGroup Group { get { return group; } }

        public string Name { get { return "Export reports to files"; } }
        
        public string Description { get { return "Export reports to files"; } }

        public int Index { get { return 0; } }

        public UserControl Display { get { return view; } }

        public Key Key { get { return Key.None; } }

        public ImageSource Icon { get { return icon; } }

        public Plugin(IPluginGroup group)
        {
            this.group = group;

            view = new View();

            icon = new BitmapImage(new Uri("/SqlMiM.ReportingServices;component/Images/export.png", UriKind.Relative));
        }

        public void Activate()
        {
            
        }

        public void Start()
        {
        }

        public void Deactivate()
        {
        }

        public void Stop()
        {
        }

        public void Refresh()
        {
        }
    }
}
