using System;
using System.Collections.Generic;
using System.Linq;
using SqlMiM.Common.Core;
using SqlMiM.Common.Model;
using SqlMiM.SqlServer.Core;
using SqlMiM.SqlServer.Model;
using Xunit;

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
                Assert.Equal(new[] { "Stock", "Sales", "Adhoc Queries" }, info.InputsOutuputs.Select(io => io.DatabaseName));
                Assert.Equal(new long[] { 500, 165, 21 }, info.InputsOutuputs.Select(io => io.TotalIO));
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

                FileGroup group = Assert.Single(SpaceManagementServices.Current.GetFileGroupsStatistics(sales));

                Assert.Equal("PRIMARY", group.FileGroupName);
                Assert.Equal("Sales", group.DatabaseName);
                Assert.Equal(2, group.FilesCount);
                Assert.Equal(3.0, group.CurrentSize);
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

                Assert.Equal(new[] { "Sales", "Stock" }, stats.Select(s => s.DatabaseName));
                FilesStat sales = stats[0];
                Assert.Equal(5, sales.DatabaseId);
                Assert.Equal(15, sales.Reads);
                Assert.Equal(3.0, sales.ReadsMo);
                Assert.Equal(5, sales.Writes);
                Assert.Equal(1.0, sales.WritesMo);
                Assert.Equal(20, sales.TotalIo);
                Assert.Equal(4.0, sales.TotalIoMo);
            }
        }

        [Fact]
        public void An_instance_without_user_databases_or_query_statistics_gives_no_rows()
        {
            using (new SqlServerStandInFixture(SqlServerStandInFixture.EmptyInstance))
            {
                Assert.Null(SpaceManagementServices.Current.GetFilesStatistics());
                ServerInfo info = ServerInfoServices.Current.GetServerInfos();
                Assert.Equal("EMPTY", info.ServerName);
                Assert.Empty(info.InputsOutuputs);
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
