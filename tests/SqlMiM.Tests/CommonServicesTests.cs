/*
 * Checks that ServerServices reads server properties in their own types and that DatabasesService
 * lists databases with and without the system ones. xUnit builds a new class instance for each
 * test, so each test gets its own SqlServerStandInFixture, and Dispose releases it afterwards.
 * GetDatabases takes no connection, so it reads whatever instance that fixture has put in place.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SqlMiM.Common.Core;
using SqlMiM.Common.Model;
using Xunit;

namespace SqlMiM.Tests
{
    public class CommonServicesTests : IDisposable
    {
        readonly SqlServerStandInFixture standIn = new SqlServerStandInFixture();

        public void Dispose()
        {
            standIn.Dispose();
        }

        [Fact]
        public void Connect_reads_the_server_properties_in_their_types()
        {
            Server server;
            using (SqlConnection connection = new SqlConnection(standIn.ConnectionString("master")))
            {
                // The connection is passed in unopened, so the properties can only come back if
                // GetServer opens it itself.
                server = ServerServices.Current.GetServer(connection, true);
            }

            Assert.Equal("DBHOST\\SQL2008", server.ServerName);
            Assert.Equal("Developer Edition", server.Edition);
            Assert.Equal(3, server.EngineEdition);
            Assert.True(server.IsFullTextInstalled);
            Assert.False(server.IsCaseSensitive);
            // The cast makes both sides byte; a boxed int 38 is not equal to a boxed byte 38, so
            // the assert would fail without it.
            Assert.Equal((byte)38, server.MaxPrecision);
            Assert.Equal(new DateTime(2009, 3, 29, 15, 44, 11), server.ResourceLastUpdateDateTime);
            Assert.Equal("10.0.2531.0", server.VersionString);
        }

        [Fact]
        public void Connect_to_a_port_where_nothing_listens_throws()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(standIn.ConnectionString("master"));
            // Port 1 on the loopback address is used as a port where nothing listens, so opening
            // the connection inside GetServer fails.
            builder.DataSource = "127.0.0.1,1";
            using (SqlConnection connection = new SqlConnection(builder.ToString()))
            {
                // ThrowsAny also passes for any type derived from Exception, so it does not matter
                // which connection error is raised.
                Assert.ThrowsAny<Exception>(() => ServerServices.Current.GetServer(connection, true));
            }
        }

        [Fact]
        public void Databases_are_listed_by_name_with_or_without_the_system_ones()
        {
            List<Database> all = DatabasesService.Current.GetDatabases(true);
            List<Database> user = DatabasesService.Current.GetDatabases(false);

            // The order is alphabetical without regard to case. Lowercase master, model and msdb
            // sort between Archive and Sales, and tempdb comes last.
            Assert.Equal(new[] { "Archive", "master", "model", "msdb", "Sales", "Stock", "tempdb" }, all.Select(d => d.Name));
            Assert.Equal(new[] { "Archive", "Sales", "Stock" }, user.Select(d => d.Name));
            // Index 1 is Sales because the user list comes back as Archive, Sales, Stock.
            Database sales = user[1];
            Assert.Equal(5, sales.Id);
            Assert.Equal(new DateTime(2026, 1, 15, 10, 30, 0), sales.CreatedDate);
            Assert.Equal((byte)100, sales.CompatibilityLevel);
            Assert.Equal("FULL", sales.RecoveryModelDescription);
            Assert.True(sales.IsAutoShrink);
            Assert.True(sales.IsFullTextEnabled);
        }

        [Fact]
        public void A_database_with_null_columns_gets_the_readers_defaults()
        {
            Database stock = DatabasesService.Current.GetDatabases(false).Single(d => d.Name == "Stock");

            // Stock's row holds nulls, so these values are the ones the reader falls back to: 0
            // for the level and null for the strings.
            Assert.Equal((byte)0, stock.CompatibilityLevel);
            Assert.Null(stock.CollationName);
            Assert.Null(stock.StateDescription);
            Assert.True(stock.IsReadOnly);
            // The creation date falls back to the current time when it is null, so the check
            // allows a one-minute window instead of an exact value.
            Assert.True((DateTime.Now - stock.CreatedDate).TotalMinutes < 1);
        }
    }
}
