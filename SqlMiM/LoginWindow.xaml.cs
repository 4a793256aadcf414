/*
 * Turns a successful login into a running session. When the view model raises Validated, the
 * window opens the per-user configuration store and creates a Context from the connection string
 * and that store. It then applies the saved theme, shows the main window and closes itself.
 */
using System;
using System.IO;
using System.Windows;
using SqlMiM.Common;
using SqlMiM.Common.Framework.Configuration;
using SqlMiM.Common.Framework.UserInterfaces;
using SqlMiM.Common.Themes;
using SqlMiM.Common.ViewModel;

namespace SqlMiM
{
    /// <summary>
    /// Logs in; on success opens the session's context with the user's configuration store and
    /// shows the main window.
    /// </summary>
    public partial class LoginWindow : Window
    {
        readonly ServerLoginViewModel viewModel = new ServerLoginViewModel();

        public LoginWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.Validated += OnValidated;
        }

        void Password_Changed(object sender, RoutedEventArgs e)
        {
            // WPF's PasswordBox.Password cannot be bound, so each change is copied over by hand.
            viewModel.Password = password.Password;
        }

        void OnValidated(object sender, EventArgs e)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SqlMiM");
            Directory.CreateDirectory(folder);
            ConfigurationService configuration = new ConfigurationService(Path.Combine(folder, "SqlMiM.sdf"));
            configuration.Load();
            new Context(viewModel.SqlConnectionStringBuilder.ToString(), configuration);

            ThemesServices.Current.UpdateActiveTheme((string)configuration[ThemeOptionsPage.NAME].GetProperty(
                ThemeOptionsPage.ACTIVE_THEME_PROPERTY, ThemeOptionsPage.ACTIVE_THEME_DEFAULT_VALUE));

            // The main window is shown before this one closes, so the program always has a window
            // open.
            new MainWindow().Show();
            Close();
        }
    }
}
