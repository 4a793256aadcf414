/*
 * Registers the index tools with the host. Start creates the fragmented, missing and unused index
 * plugins in that order and adds the index options page to the host's options.
 */
using System;
using System.Collections.Generic;
using SqlMiM.Common;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using SqlMiM.SqlIndexes.Options;

namespace SqlMiM.SqlIndexes
{
    public class PluginGroup : IPluginGroup
    {

        #region IPluginGroup Members

        public string Name
        {
            get { return "Index";  }
        }

        public string Description
        {
            get { return "Management des index";  }
        }

        ImageSource icon = null;
        public ImageSource Icon
        {
            get { return icon; }
        }     

        List<IPlugin> plugins;
        /// <summary>
        /// Plugins is null until Start runs.
        /// </summary>
        public List<IPlugin> Plugins
        {
            get { return plugins; }
            set { plugins = value; }
        }

        private int index = 1;
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public void Start()
        {
            this.plugins = new List<IPlugin>();
            this.plugins.Add(new FragmentedIndexes.Plugin(this));
            this.plugins.Add(new MissingIndexes.Plugin(this));
            this.plugins.Add(new UnusedIndexes.Plugin(this));
            Context.Current.Options.Add(new IndexOptionsPage());
        }

        public void End()
        {
        }

        #endregion

        static PluginGroup current = null;
        /// <summary>
        /// Each construction replaces the static current, so Current returns the most recently
        /// created group.
        /// </summary>
        public PluginGroup()
        {
            current = this;
            this.icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/SqlMiM.SqlIndexes;component/Images/database_gear.png", UriKind.Relative));     
        }


        public static PluginGroup Current
        {
            get
            {
                // Current throws until a PluginGroup has been constructed.
                if (current == null)
                    throw new InvalidOperationException("No Context created");
                return current;
            }
        }
    }
}
