/*
 * Describes one plugin to its host through IPlugin: a fixed identity, a name, a description, an
 * icon and a view. The view and icon are created once, when the constructor receives the owning
 * group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SqlMiM.Common;
using SqlMiM.ReportingServices.ReportImportFromSharepoint;

namespace SqlMiM.ReportingServices.ReportImportFromSharepoint
{
    public class Plugin : IPlugin
    {
        /// <summary>
        /// A fixed GUID, so Identity is the same value for every instance and every run.
        /// </summary>
        private Guid identity = new Guid("0B9C49F2-AECF-4829-8EB2-DA406A423E8C");
        private View view;
        private ImageSource icon;
        private IPluginGroup group;

        public Guid Identity
        {
            get
            {
                return identity;
            }
        }

        public IPluginGroup Group
        {
            get
            {
                return group;
            }
        }

        public string Name
        {
            get { return "Import from Sharepoint"; }
        }

        public string Description
        {
            get { return "Import into SSRS Reports, and datasource, from a sharepoint integrated SSRS mode"; }
        }

        /// <summary>
        /// Index always returns 0 and Key always returns Key.None; neither depends on any state.
        /// </summary>
        public int Index
        {
            get
            {
                return 0;
            }
        }

        public UserControl Display
        {
            get
            {
                return view;
            }
        }

        public Key Key
        {
            get
            {
                return Key.None;
            }
        }

        public ImageSource Icon
        {
            get { return icon; }
        }

        public Plugin(IPluginGroup group)
        {
            this.group = group;

            // Built once here, so Display returns the same View instance on every read.
            view = new View();
            // A relative pack URI that resolves to Images/export.png among the
            // SqlMiM.ReportingServices assembly's resources.
            icon = new BitmapImage(new Uri("/SqlMiM.ReportingServices;component/Images/export.png", UriKind.Relative));
        }

        public void Activate()
        {
        }
        public void Refresh()
        {
        }
        public void Deactivate()
        {
        }
    }
}
