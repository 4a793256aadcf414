/*
 * Drives a server login form: it discovers SQL Server instances in the background, builds a
 * connection string from the entered server and credentials, and checks it by connecting on a
 * second background worker. LoadServers starts the reusable discovery worker, and its completion
 * handler fills a sorted CollectionViewSource and sets the loading, loaded and none-found flags.
 * Validate fills the shared SqlConnectionStringBuilder, and a fresh worker opens a connection and
 * asks ServerServices for a Model.Server. On success that server is stored, IsValid is set and
 * Validated is raised; on failure the error message is shown. Setters raise change notifications
 * only when the value changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using Microsoft.SqlServer.Management.Smo;

using MvvmFoundation.Wpf;
using SqlMiM.Common.Core;

namespace SqlMiM.Common.ViewModel
{
  public class ServerLoginViewModel : ObservableObject
  {
    private CollectionViewSource serverIdentitiesView = null;
    private bool isLoadedServers;
    private bool isLoadingServers;
    private bool noServersFound;
    private bool isConnecting;
    private bool isValid;
    private bool isSqlServerAuthenticationMode;
    private string userName;
    private string serverName;
    private string password;
    private int connectionTimeOut;

    /// <summary>
    /// A single worker reused for every discovery run; LoadServers refuses to start it while it is
    /// busy.
    /// </summary>
    private BackgroundWorker loaderWorker;
    private RelayCommand validateCommand;
    private RelayCommand loadServersCommand;
    private Mode currentMode;
    /// <summary>
    /// The constructor creates it once, and each Validate call overwrites its fields, so callers
    /// reading SqlConnectionStringBuilder see the settings from the last attempt.
    /// </summary>
    private SqlConnectionStringBuilder sqlConnectionStringBuilder;
    private Model.Server serverConnection;

    public Model.Server ServerConnection { get { return serverConnection; } }
    public SqlConnectionStringBuilder SqlConnectionStringBuilder { get { return sqlConnectionStringBuilder; } }

    /// <summary>
    /// InitializeViewModel runs before serverIdentitiesView exists, which works because only the
    /// worker's completion handler uses the view, and that handler cannot run until LoadServers is
    /// called.
    /// </summary>
    public ServerLoginViewModel()
    {
      this.InitializeViewModel();
      sqlConnectionStringBuilder = new SqlConnectionStringBuilder();
      serverIdentitiesView = new CollectionViewSource();
    }

    private void InitializeViewModel()
    {
      // Defaults: a 5-second connect timeout, Windows authentication and empty credentials.
      this.ConnectionTimeOut = 5;
      this.UserName = string.Empty;
      this.Password = string.Empty;
      this.IsSqlServerAuthenticationMode = false;
      this.CurrentMode = Mode.Normal;

      this.IsConnecting = false;
      this.IsLoadedServers = false;
      this.IsLoadingServers = false;
      this.NoServersFound = false;

      //Initilize worker
      this.loaderWorker = new BackgroundWorker();
      // Runs off the UI thread. GetServerIdentities returns null when neither the local nor the
      // network enumeration yields a row, and the completion handler reads null as "no servers
      // found".
      this.loaderWorker.DoWork += (sender, e) => e.Result = ServerIdentityView.GetServerIdentities();
      // RunWorkerCompleted is raised on the thread that started the worker when that thread has a
      // synchronization context, as the WPF UI thread does, so the bound properties are updated
      // there.
      this.loaderWorker.RunWorkerCompleted += (sender, e) =>
      {
        this.IsLoadingServers = false;

        var data = e.Result as List<ServerIdentityView>;
        if (data != null)
        {
          this.NoServersFound = false;
          this.IsLoadedServers = true;
        }
        else
        {
          this.NoServersFound = true;
          this.IsLoadedServers = false;
        }
        // A null source leaves the view empty.
        this.ServerIdentitiesView.Source = data;
        // Orders the entries alphabetically by each ServerIdentityView's Name.
        this.ServerIdentitiesView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        // View is null when there is no source, so selecting the first entry is skipped after an
        // empty search.
        if (this.ServerIdentitiesView.View != null)
        {
          this.ServerIdentitiesView.View.MoveCurrentToFirst();
        }
      };
    }

    public ICommand LoadServersCommand
    {
      get
      {
        if (loadServersCommand == null)
        {
          // Created on first access and cached, so every binding gets the same command; it has no
          // CanExecute test, so it is always enabled.
          loadServersCommand = new RelayCommand(LoadServers);
        }
        return loadServersCommand;
      }
    }

    private void LoadServers()
    {
      // Skips reloading only after a non-empty result; an empty search can be retried. Skips it
      // too while a load runs, since RunWorkerAsync throws when the worker is busy.
      if (IsLoadingServers || (IsLoadedServers && !NoServersFound))
      {
        return;
      }
      // Set before starting, so a second call that arrives before completion is stopped by the
      // guard above.
      this.IsLoadingServers = true;
      this.loaderWorker.RunWorkerAsync();

    }

    public Mode CurrentMode
    {
      get { return currentMode; }
      set
      {
        if (currentMode != value)
        {
          currentMode = value;
          this.RaisePropertyChanged("CurrentMode");
        }
      }
    }

    public CollectionViewSource ServerIdentitiesView
    {
      get { return serverIdentitiesView; }
      set
      {
        if (serverIdentitiesView != value)
        {
          serverIdentitiesView = value;
          this.RaisePropertyChanged("ServerIdentitiesView");
        }
      }
    }

    /// <summary>
    /// CanValidate reads this field, so whether ValidateCommand is enabled depends on it.
    /// </summary>
    public string ServerName
    {
      get { return serverName; }
      set
      {
        if (serverName != value)
        {
          serverName = value;
          this.RaisePropertyChanged("ServerName");
        }
      }
    }

    public bool IsLoadedServers
    {
      get { return isLoadedServers; }
      set
      {
        if (isLoadedServers != value)
        {
          isLoadedServers = value;
          this.RaisePropertyChanged("IsLoadedServers");
        }
      }
    }

    public bool IsLoadingServers
    {
      get { return isLoadingServers; }
      set
      {
        if (isLoadingServers != value)
        {
          isLoadingServers = value;
          this.RaisePropertyChanged("IsLoadingServers");
        }
      }
    }

    public bool IsValid
    {
      get { return isValid; }
      set
      {
        if (isValid != value)
        {
          isValid = value;
          this.RaisePropertyChanged("IsValid");
        }
      }
    }

    public bool NoServersFound
    {
      get { return noServersFound; }
      set
      {
        if (noServersFound != value)
        {
          noServersFound = value;
          this.RaisePropertyChanged("NoServersFound");
        }
      }
    }

    public bool IsConnecting
    {
      get { return isConnecting; }
      set
      {
        if (isConnecting != value)
        {
          isConnecting = value;
          this.RaisePropertyChanged("IsConnecting");
        }
      }
    }

    public bool IsSqlServerAuthenticationMode
    {
      get { return isSqlServerAuthenticationMode; }
      set
      {
        if (isSqlServerAuthenticationMode != value)
        {
          isSqlServerAuthenticationMode = value;
          this.RaisePropertyChanged("IsSqlServerAuthenticationMode");
        }
      }
    }

    public int ConnectionTimeOut
    {
      get { return connectionTimeOut; }
      set
      {
        if (connectionTimeOut != value)
        {
          connectionTimeOut = value;
          this.RaisePropertyChanged("ConnectionTimeOut");
        }
      }
    }

    public string UserName
    {
      get { return userName; }
      set
      {
        if (userName != value)
        {
          userName = value;
          this.RaisePropertyChanged("UserName");
        }
      }
    }

    public string Password
    {
      get { return password; }
      set
      {
        if (password != value)
        {
          password = value;
          this.RaisePropertyChanged("Password");
        }
      }
    }

    /// <summary>
    /// Raised only after a successful connection, with the worker as sender and its completion args
    /// as event args.
    /// </summary>
    public event EventHandler Validated;

    public ICommand ValidateCommand
    {
      get
      {
        if (validateCommand == null)
        {
          // CanValidate disables the command while ServerName is null or empty, or while an
          // attempt is running.
          validateCommand = new RelayCommand(Validate, CanValidate);
        }
        return validateCommand;
      }
    }

    private void Validate()
    {
      // Always targets the master database under a fixed application name; ConnectTimeout is in
      // seconds.
      sqlConnectionStringBuilder.ApplicationName = "Sql MiM";
      sqlConnectionStringBuilder.ConnectTimeout = this.ConnectionTimeOut;
      sqlConnectionStringBuilder.DataSource = this.ServerName;
      sqlConnectionStringBuilder.InitialCatalog = "master";

      // With SQL Server authentication, the typed user name and password go into the connection
      // string; otherwise integrated security is used.
      if (!this.IsSqlServerAuthenticationMode)
      {
        sqlConnectionStringBuilder.IntegratedSecurity = true;
      }
      else
      {
        sqlConnectionStringBuilder.IntegratedSecurity = false;
        sqlConnectionStringBuilder.UserID = this.UserName;
        sqlConnectionStringBuilder.Password = this.Password;
      }

      // A new worker per attempt, so each attempt has its own completion subscription.
      // IsConnecting is set before the start so that CanValidate blocks a second attempt.
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += internalValidate;
      this.IsConnecting = true;
      worker.RunWorkerCompleted += ValidateCompleted;
      // Passes the built string rather than the builder, so the worker uses the settings as they
      // were at this moment even if the builder changes later.
      worker.RunWorkerAsync(sqlConnectionStringBuilder.ToString());
    }

    /// <summary>
    /// On failure IsValid becomes false, the exception message is shown, and ServerConnection keeps
    /// its previous value.
    /// </summary>
    private void ValidateCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      this.IsConnecting = false;
      if (e.Error != null)
      {
        this.IsValid = false;
        MessageBox.Show(e.Error.Message);
      }
      else
      {
        // e.Result holds what GetServer returned in internalValidate.
        serverConnection = e.Result as Model.Server;
        this.IsValid = true;
        if (this.Validated != null)
        {
          this.Validated(sender, e);
        }
      }
    }

    /// <summary>
    /// Runs on a pool thread; any exception from opening the connection or from GetServer reaches
    /// ValidateCompleted as e.Error. The connection is disposed as soon as GetServer returns.
    /// </summary>
    private void internalValidate(object sender, DoWorkEventArgs e)
    {
      using (var connection = new SqlConnection(e.Argument as string))
      {
        e.Result = ServerServices.Current.GetServer(connection, true);
      }
    }

    /// <summary>
    /// Example: ServerName "" gives false; a non-empty name gives true unless a connection attempt
    /// is still running.
    /// </summary>
    public bool CanValidate()
    {
      return !string.IsNullOrEmpty(this.serverName) && !this.IsConnecting;
    }

    public enum Mode
    {
      Normal,
      RequestLoadServers,
      ServersLoaded
    }
  }

  /// <summary>
  /// One discovered instance, copied from a row of the table that SMO's EnumAvailableSqlServers
  /// returns.
  /// </summary>
  public class ServerIdentityView
  {
    public string Name { get; set; }
    public string Server { get; set; }
    public string Instance { get; set; }
    public bool IsClustered { get; set; }
    public bool IsLocal { get; set; }
    public string Version { get; set; }

    /// <summary>
    /// Merges the local enumeration and then the network one. Returns null rather than an empty
    /// list when neither yields a row. SqlServerInfo.Seek is called first, and its result is not
    /// used here.
    /// </summary>
    public static List<ServerIdentityView> GetServerIdentities()
    {
      List<ServerIdentityView> list = null;

      SqlServerInfo.Seek();

      //load local servers
      var localServerTable = SmoApplication.EnumAvailableSqlServers(true);
      if (localServerTable != null && localServerTable.Rows != null && localServerTable.Rows.Count > 0)
      {
        list = new List<ServerIdentityView>();
        foreach (DataRow row in localServerTable.Rows)
        {
          ServerIdentityView identity = new ServerIdentityView();
          // The as cast turns DBNull or a non-string value into null.
          identity.Instance = row["Instance"] as string;
          identity.Name = row["Name"] as string;
          identity.Server = row["Server"] as string;
          identity.Version = row["Version"] as string;
          // DBNull becomes false; any other value is cast directly to bool.
          identity.IsClustered = row["IsClustered"] != DBNull.Value ? (bool)row["IsClustered"] : false;
          identity.IsLocal = row["IsLocal"] != DBNull.Value ? (bool)row["IsLocal"] : false;
          list.Add(identity);
        }
      }

      //load server names on network now
      var networkServerTable = SmoApplication.EnumAvailableSqlServers(false);
      if (networkServerTable != null && networkServerTable.Rows != null && networkServerTable.Rows.Count > 0)
      {
        if (list == null)
        {
          list = new List<ServerIdentityView>();
        }
        // Network results can repeat instances already listed as local, so a row is skipped when
        // an entry with the same Name, ignoring case, exists. For example, local "HOST\SQLEXPRESS"
        // and network "host\sqlexpress" yield one entry. The check scans the list linearly for
        // each row.
        foreach (DataRow row in networkServerTable.Rows)
        {
          ServerIdentityView identity = new ServerIdentityView();
          identity.Instance = row["Instance"] as string;
          identity.Name = row["Name"] as string;
          identity.Server = row["Server"] as string;
          identity.Version = row["Version"] as string;
          identity.IsClustered = row["IsClustered"] != DBNull.Value ? (bool)row["IsClustered"] : false;
          identity.IsLocal = row["IsLocal"] != DBNull.Value ? (bool)row["IsLocal"] : false;

          //unless this server is already listed as local.
          if (list.FirstOrDefault(siv => siv.Name.Equals(identity.Name, StringComparison.InvariantCultureIgnoreCase)) == null)
          {
            list.Add(identity);
          }
        }
      }

      // A null here is what the loader's completion handler reports as NoServersFound.
      return list;
    }
  }
}
