/*
 * Describes the database file sizes page to the plugin host and ties its View to a ViewModel while
 * the page is active. Activate builds a fresh View and ViewModel each time, and the ViewModel's
 * constructor already starts one load. Deactivate drops both, so Display returns null before
 * Activate and after Deactivate.
 */
using System;
using System.Windows.Controls;
using SqlMiM.Common;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SqlMiM.SqlServer.SpaceManagement;

namespace SqlMiM.SqlServer.SpaceManagement
{
    public class Plugin : IPlugin
    {
        #region variables
        Guid identity = new Guid("15115453-B888-4a7e-95A6-10CA7F9BEB66");
        View view;
        ViewModel viewModel;

        ImageSource icon;
        IPluginGroup group;
        #endregion
        #region properties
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
            get { return "Databases files sizes"; }
        }

        public string Description
        {
            get { return "check spaces on all databases"; }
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
        #endregion

        #region ctors
        public Plugin( IPluginGroup group )
        {
            this.group = group;
            icon = new BitmapImage( new Uri( "/SqlMiM.SqlServer;component/Images/chart_pie.png", UriKind.Relative ) );
        }
        #endregion
        #region methods

        public void Activate(){
            view = new View( );
            viewModel = new ViewModel( );
            view.DataContext = viewModel;
        }

        /// <summary>
        /// Starts another load. Activate must have run first, since viewModel is null before it and
        /// after Deactivate.
        /// </summary>
        public void Refresh( )
        {
            viewModel.Load( );
        }

        public void Deactivate()
        {
            view = null;
            viewModel = null;
        }

        public void Stop()
        {

        }
        #endregion

        #region events

        #endregion
    }
}
