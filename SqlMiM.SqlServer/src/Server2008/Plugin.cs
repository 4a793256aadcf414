/*
 * Describes the server performance page to the plugin host: fixed identity, name and description,
 * position 0 and no shortcut key. Its View is built in the constructor, so the counter loading and
 * sampling that the View starts begin as soon as the plugin is constructed, not on Activate.
 * Activate, Refresh and Deactivate do nothing.
 */
using System;
using System.Windows.Controls;
using SqlMiM.Common;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SqlMiM.SqlServer.Server2008
{
    public class Plugin : IPlugin
    {
        #region variables
        Guid identity = new Guid("A50106D7-8C7E-4b7f-9756-609C36B114E8");
        View view;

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
            get { return "General"; }
        }

        public string Description
        {
            get { return "Server Performance"; }
        }

        public int Index
        {
            get { return 0; }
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
            view = new View();
            // The relative pack URI loads the icon from the Images folder compiled into the
            // SqlMiM.SqlServer assembly.
            icon = new BitmapImage( new Uri( "/SqlMiM.SqlServer;component/Images/server_chart.png", UriKind.Relative ) );
        }
        #endregion
        #region methods

        public void Activate()
        {

        }

        public void Refresh( )
        {

        }

        public void Deactivate()
        {

        }
        #endregion

        #region events

        #endregion
    }
}
