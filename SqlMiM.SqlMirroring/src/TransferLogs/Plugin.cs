/*
 * Provides a plugin entry with a fixed name, description, index and no shortcut key, whose view
 * and view model exist only between Activate and Deactivate. Activate must run before Refresh,
 * since Refresh calls Load on the view model that Activate creates and Deactivate sets to null.
 * Display returns null outside that window.
 */
using System;
using SqlMiM.Common;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace SqlMiM.SqlMirroring.TransferLogs
{
    public class Plugin : IPlugin
    {
        View view;
        ViewModel viewModel;
        ImageSource icon;

        private IPluginGroup group;
        public IPluginGroup Group { get { return group; } }

        public string Name
        {
            get { return "Logs received / sent"; }
        }

        public string Description
        {
            get { return "Monitor Logs : Received and Sent Bytes"; }
        }

        public int Index
        {
            get { return 1; }
        }

        public UserControl Display
        {
            get { return view; }
        }

        public Key Key
        {
            get { return Key.None; }
        }

        public System.Windows.Media.ImageSource Icon
        {
            get { return icon; }
        }

        public Plugin(IPluginGroup group)
        {
            this.group = group;
            // The icon is loaded in the constructor from a relative pack resource URI, so Icon is
            // available even before Activate.
            icon = new BitmapImage(new Uri("/SqlMiM.SqlMirroring;component/Images/chart_curve.png", UriKind.Relative));
        }

        public void Activate()
        {
            // Each Activate builds a fresh view and view model, replacing any earlier pair.
            view = new View();
            viewModel = new ViewModel();
            // Setting DataContext lets the XAML bindings resolve against this view model.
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
