/*
 * Groups the three SQL Server plugins under one entry with a name, description and icon. The
 * constructor records the newest instance in a static field that Current returns, and Current
 * throws until some instance has been built. Start fills Plugins and passes this group to each
 * plugin; before Start, Plugins is null.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SqlMiM.Common;
using SqlMiM.SqlServer.ServerStats;
using SqlMiM.SqlServer.SpaceManagement;
using SqlMiM.SqlServer.SpaceUsage;

namespace SqlMiM.SqlServer
{
    /// <summary>
    /// Kind a Singleton Class
    /// </summary>
    public class PluginGroup : IPluginGroup
    {
        List<IPlugin> plugins;
        ImageSource icon;
        static PluginGroup current;

        public string Name
        {
            get { return "Sql Server"; }
        }

        public string Description
        {
            get { return "Management d'un Serveur"; }
        }

        public ImageSource Icon
        {
            get { return icon; }
        }
        public List<IPlugin> Plugins
        {
            get
            {
                return plugins;
            }
            set
            {
                plugins = value;
            }
        }

        int index = 0;
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }






        #region Constructor
        public PluginGroup()
        {
            current = this;
            // Relative pack URI to an image compiled as a resource into the SqlMiM.SqlServer
            // assembly.
            icon = new BitmapImage(new System.Uri(@"/SqlMiM.SqlServer;component/Images/server.png", System.UriKind.Relative));
        }
        #endregion


        #region Singleton

        /// <summary>
        /// Current context
        /// </summary>
        public static PluginGroup Current
        {
            get
            {
                // Only a constructor call sets current, so reading Current before any PluginGroup
                // exists fails here.
                if (current == null) throw new System.InvalidOperationException("No Context created");
                return current;
            }
        }
        #endregion



        public void Start()
        {

            #region Init Plugins

            // A new list is created on each call, so calling Start again replaces the plugin
            // instances rather than adding duplicates.
            plugins = new List<IPlugin>();


            plugins.Add(new ServerStats.Plugin(this));
            plugins.Add(new SpaceManagement.Plugin(this));
            plugins.Add(new SpaceUsage.Plugin(this));



            #endregion

        }


        public void End()
        {

        }

    }
}
