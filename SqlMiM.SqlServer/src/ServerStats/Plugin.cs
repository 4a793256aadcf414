/*
 * Exposes the server statistics screen as a plugin with a fixed identity, name, icon and key.
 * Activate builds a new view model, which starts loading at once, and a view bound to it.
 * Deactivate drops both, so Display is null outside an active period. Refresh, which reloads
 * through the view model, needs Activate to have run first.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SqlMiM.Common;
using SqlMiM.Common.Model;

namespace SqlMiM.SqlServer.ServerStats
{
    public class Plugin : IPlugin
    {
        View view;
        ViewModel viewModel;
        ImageSource icon;
        IPluginGroup group;

        /// <summary>
        /// The GUID is a constant, so the plugin's identity is the same on every run.
        /// </summary>
        readonly Guid identity = new Guid("8B28A135-7DA1-4716-A69C-8DAC4B55FABB");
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
            get { return "Server stats"; }
        }

        public string Description
        {
            get { return "check Server statistics"; }
        }

        public int Index
        {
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
            // The icon is loaded once per plugin instance from a resource in the SqlMiM.SqlServer
            // assembly.
            icon = new BitmapImage(new Uri(@"/SqlMiM.SqlServer;component/Images/server_chart.png", UriKind.Relative));
        }

        public void Activate()
        {
            viewModel = new ViewModel();
            view = new View();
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
