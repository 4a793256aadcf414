/*
 * Exposes the per-database I/O usage screen as a plugin with a fixed identity, name, icon and key.
 * Activate creates a view and a new view model and binds them. Deactivate drops both, so Display
 * is null until the next Activate. Refresh calls Load on the current view model and so needs
 * Activate to have run first.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SqlMiM.Common;
using SqlMiM.Common.Model;

namespace SqlMiM.SqlServer.SpaceUsage
{
    public class Plugin : IPlugin
    {
        View view;
        ViewModel viewModel;
        ImageSource icon;
        IPluginGroup group;

        private Guid identity = new Guid("5D0A29D4-3930-4f3c-B309-087E5CBF6C83");
        public Guid Identity
        {
            get { return identity; }
        }

        public IPluginGroup Group
        {
            get { return group; }
        }

        public string Name
        {
            get { return "Databases I/O Usage"; }
        }

        public string Description
        {
            get { return "check database usage I/O"; }
        }

        public int Index
        {
            // Both this plugin and the server statistics plugin report Index 1.
            get { return 1; }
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
            get { return Key.None; }
        }

        public ImageSource Icon
        {
            get { return icon; }
        }

        public Plugin(IPluginGroup group)
        {
            this.group = group;
            // Relative pack URI to an image resource in the SqlMiM.SqlServer assembly.
            icon = new BitmapImage(new Uri(@"/SqlMiM.SqlServer;component/Images/chart_pie.png", System.UriKind.Relative));
        }

        public void Activate()
        {
            view = new View();
            viewModel = new ViewModel();
            view.DataContext = viewModel;
        }
        public void Refresh()
        {
            viewModel.Load();
        }
        public void Deactivate()
        {
            view = null;
            viewModel = null;
        }
    }
}
