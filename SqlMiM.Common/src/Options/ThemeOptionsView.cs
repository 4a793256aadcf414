/*
 * View model for picking a theme: it copies the themes exposed by ThemesServices.Current into its
 * own observable list and preselects the active theme, raising change notifications for both
 * properties.
 */
using System.Collections.ObjectModel;
using SqlMiM.Common.Framework.UserInterfaces;
using MvvmFoundation.Wpf;
using SqlMiM.Common.Themes;

namespace SqlMiM.Common.Options
{
    public sealed class ThemeOptionsView : ObservableObject
    {
        private ObservableCollection<Theme> themes;
        private Theme selectedTheme;

        public Theme SelectedTheme
        {
            get { return selectedTheme; }
            set {  
                selectedTheme  = value; 
                RaisePropertyChanged("SelectedTheme"); 
            
            }
           
        }

        public ObservableCollection<Theme> Themes
        {
            get {return themes; }
            set { themes = value; RaisePropertyChanged("Themes"); }
        }

        public ThemeOptionsView()
        {
            Themes = new ObservableCollection<Theme>();
            foreach( var item in ThemesServices.Current.Themes)
            {
                Themes.Add(item);
            }
            // The setter only stores the value and raises PropertyChanged; it does not switch the
            // active theme.
            SelectedTheme = ThemesServices.Current.ActiveTheme;
        }
    }
}
