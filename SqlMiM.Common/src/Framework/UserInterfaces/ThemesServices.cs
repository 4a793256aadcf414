using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SqlMiM.Common.Themes;

namespace SqlMiM.Common.Framework.UserInterfaces
{
    /// <summary>
    /// The themes the application offers and the one applied to it.
    /// </summary>
    public class ThemesServices
    {
        static ThemesServices current;

        public static ThemesServices Current
        {
            get
            {
                if (current == null)
                    current = new ThemesServices();
                return current;
            }
        }

        private ResourceDictionary appliedDictionary;

        public ThemesServices()
        {
            Themes = new List<Theme>()
            {
                new Theme(ThemeOptionsPage.ACTIVE_THEME_DEFAULT_VALUE, new Uri("/SqlMiM.Common;component/src/Themes/DarkTheme.xaml", UriKind.Relative)),
                new Theme("Light Theme", new Uri("/SqlMiM.Common;component/src/Themes/LightTheme.xaml", UriKind.Relative))
            };
            ActiveTheme = Themes[0];
        }

        public List<Theme> Themes { get; private set; }

        public Theme ActiveTheme { get; private set; }

        /// <summary>
        /// Makes the named theme active and swaps its dictionary into the application's resources.
        /// An unknown name leaves the active theme as it is.
        /// </summary>
        public void UpdateActiveTheme(string name)
        {
            Theme theme = Themes.FirstOrDefault(t => t.Name == name);
            if (theme == null)
                return;
            ActiveTheme = theme;

            ResourceDictionary dictionary = (ResourceDictionary)Application.LoadComponent(theme.Source);
            if (appliedDictionary != null)
                Application.Current.Resources.MergedDictionaries.Remove(appliedDictionary);
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
            appliedDictionary = dictionary;
        }
    }
}
