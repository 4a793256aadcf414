/*
 * Edits the principal and mirror machine names kept in a ConfigurationObject, each defaulting to
 * "." when nothing is stored. Load must run first, because Content and Commit both read the
 * configuration object it supplies. Content builds the control and its view model once and seeds
 * them from the stored values. Commit writes back the names that changed, and Cancel drops the
 * edits. Both then clear the cached control, so the next Content call reads the configuration
 * again.
 */
using SqlMiM.Common.Interfaces;
using SqlMiM.Common.Framework;
using System.Windows.Controls;
using SqlMiM.Common.Framework.Configuration;

namespace SqlMiM.SqlMirroring.Options
{
    public class MirroringOptionsPage : IOptionsPage
    {
        public const string NAME = "MirroringOptionsPage";
        public const string PRINCIPAL_MACHINENAME_DEFAULT_VALUE = ".";
        public const string PRINCIPAL_MACHINENAME_PROPERTY = "PrincipalMachineName";
        public const string MIRROR_MACHINENAME_DEFAULT_VALUE = ".";
        public const string MIRROR_MACHINENAME_PROPERTY = "MirrorMachineName";

        private MirroringOptions optionControl;
        private ViewModel optionViewModel;

        ConfigurationObject configurationObject;

        public MirroringOptionsPage()
        {
        }

        #region IOptionsPage Members

        /// <summary>
        /// Discards the edits without touching the configuration; when nothing has been built yet
        /// there is nothing to drop.
        /// </summary>
        public void Cancel()
        {
            if (optionViewModel != null)
            {
                optionViewModel = null;
                optionControl = null;
            }
        }

        /// <summary>
        /// Stores the machine names that differ from the stored ones, then drops the control and
        /// the view model like Cancel. The next Content call builds fresh ones.
        /// </summary>
        public void Commit()
        {
            // A null control means Content has not been read since the last Commit or Cancel, so
            // there are no edits to save.
            if (optionControl == null) return;
            string principalMachineName = optionViewModel.PrincipalMachineName;
            // Writes only when the value differs from what is stored, with the default counted as
            // stored; with nothing stored and the name left as ".", no property is set.
            if (principalMachineName != (string)configurationObject.GetProperty(PRINCIPAL_MACHINENAME_PROPERTY, PRINCIPAL_MACHINENAME_DEFAULT_VALUE))
                configurationObject.SetProperty(PRINCIPAL_MACHINENAME_PROPERTY, principalMachineName);
            string mirrorMachineName = optionViewModel.MirrorMachineName;
            if (mirrorMachineName != (string)configurationObject.GetProperty(MIRROR_MACHINENAME_PROPERTY, MIRROR_MACHINENAME_DEFAULT_VALUE))
                configurationObject.SetProperty(MIRROR_MACHINENAME_PROPERTY, mirrorMachineName);
            optionViewModel = null;
            optionControl = null;
        }

        public void Load(ConfigurationObject value)
        {
            this.configurationObject = value;
        }

        public object Content
        {
            get
            {
                // The cached control is returned as is, so edits survive repeated reads until
                // Commit or Cancel clears it.
                if (optionControl != null) return optionControl;
                optionControl = new MirroringOptions();
                optionViewModel = new ViewModel();
                optionViewModel.PrincipalMachineName = (string)configurationObject.GetProperty(PRINCIPAL_MACHINENAME_PROPERTY, PRINCIPAL_MACHINENAME_DEFAULT_VALUE);
                optionViewModel.MirrorMachineName = (string)configurationObject.GetProperty(MIRROR_MACHINENAME_PROPERTY, MIRROR_MACHINENAME_DEFAULT_VALUE);
                // Replaces the ViewModel that the MirroringOptions constructor assigned, so the
                // control binds to the seeded values.
                optionControl.DataContext = optionViewModel;
                return optionControl;
            }
        }

        public string Name
        {
            get { return "Mirroring"; }
        }

        public string Title
        {
            get { return "Mirroring"; }
        }

        #endregion
    }
}
