/*
 * Exercises the three IndexesService queries (fragmented, potential and unused indexes) against
 * the fixture's Sales, Stock and Archive databases. UserDatabase looks a database up by name in
 * DatabasesService's user list, so each query gets the same Database object the program would pass
 * it. The fragmentation options are set on the fixture's Configuration under the IndexOptionsPage
 * names before querying. A database with no match gives null, not an empty list. A query that
 * throws is reported through a notification and also gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlMiM.Common.Core;
using SqlMiM.Common.Model;
using SqlMiM.SqlIndexes.Core;
using SqlMiM.SqlIndexes.Model;
using SqlMiM.SqlIndexes.Options;
using Xunit;

namespace SqlMiM.Tests
{
    public class IndexesServiceTests : IDisposable
    {
        readonly SqlServerStandInFixture standIn = new SqlServerStandInFixture();

        public void Dispose()
        {
            standIn.Dispose();
        }

        Database UserDatabase(string name)
        {
            return DatabasesService.Current.GetDatabases(false).Single(d => d.Name == name);
        }

        [Fact]
        public void Fragmented_indexes_keep_the_threshold_strictly_and_the_maximum_count_most_fragmented_first()
        {
            // The threshold is 45 and the maximum count is 3, yet only two Sales indexes come
            // back. That shows the threshold does the cutting here, not the count.
            standIn.Configuration[IndexOptionsPage.NAME].SetProperty(IndexOptionsPage.AVG_PCT_FRAG_PROPERTY, (byte)45);
            standIn.Configuration[IndexOptionsPage.NAME].SetProperty(IndexOptionsPage.MAX_INDEX_COUNT_PROPERTY, 3);

            List<FragmentedIndex> indexes = IndexesService.Current.GetFragmentedIndexes(UserDatabase("Sales"));

            // IX_Orders_Date comes first at 80 percent fragmentation, ahead of PK_Orders.
            Assert.Equal(new[] { "IX_Orders_Date", "PK_Orders" }, indexes.Select(i => i.Name));
            FragmentedIndex first = indexes[0];
            Assert.Equal("dbo.Orders", first.ObjectName);
            Assert.Equal("Sales", first.DatabaseName);
            Assert.Equal(5, first.DatabaseId);
            Assert.Equal(80, first.Avg_fragmentation_in_percent);
            Assert.Equal(3, first.Fragmentation_level);
            Assert.Equal(10, first.Size);
            Assert.Equal(120, first.Page_count);
            Assert.Equal(30, first.User_seeks);
            // A seek time the server never recorded stays null instead of becoming a default date.
            Assert.Null(first.Last_user_seek);
            Assert.True(indexes[1].IsPrimaryKey);
            Assert.True(indexes[1].PadIndex);
            Assert.Equal(new DateTime(2026, 12, 10, 9, 0, 0), indexes[1].Last_user_seek);
        }

        [Fact]
        public void Potential_indexes_come_for_the_given_database_only_lowest_impact_first()
        {
            List<PotentialIndex> indexes = IndexesService.Current.GetPotentialIndexes(UserDatabase("Sales"));

            // These come back in ascending order of impact: Customers at 500, then Orders at 1000.
            Assert.Equal(new[] { "[Sales].[dbo].[Customers]", "[Sales].[dbo].[Orders]" }, indexes.Select(i => i.DatabaseSchemaTable));
            Assert.Equal("[City]", indexes[0].IndexedColumns);
            // An index suggestion with no included columns gives null, not an empty string.
            Assert.Null(indexes[0].IncludedColumns);
            Assert.Equal(500, indexes[0].PotentialImpact);
            Assert.Equal("[CustomerId], [Date]", indexes[1].IndexedColumns);
            Assert.Equal(1000, indexes[1].PotentialImpact);
            Assert.Equal(2.5, indexes[1].PotentialReducedAvgUserCost);
            Assert.Equal(new DateTime(2026, 12, 11, 12, 0, 0), indexes[1].PotentialLastUserSeek);
            Assert.Null(indexes[1].PotentialLastUserScan);
            // Millions of seeks take the impact past the int range.
            Assert.Equal(8100008100L, Assert.Single(IndexesService.Current.GetPotentialIndexes(UserDatabase("Stock"))).PotentialImpact);
        }

        [Fact]
        public void Unused_indexes_leave_out_used_ones_heaps_and_clustered_indexes()
        {
            List<UnusedIndex> indexes = IndexesService.Current.GetUnusedIndexes(UserDatabase("Sales"));

            // Only nonclustered indexes that have no usage are listed, in name order, here across
            // both tables.
            Assert.Equal(new[] { "IX_Customers_City", "IX_Orders_Status" }, indexes.Select(i => i.Name));
            Assert.Equal("dbo.Customers", indexes[0].ObjectName);
            Assert.True(indexes[0].IsFullTextKey);
            Assert.Equal("NONCLUSTERED", indexes[1].TypeDescription);
        }

        [Fact]
        public void A_database_with_no_match_gives_null()
        {
            Database stock = UserDatabase("Stock");

            // Stock has neither fragmented nor unused indexes, and Archive has no suggestions;
            // each of these gives null rather than an empty list.
            Assert.Null(IndexesService.Current.GetFragmentedIndexes(stock));
            Assert.Null(IndexesService.Current.GetUnusedIndexes(stock));
            Assert.Null(IndexesService.Current.GetPotentialIndexes(UserDatabase("Archive")));
        }

        [Fact]
        public void A_failing_query_is_notified_and_gives_null()
        {
            // Notifications runs the action and returns the exceptions the program notified in the
            // meantime. Id 9 names no database of the fixture, so the query fails inside
            // GetUnusedIndexes.
            List<Exception> notified = SqlServerStandInFixture.Notifications(
                () => Assert.Null(IndexesService.Current.GetUnusedIndexes(new Database() { Id = 9, Name = "Gone" })));
            // The notified message carries the database's name, here Gone.
            Assert.Contains("Gone", Assert.Single(notified).Message);
        }
    }
}
