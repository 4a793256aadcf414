/*
 * Exposes the unused-indexes page as a plugin. It loads its icon in the constructor and creates
 * and binds a fresh View and ViewModel on Activate. Deactivate releases both, and Refresh calls
 * ViewModel.Load. Display throws ApplicationException unless the plugin is active, and reading
 * Identity or Key throws NotSupportedException.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

using SqlMiM.Common;
using SqlMiM.Common.Core;

namespace SqlMiM.SqlIndexes.UnusedIndexes {
    public class Plugin : IPlugin {

        private View view;
        private ViewModel viewModel;
        private ImageSource icon;
        private IPluginGroup group;

        public IPluginGroup Group {
            get { return group; }
        }
        public Guid Identity {
            get { throw new NotSupportedException(); }
        }
        public string Name {
            get { return "Unused Indexes"; }
        }
        public string Description {
            get { return "Most unused indexes"; }
        }
        public int Index {
            get { return 1; }
        }
        public UserControl Display {
            get {
                if (view == null)
                    throw new ApplicationException("plugin view display is null");
                return view;
            }
        }
        public System.Windows.Input.Key Key {
            get { throw new NotSupportedException(); }
        }
        public ImageSource Icon {
            get { return icon; }
        }

        public Plugin(IPluginGroup group) {
            this.group = group;

            // Loads the image from the SqlMiM.SqlIndexes assembly through a relative pack URI.
            icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/SqlMiM.SqlIndexes;component/Images/database_gear.png", UriKind.Relative));
        }

        public void Activate() {
            view = new View();
            viewModel = new ViewModel();
            view.DataContext = viewModel;
        }

        /// <summary>
        /// Requires Activate first; otherwise viewModel is null.
        /// </summary>
        public void Refresh() {
            viewModel.Load();
        }

        public void Deactivate() {
            view = null;
            viewModel = null;
        }
    }
}
