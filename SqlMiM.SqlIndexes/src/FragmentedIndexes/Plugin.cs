/*
 * Plugs the fragmented-index page into the host. The constructor keeps the group and loads the
 * icon, Activate creates a fresh View bound to a new ViewModel, Refresh asks that view model to
 * load, and Deactivate drops both. Calls must come in that order, because Display throws and
 * Refresh fails while no view exists.
 */
using System;
using System.Windows.Controls;
using SqlMiM.Common;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;


namespace SqlMiM.SqlIndexes.FragmentedIndexes
{
    public class Plugin : IPlugin
    {
        View view = null;
        ViewModel viewModel = null;
        ImageSource icon = null;
        
        IPluginGroup group = null;
        public IPluginGroup Group
        {
            get
            {
                return this.group;
            }
        }
            
       #region IPlugin Members
        public Guid Identity
        {
            // Every instance reports the empty Guid as its identity.
            get { return Guid.Empty; }
        }

        public string Name
        {
            get { return "Fragmented Indexes"; }
        }

        public string Description
        {
            get { return "Most fragmented indexes"; }
        }

        public int Index
        {
            get { return 1;}
        }

        public UserControl Display
        {
            get 
            {
                if (view == null) {
                    throw new ApplicationException("plugin view display is null");
                }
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
        #endregion

        public Plugin(IPluginGroup group)
        {
            this.group = group;
            // A relative pack URI pointing to an image resource in the SqlMiM.SqlIndexes assembly.
            this.icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/SqlMiM.SqlIndexes;component/Images/database_gear.png", UriKind.Relative));     
        }

        #region IPlugin Members

        public void Activate()
        {
            // Each activation builds new objects, so nothing loaded during a previous activation
            // is kept.
            this.view = new View();
            this.viewModel = new ViewModel();
            this.view.DataContext = viewModel;
        }

        public void Refresh()
        {
            viewModel.Load();
        }

        public void Deactivate()
        {
            this.view = null;
            this.viewModel = null;
        }

        #endregion
    }
}
