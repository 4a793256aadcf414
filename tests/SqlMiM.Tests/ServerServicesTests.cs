/*
 * Checks ServerInfoServices and SpaceManagementServices, plus the Load of three SqlServer view
 * models, against the fixture's data. Each test makes its own SqlServerStandInFixture in a using
 * block and releases it when the block ends. One test passes EmptyInstance to get an instance with
 * no user databases. A failing query is captured by SqlServerStandInFixture.Notifications, and the
 * service then returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SqlMiM.Common.Core;
using SqlMiM.Common.Model;
using SqlMiM.SqlServer.Core;
using SqlMiM.SqlServer.Model;
using Xunit;
using SpaceManagementViewModel = SqlMiM.SqlServer.SpaceManagement.ViewModel;
using SpaceUsageViewModel = SqlMiM.SqlServer.SpaceUsage.ViewModel;
using ServerStatsViewModel = SqlMiM.SqlServer.ServerStats.ViewModel;

namespace SqlMiM.Tests
{
    public class ServerServicesTests
    {
        [Fact]
        public void Server_stats_count_running_user_sessions_and_list_io_per_database_highest_first()
        {
            using (new SqlServerStandInFixture())
            {
                ServerInfo info = ServerInfoServices.Current.GetServerInfos();

                Assert.Equal("DBHOST\\SQL2008", info.ServerName);
                Assert.Equal(2, info.ActiveSessionsCount);
                Assert.Equal(2, info.ActiveTransactionCount);
                Assert.Equal(204800, info.TotalServerMemory);
                Assert.Equal(7, info.UserConnections);
                Assert.Equal(9, info.LogicalConnections);
                Assert.Equal(6, info.DatabasesCount);
                Assert.Equal(new DateTime(2026, 12, 1, 8, 0, 0), info.LoginUpTime);
                // Databases are ordered by total IO, highest first: Stock at 500, Sales at 165,
                // then Adhoc Queries at 21.
                Assert.Equal(new[] { "Stock", "Sales", "Adhoc Queries" }, info.InputsOutuputs.Select(io => io.DatabaseName));
                Assert.Equal(new long[] { 500, 165, 21 }, info.InputsOutuputs.Select(io => io.TotalIO));
                // Sales' total of 165 is its 150 reads plus its 15 writes.
                Assert.Equal(150, info.InputsOutuputs[1].TotalReads);
                Assert.Equal(15, info.InputsOutuputs[1].TotalWrites);
            }
        }

        [Fact]
        public void File_sizes_give_each_file_group_of_a_database_but_those_of_size_zero()
        {
            using (new SqlServerStandInFixture())
            {
                Database sales = DatabasesService.Current.GetDatabases(false).Single(d => d.Name == "Sales");

                // Sales has a single file group once the groups of size zero are left out.
                FileGroup group = Assert.Single(SpaceManagementServices.Current.GetFileGroupsStatistics(sales));

                Assert.Equal("PRIMARY", group.FileGroupName);
                Assert.Equal("Sales", group.DatabaseName);
                Assert.Equal(2, group.FilesCount);
                Assert.Equal(3.0, group.CurrentSize);
                // Free space is the current size less the space used: 3.0 − 1.25 = 1.75.
                Assert.Equal(1.25, group.SpaceUsed);
                Assert.Equal(1.75, group.FreeSpace);
            }
        }

        [Fact]
        public void Io_usage_sums_the_user_databases_files_but_the_log()
        {
            using (new SqlServerStandInFixture())
            {
                List<FilesStat> stats = SpaceManagementServices.Current.GetFilesStatistics();

                // Only user databases appear here, and their log files are not counted.
                Assert.Equal(new[] { "Sales", "Stock" }, stats.Select(s => s.DatabaseName));
                FilesStat sales = stats[0];
                Assert.Equal(5, sales.DatabaseId);
                Assert.Equal(15, sales.Reads);
                Assert.Equal(3.0, sales.ReadsMo);
                Assert.Equal(5, sales.Writes);
                Assert.Equal(1.0, sales.WritesMo);
                // The totals add up the reads and writes: 15 + 5 = 20, and 3.0 + 1.0 = 4.0.
                Assert.Equal(20, sales.TotalIo);
                Assert.Equal(4.0, sales.TotalIoMo);
            }
        }

        [Fact]
        public void A_refresh_during_the_first_load_lists_each_database_once()
        {
            // The current context is saved here and put back in the finally block, even if an
            // assert fails.
            SynchronizationContext previousContext = SynchronizationContext.Current;
            // Workers report on their own thread, in order, as they would on a window's.
            SynchronizationContext.SetSynchronizationContext(new ReportingServicesTests.InlineSynchronizationContext());
            try
            {
                using (new SqlServerStandInFixture())
                {
                    SpaceUsageViewModel usage = new SpaceUsageViewModel();
                    // Each Load is called only once here, yet the lists below must hold each
                    // database a single time once all the work started by these loads has ended.
                    usage.Load();
                    SpaceManagementViewModel space = new SpaceManagementViewModel();
                    space.Load();
                    ServerStatsViewModel stats = new ServerStatsViewModel();
                    stats.Load();

                    // Long enough for the replaced loads to end too.
                    Thread.Sleep(TimeSpan.FromSeconds(2));

                    // Sales and Stock each appear once, in that order.
                    Assert.Equal(new[] { "Sales", "Stock" }, usage.SpaceUsages.Select(s => s.FilesStat.DatabaseName));
                    Assert.Equal(new[] { "Sales", "Stock" }, space.SpaceDatabases.Select(s => s.Database.Name));
                    // There are three IO rows, the same count ServerInfoServices gives when called
                    // directly.
                    Assert.Equal(3, stats.ServerInfo.InputsOutuputs.Count);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        [Fact]
        public void An_instance_without_user_databases_or_query_statistics_gives_no_rows()
        {
            using (new SqlServerStandInFixture(SqlServerStandInFixture.EmptyInstance))
            {
                // With no user databases the file statistics are null, while the IO list below
                // comes back empty rather than null.
                Assert.Null(SpaceManagementServices.Current.GetFilesStatistics());
                ServerInfo info = ServerInfoServices.Current.GetServerInfos();
                Assert.Equal("EMPTY", info.ServerName);
                Assert.Empty(info.InputsOutuputs);
                // The count is 1 even though the instance has no user databases.
                Assert.Equal(1, info.DatabasesCount);
            }
        }

        [Fact]
        public void A_failing_query_is_notified_and_gives_null()
        {
            using (new SqlServerStandInFixture())
            {
                List<Exception> notified = SqlServerStandInFixture.Notifications(
                    () => Assert.Null(SpaceManagementServices.Current.GetFileGroupsStatistics(new Database() { Id = 9, Name = "Gone" })));
                Assert.Single(notified);
            }
        }
    }
}
