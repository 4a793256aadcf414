/*
 * Exposes the report import screen as an IPlugin. The constructor stores the given group, creates
 * a single View and loads an icon from a relative resource path, and the properties return these
 * unchanged. Identity is a fixed Guid, so every instance reports the same value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SqlMiM.Common;

namespace SqlMiM.ReportingServices.ReportImportPlugin {
    public class Plugin : IPlugin {

        private readonly Guid identity = new Guid("EEFE7284-8197-4741-9803-9C5BAEBE7F9C");

        private View view;
        private ImageSource icon;
        private IPluginGroup group;

        public Guid Identity { get { return identity; } }
        public IPluginGroup Group { get { return group; } }
        public string Name { get { return "Import reports form file"; } }
        public string Description { get { return "Import reports form file"; } }
        public int Index { get { return 0; } }
        /// <summary>
        /// Returns the one View built in the constructor, so its state is kept between calls.
        /// </summary>
        public UserControl Display { get { return view; } }
        public Key Key { get { return Key.None; } }
        public ImageSource Icon { get { return icon; } }

        public Plugin(IPluginGroup group) {
            this.group = group;
            view = new View();
            icon = new BitmapImage(new Uri("/SqlMiM.ReportingServices;component/Images/import.png", UriKind.Relative));
        }

        public void Activate() {
        }

        public void Refresh() {
        }

        public void Deactivate() {
        }
    }
}
