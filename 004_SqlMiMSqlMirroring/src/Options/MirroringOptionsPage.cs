using SqlMiM.Common.Interfaces;
using SqlMiM.Common.Framework;
using System.Windows.Controls;
using SqlMiM.Common.Framework.Configuration;

namespace SqlMiM.SqlMirroring.Options
{
    public class MirroringOptionsPage : IOptionsPage
    {
        public const string NAME = "MirroringOptionsPage";
        /// <summary>
        /// "." means the local machine for performance counter queries.
        /// </summary>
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
        /// Content sets the control and the view model together, so testing either one is
        /// equivalent.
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
        /// Both Commit and Cancel only drop the control and the view model. The next Content call
        /// builds fresh ones, so selections never survive either call.
        /// </summary>
        public void Commit()
        {
            if (optionControl == null) return;
            optionViewModel = null;
            optionControl = null;
        }

        public void Load(ConfigurationObject value)
        {
            this.configurationObject = value;
        }

        /// <summary>
        /// Built lazily and reused until Commit or Cancel. The DataContext assigned here replaces
        /// the one set by the control's constructor.
        /// </summary>
        public object Content
        {
            get
            {
                if (optionControl != null) return optionControl;
                optionControl = new MirroringOptions();
                optionViewModel = new ViewModel();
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
