/*
 * Describes the Mirroring plugin group with a fixed name and description, an icon and a list of
 * plugins. The constructor records the new instance as Current, so Current throws until a group
 * has been constructed, and a later construction takes its place. Start creates an empty plugin
 * list and registers a MirroringOptionsPage with the shared Context options. End does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SqlMiM.Common;
using Microsoft.Win32;
using System.Windows.Media.Imaging;

namespace SqlMiM.SqlMirroring
{
    public class PluginGroup : IPluginGroup
    {
        /// <summary>
        /// Null until Start runs or a caller assigns a list through Plugins.
        /// </summary>
        private List<IPlugin> plugins;
        public string Name
        {
            get
            {
                return "Mirroring";
            }
        }

        public string Description
        {
            get
            {
                return "Mirroring management";
            }
        }

        private ImageSource icon;
        public ImageSource Icon
        {
            get
            {
                return icon;
            }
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

        static PluginGroup current;
        public static PluginGroup Current
        {
            get
            {
                if (current == null)
                    throw new InvalidOperationException("No Context created");
                return current;
            }
        }

        /// <summary>
        /// Starts at 1 until a caller sets another value.
        /// </summary>
        int index = 1;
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

        public void Start()
        {
            // Any list assigned through Plugins before this call is replaced by a new, empty one.
            plugins = new List<IPlugin>();
            // Each Start call adds a new options page, so calling Start twice registers two pages.
            Context.Current.Options.Add(new SqlMiM.SqlMirroring.Options.MirroringOptionsPage());
        }

        public void End()
        {
        }

        public PluginGroup()
        {
            current = this;
            // A relative pack URI to an image resource in the SqlMiM.SqlMirroring assembly; it is
            // built in the constructor, so each instance has its own icon.
            icon = new BitmapImage(new Uri(@"/SqlMiM.SqlMirroring;component/Images/database_mirroring.png", UriKind.Relative));
        }
    }
}
