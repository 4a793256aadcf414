/*
 * Writes an XML description of a SQL Server instance to a temporary file, starts a TdsServer that
 * serves it, and builds a Context connected to its master database with a configuration store kept
 * in a second temporary path. Tests reach other databases on the same server through
 * ConnectionString, and capture exceptions reported through Notifier.Current while an action runs
 * with Notifications. Dispose closes pooled connections, stops the server and removes both
 * temporary files. The assembly attribute turns off test parallelization, so fixtures and the
 * Notifier.Current subscriptions of different test classes do not run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using SqlMiM.Common;
using SqlMiM.Common.Framework.Configuration;
using SqlMiM.Common.Trace;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SqlMiM.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free local port with the given data, and points a new
    /// Context (with a configuration store in a temporary file) at it.
    /// </summary>
    public sealed class SqlServerStandInFixture : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates dataFile as an empty file, while configurationFile is only a
        /// unique path (a GUID plus .sdf) that is not created here; ConfigurationService receives
        /// that path, and Dispose deletes both.
        /// </summary>
        readonly string dataFile = Path.GetTempFileName(), configurationFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
        readonly TdsServer server;

        /// <summary>
        /// xUnit needs a public parameterless constructor for a fixture; this one uses the full
        /// SalesInstance data, and tests that need other data call the string overload directly.
        /// </summary>
        public SqlServerStandInFixture() : this(SalesInstance) { }

        public SqlServerStandInFixture(string data)
        {
            // The data is written before the server is built or started, because TdsServer is
            // given the file path rather than the text.
            File.WriteAllText(dataFile, data);
            // Port 0 lets the operating system choose a free port; server.Port then gives the
            // actual number, which ConnectionString reads.
            server = new TdsServer(0, dataFile);
            server.Start();
            Configuration = new ConfigurationService(configurationFile);
            // Load runs before the Context is created, so the Context is given a configuration
            // that has already been read from configurationFile.
            Configuration.Load();
            // The new Context is not kept in a field; the server must already be started here,
            // because its connection string points at the port the server is listening on.
            new Context(ConnectionString("master"), Configuration);
        }

        public ConfigurationService Configuration { get; private set; }

        /// <summary>What ServerLoginViewModel.Validate builds for a SQL Server login.</summary>
        public string ConnectionString(string database)
        {
            // The builder produces a connection string for a SQL Server login to this fixture's
            // server, with the catalog set by the caller.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.ApplicationName = "Sql MiM";
            // ConnectTimeout is in seconds, so a test that cannot reach the server fails after
            // about five seconds.
            builder.ConnectTimeout = 5;
            builder.DataSource = "127.0.0.1," + server.Port;
            builder.InitialCatalog = database;
            // With IntegratedSecurity off, the client logs in with the UserID and Password set
            // below.
            builder.IntegratedSecurity = false;
            builder.UserID = "sa";
            builder.Password = "secret";
            // ToString returns the finished connection string, which the Context constructor and
            // the tests use.
            return builder.ToString();
        }

        /// <summary>The errors that the Notifier reports while the action runs.</summary>
        public static List<Exception> Notifications(Action action)
        {
            List<Exception> notified = new List<Exception>();
            // One delegate instance is kept so that the same listener is added and later removed.
            Action<Exception> listener = notified.Add;
            Notifier.Current.Notified += listener;
            try
            {
                // Exceptions reported through the Notifier while the action runs are added to
                // notified; an exception thrown by the action itself is not caught here.
                action();
            }
            finally
            {
                // The finally block removes the listener even if the action throws, so a failed
                // test does not leave a listener attached to Notifier.Current.
                Notifier.Current.Notified -= listener;
            }
            // The list is empty when nothing was reported, and it keeps the order in which the
            // exceptions were reported.
            return notified;
        }

        public void Dispose()
        {
            // Pooled connections keep their physical connections to the server open, so the pools
            // are cleared before the server is disposed.
            SqlConnection.ClearAllPools();
            server.Dispose();
            // File.Delete does not throw when the file does not exist, so Dispose still works if
            // the configuration store was never written to configurationFile.
            File.Delete(dataFile);
            File.Delete(configurationFile);
        }

        /// <summary>
        /// The smallest instance: a server row with only a name and a single online, writable
        /// master database, with no tables, files, sessions or counters.
        /// </summary>
        public const string EmptyInstance = @"<instance sample_ms='1000'>
  <server ServerName='EMPTY' />
  <database database_id='1' name='master' state='0' is_read_only='0' is_in_standby='0' is_auto_close_on='0' is_auto_shrink_on='0' is_auto_create_stats_on='1' is_auto_update_stats_on='1' is_fulltext_enabled='0' />
</instance>";

        /// <summary>
        /// SalesInstance has seven databases: Sales holds tables with indexes and usage rows, data
        /// files in two filegroups, and log files outside any filegroup; Stock is read-only with
        /// auto close on, and Archive has state 6 with state_desc OFFLINE. It also includes rows
        /// that differ from the common case, such as a heap index with index_id 0, indexes with no
        /// usage row, index 5 listed before index 4, session 51 listed twice, two queryStat rows
        /// for dbid 5 and one with no dbid.
        /// </summary>
        public const string SalesInstance = @"<instance sample_ms='123456' spid1_login_time='2026-12-01T08:00:00'>
  <server BuildClrVersionString='v2.0.50727' ServerName='DBHOST\SQL2008' Collation='French_CI_AS' Edition='Developer Edition' EngineEdition='3'
          IsCaseSensitive='0' IsClustered='0' IsFullTextInstalled='1' IsSingleUser='0' MaxPrecision='38' NetName='DBHOST' ProductLevel='SP1'
          ResourceLastUpdateDateTime='2009-03-29T15:44:11' ResourceVersionString='10.00.2531' VersionString='10.0.2531.0' />
  <database database_id='1' name='master' create_date='2003-04-08T09:13:36' compatibility_level='100' collation_name='French_CI_AS' user_access='0' user_access_desc='MULTI_USER'
            is_read_only='0' is_in_standby='0' is_auto_close_on='0' is_auto_shrink_on='0' state='0' state_desc='ONLINE' snapshot_isolation_state='1' snapshot_isolation_state_desc='ON'
            recovery_model='3' recovery_model_desc='SIMPLE' is_auto_create_stats_on='1' is_auto_update_stats_on='1' is_fulltext_enabled='0' />
  <database database_id='2' name='tempdb' state='0' is_read_only='0' is_in_standby='0' is_auto_close_on='0' is_auto_shrink_on='0' is_auto_create_stats_on='1' is_auto_update_stats_on='1' is_fulltext_enabled='0' />
  <database database_id='3' name='model' state='0' is_read_only='0' is_in_standby='0' is_auto_close_on='0' is_auto_shrink_on='0' is_auto_create_stats_on='1' is_auto_update_stats_on='1' is_fulltext_enabled='0' />
  <database database_id='4' name='msdb' state='0' is_read_only='0' is_in_standby='0' is_auto_close_on='0' is_auto_shrink_on='0' is_auto_create_stats_on='1' is_auto_update_stats_on='1' is_fulltext_enabled='0' />
  <database database_id='5' name='Sales' create_date='2026-01-15T10:30:00' compatibility_level='100' collation_name='French_CI_AS' user_access='0' user_access_desc='MULTI_USER'
            is_read_only='0' is_in_standby='0' is_auto_close_on='0' is_auto_shrink_on='1' state='0' state_desc='ONLINE' snapshot_isolation_state='0' snapshot_isolation_state_desc='OFF'
            recovery_model='1' recovery_model_desc='FULL' is_auto_create_stats_on='1' is_auto_update_stats_on='1' is_fulltext_enabled='1'>
    <table object_id='101' schema='dbo' name='Orders'>
      <index index_id='1' name='PK_Orders' type='1' type_desc='CLUSTERED' is_unique='1' is_primary_key='1' fill_factor='90' is_disabled='0' is_padded='1'
             reserved='2560' dpages='200' rows='5000' page_count='300' avg_fragmentation_in_percent='45.5'>
        <usage user_seeks='120' user_scans='4' last_user_seek='2026-12-10T09:00:00' last_user_update='2026-12-10T09:05:00' />
      </index>
      <index index_id='2' name='IX_Orders_Date' type='2' type_desc='NONCLUSTERED' is_unique='0' is_primary_key='0' fill_factor='0' is_disabled='0'
             reserved='1280' dpages='100' rows='5000' page_count='120' avg_fragmentation_in_percent='80'>
        <usage user_seeks='30' user_scans='2' />
      </index>
      <index index_id='3' name='IX_Orders_Customer' type='2' type_desc='NONCLUSTERED' reserved='640' dpages='60' rows='5000' page_count='60' avg_fragmentation_in_percent='45'>
        <usage user_seeks='3' user_scans='0' />
      </index>
      <index index_id='5' name='IX_Orders_Total' type='2' type_desc='NONCLUSTERED' reserved='384' dpages='40' rows='5000' page_count='50' avg_fragmentation_in_percent='70'>
        <usage user_seeks='1' user_scans='1' />
      </index>
      <index index_id='4' name='IX_Orders_Status' type='2' type_desc='NONCLUSTERED' columns='Status,Date' reserved='128' dpages='10' rows='5000' page_count='10' avg_fragmentation_in_percent='90' />
    </table>
    <table object_id='102' schema='dbo' name='Customers'>
      <index index_id='0' type='0' type_desc='HEAP' reserved='512' dpages='50' rows='800' page_count='50' avg_fragmentation_in_percent='95' />
      <index index_id='2' name='IX_Customers_Name' type='2' type_desc='NONCLUSTERED' reserved='256' dpages='30' rows='800' page_count='2' avg_fragmentation_in_percent='60'>
        <usage user_seeks='8' user_scans='0' />
      </index>
      <index index_id='3' name='IX_Customers_City' type='2' type_desc='NONCLUSTERED' columns='City' is_full_text_key='1' reserved='64' dpages='5' rows='800' page_count='5' avg_fragmentation_in_percent='10' />
    </table>
    <table object_id='103' schema='dbo' name='Audit'>
      <index index_id='1' name='PK_Audit' type='1' type_desc='CLUSTERED' reserved='64' dpages='5' rows='100' page_count='5' avg_fragmentation_in_percent='20' />
    </table>
    <filegroup data_space_id='1' name='PRIMARY'>
      <file file_id='1' name='Sales_data' type='0' size='256' space_used='128' num_of_reads='10' num_of_bytes_read='2097152' num_of_writes='4' num_of_bytes_written='524288' />
      <file file_id='3' name='Sales_data2' type='0' size='128' space_used='32' num_of_reads='5' num_of_bytes_read='1048576' num_of_writes='1' num_of_bytes_written='524288' />
    </filegroup>
    <filegroup data_space_id='2' name='INDEXES'>
      <file file_id='4' name='Sales_idx' type='0' size='0' space_used='0' />
    </filegroup>
    <file file_id='2' name='Sales_log' type='1' size='64' space_used='10' num_of_reads='100' num_of_bytes_read='104857600' num_of_writes='900' num_of_bytes_written='104857600' />
    <file file_id='5' name='Sales_log2' type='1' size='64' space_used='1' num_of_reads='3' num_of_bytes_read='1048576' num_of_writes='3' num_of_bytes_written='1048576' />
  </database>
  <database database_id='6' name='Stock' state='0' is_read_only='1' is_in_standby='0' is_auto_close_on='1' is_auto_shrink_on='0' is_auto_create_stats_on='0' is_auto_update_stats_on='0' is_fulltext_enabled='0'>
    <filegroup data_space_id='1' name='PRIMARY'>
      <file file_id='1' name='Stock_data' type='0' size='1280' space_used='1280' num_of_reads='7' num_of_bytes_read='3145728' num_of_writes='0' num_of_bytes_written='0' />
    </filegroup>
    <file file_id='2' name='Stock_log' type='1' size='128' space_used='1' num_of_reads='1' num_of_bytes_read='1024' num_of_writes='1' num_of_bytes_written='1024' />
  </database>
  <database database_id='7' name='Archive' state='6' state_desc='OFFLINE' is_read_only='0' is_in_standby='0' is_auto_close_on='0' is_auto_shrink_on='0' is_auto_create_stats_on='0' is_auto_update_stats_on='0' is_fulltext_enabled='0' />
  <missingIndex database_id='5' statement='[Sales].[dbo].[Orders]' equality_columns='[CustomerId]' inequality_columns='[Date]' included_columns='[Total]'
                user_seeks='6' user_scans='4' last_user_seek='2026-12-11T12:00:00' avg_total_user_cost='2.5' avg_user_impact='40' />
  <missingIndex database_id='5' statement='[Sales].[dbo].[Customers]' inequality_columns='[City]' user_seeks='1' user_scans='0' avg_total_user_cost='10' avg_user_impact='50' />
  <missingIndex database_id='6' statement='[Stock].[dbo].[Items]' equality_columns='[Code]' user_seeks='9000000' user_scans='9' avg_total_user_cost='10' avg_user_impact='90' />
  <session session_id='1' is_user_process='0' status='running' />
  <session session_id='51' is_user_process='1' status='running' />
  <session session_id='51' is_user_process='1' status='running' />
  <session session_id='52' is_user_process='1' status='running' />
  <session session_id='53' is_user_process='1' status='sleeping' />
  <transaction transaction_id='1' transaction_state='2' transaction_type='1' />
  <transaction transaction_id='2' transaction_state='1' transaction_type='4' dtc_state='1' />
  <transaction transaction_id='3' transaction_state='1' transaction_type='1' />
  <counter counter_name='Total Server Memory (KB)' cntr_value='204800' />
  <counter counter_name='User Connections' cntr_value='7' />
  <counter counter_name='Logical Connections' cntr_value='9' />
  <queryStat dbid='5' total_logical_reads='100' total_logical_writes='10' />
  <queryStat dbid='6' total_logical_reads='500' total_logical_writes='0' />
  <queryStat dbid='5' total_logical_reads='50' total_logical_writes='5' />
  <queryStat total_logical_reads='20' total_logical_writes='1' />
</instance>";
    }
}
