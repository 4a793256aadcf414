using System;
using SqlMiM.Common.Framework.Configuration;
using SqlMiM.Common.Framework.UserInterfaces;
using SqlMiM.Common.Interfaces;
using SqlMiM.Common.Options;
using SqlMiM.Common.View;

namespace SqlMiM.Common.Themes
{
    /// <summary>
    /// Options page for choosing the active theme. Content creates the view and its view model on
    /// first access. Commit and Cancel release both, so the next access builds new ones.
    /// </summary>
    public sealed class ThemeOptionsPage : IOptionsPage
    {
        public const string NAME = "ThemeOptionsPage";

        /// <summary>
        /// ACTIVE_THEME_PROPERTY is the configuration key that Commit writes the chosen theme's
        /// name under.
        /// </summary>
        public const string 
            ACTIVE_THEME_DEFAULT_VALUE = "Dark Theme",
            ACTIVE_THEME_PROPERTY = "ActiveTheme";


        private ThemeOptions optionControl;

        private ThemeOptionsView optionViewModel;

        private ConfigurationObject configurationObject;

        public ThemeOptionsPage()
        {

        }

        #region IOptionsPage Members

        /// <summary>
        /// Let's the page know we're goint to cancel out of the options page.
        /// </summary>
        public void Cancel()
        {
            if (this.optionViewModel != null)
            {
                this.optionViewModel = null;
                this.optionControl = null;
            }
        }

        /// <summary>
        /// Let's the page know we've been OK'ed.
        /// </summary>
        public void Commit()
        {
            // Nothing was shown, so there is no selection to save. Past this point, Load must
            // already have supplied configurationObject.
            if (optionControl == null)
                return;

            Theme themeTemp = this.optionViewModel.SelectedTheme;

            // Reference comparison with the active theme. Only on a change is the name stored, and
            // then the theme applied.
            if (themeTemp != ThemesServices.Current.ActiveTheme)
            {
                this.configurationObject.SetProperty(ACTIVE_THEME_PROPERTY, themeTemp.Name);
                ThemesServices.Current.UpdateActiveTheme(themeTemp.Name);
            }

            optionViewModel = null;
            optionControl = null;
        }

        /// <summary>
        /// Load is called after all the pages have been created, but before any of the
        /// other methods are called on this object.
        /// </summary>
        public void Load(ConfigurationObject value)
        {
            this.configurationObject = value;
        }

        /// <summary>
        /// Called when the tree wants to know what UIElement to display when this options
        /// page is displayed.
        /// </summary>
        public Object Content
        {
            get
            {
                if (optionControl == null)
                {
                    optionControl = new ThemeOptions();
                    optionViewModel = new ThemeOptionsView();

                    optionControl.DataContext = this.optionViewModel;
                }

                return optionControl;
            }
        }

        /// <summary>
        /// The Name is the key we use to hook up categories and group with this page.
        /// </summary>
        public String Name
        {
            get
            {
                return "Themes";
            }
        }

        /// <summary>
        /// The title to appear in the tree on the left side of the options dialog
        /// </summary>
        public String Title
        {
            get
            {
                return "Themes";
            }
        } 
        #endregion
    }
}
