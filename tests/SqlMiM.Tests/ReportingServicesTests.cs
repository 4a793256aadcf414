/*
 * Tests the report export and import view models against two local ReportServer instances. One
 * serves a catalog folder that the constructor fills; the other serves an empty folder that
 * imports write into. Export lists the catalog and writes the ticked items under the output folder
 * along their catalog path. Import reads those files back and creates them on its target server.
 * Both view models work on background workers, so the tests poll their busy flags with WaitUntil.
 * An inline synchronization context runs the workers' reports at once on the calling thread.
 * Folders, servers and the context are all undone in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ReportServerStandIn;
using SqlMiM.ReportingServices.Core;
using SqlMiM.ReportingServices.ReportExportPlugin;
using SqlMiM.ReportingServices.SqlRs;
using Xunit;
using ExportViewModel = SqlMiM.ReportingServices.ReportExportPlugin.ViewModel;
using ImportViewModel = SqlMiM.ReportingServices.ReportImportPlugin.ViewModel;

namespace SqlMiM.Tests
{
    public class ReportingServicesTests : IDisposable
    {
        /// <summary>
        /// Written out as a shared data source file. Its connect string is the part checked after
        /// both export and import.
        /// </summary>
        const string DataSource = "<DataSourceDefinition xmlns='http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices'>"
            + "<Extension>SQL</Extension><ConnectString>Data Source=.;Initial Catalog=Sales</ConnectString><CredentialRetrieval>Integrated</CredentialRetrieval><Enabled>true</Enabled></DataSourceDefinition>";

        /// <summary>
        /// Each field initializer creates its own new temporary folder before the constructor body
        /// runs.
        /// </summary>
        readonly string catalog = NewFolder(), output = NewFolder(), emptyCatalog = NewFolder();
        readonly ReportServer server, emptyServer;
        /// <summary>
        /// Captured before the constructor replaces it, so that Dispose can put the thread's
        /// original context back.
        /// </summary>
        readonly SynchronizationContext previousContext = SynchronizationContext.Current;

        public ReportingServicesTests()
        {
            Directory.CreateDirectory(Path.Combine(catalog, "Sales"));
            File.WriteAllText(Path.Combine(catalog, "Sales", "Monthly.rdl"), "<Report>monthly</Report>");
            File.WriteAllText(Path.Combine(catalog, "Sales", "SalesDb.rds"), DataSource);
            File.WriteAllText(Path.Combine(catalog, "Sales", "SalesModel.smdl"), "<SemanticModel>sales</SemanticModel>");
            // A small binary file, compared byte for byte after export and import, to show its
            // content is not handled as text.
            File.WriteAllBytes(Path.Combine(catalog, "Sales", "logo.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            // This report sits at the catalog root and is never ticked, so nothing is written for
            // it.
            File.WriteAllText(Path.Combine(catalog, "Unticked.rdl"), "<Report>unticked</Report>");
            // Each server's Url is read later for the address it answers on.
            server = new ReportServer(0, catalog);
            server.Start();
            emptyServer = new ReportServer(0, emptyCatalog);
            emptyServer.Start();
            // Background workers report on the thread that started them, in order, as a window would.
            SynchronizationContext.SetSynchronizationContext(new InlineSynchronizationContext());
        }

        public void Dispose()
        {
            // The context is restored first, so it comes back even if disposing a server or
            // deleting a folder throws.
            SynchronizationContext.SetSynchronizationContext(previousContext);
            server.Dispose();
            emptyServer.Dispose();
            foreach (string folder in new[] { catalog, output, emptyCatalog })
                Directory.Delete(folder, true);
        }

        static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>
        /// Checks the condition every 20 ms and fails through Assert after 30 seconds, so a worker
        /// that never finishes fails the test instead of hanging it.
        /// </summary>
        static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Refreshes the catalog and waits for it, ticks only the Sales folder, then writes and
        /// waits. An optional pre-ticked item is inserted at the front so that it is handled before
        /// Sales. RefrehCatalogCommand is the command's name as declared.
        /// </summary>
        ExportViewModel ExportTickedSales(CatalogItemViewModel tickedBefore = null, string outputDirectory = null)
        {
            ExportViewModel export = new ExportViewModel() { WebServiceUrl = server.Url, OutputDirectory = outputDirectory ?? output };
            export.RefrehCatalogCommand.Execute(null);
            WaitUntil(() => !export.IsLoadingCatalog);
            // The catalog root holds the Sales folder and the Unticked report, in that order.
            Assert.Equal(new[] { "Sales", "Unticked" }, export.Catalog.Select(c => c.Name));
            export.Catalog[0].IsChecked = true;
            if (tickedBefore != null)
                export.Catalog.Insert(0, tickedBefore);
            export.WriteCatalogCommand.Execute(null);
            WaitUntil(() => !export.IsGenerating);
            return export;
        }

        /// <summary>
        /// Lists the exported files, ticks the single Sales entry and imports it into the server at
        /// url, waiting on IsImporting until the worker ends.
        /// </summary>
        ImportViewModel Import(string url)
        {
            ImportViewModel import = new ImportViewModel() { WebServiceUrl = url, InputDirectory = output };
            import.RefreshCatalogCommand.Execute(null);
            WaitUntil(() => !import.IsLoadingCatalog);
            // Only Sales was exported, so it is the only entry found in the input folder.
            Assert.Equal("Sales", Assert.Single(import.Catalog).Name);
            import.Catalog[0].IsChecked = true;
            import.ImportCatalogCommand.Execute(null);
            WaitUntil(() => !import.IsImporting);
            return import;
        }

        [Fact]
        public void Export_writes_the_ticked_items_along_their_catalog_path()
        {
            ExportViewModel export = ExportTickedSales();

            // There are five rows: the Sales folder plus its four files, each one Completed.
            Assert.Equal(5, export.ResultWarnings.Count);
            Assert.All(export.ResultWarnings, r => Assert.Equal(ResultWarningType.Completed, r.Type));
            Assert.Equal("<Report>monthly</Report>", File.ReadAllText(Path.Combine(output, "Sales", "Monthly.rdl")));
            Assert.Equal("<SemanticModel>sales</SemanticModel>", File.ReadAllText(Path.Combine(output, "Sales", "SalesModel.smdl")));
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 }, File.ReadAllBytes(Path.Combine(output, "Sales", "logo.png")));
            Assert.Contains("Initial Catalog=Sales", File.ReadAllText(Path.Combine(output, "Sales", "SalesDb.rds")));
            // The unticked root report leaves no file behind.
            Assert.False(File.Exists(Path.Combine(output, "Unticked.rdl")));
        }

        [Fact]
        public void A_ticked_linked_report_gives_a_no_data_found_row_and_the_folder_after_it_is_still_exported()
        {
            // This linked report exists only in memory, not in the catalog. Placed ahead of Sales,
            // it gets a NoDataFound row first, and the export goes on to Sales afterwards.
            CatalogItem link = new CatalogItem() { Name = "Monthly link", Path = "/Monthly link", Type = ItemTypeEnum.LinkedReport };
            ExportViewModel export = ExportTickedSales(new CatalogItemViewModel(link) { IsChecked = true });

            // The six rows are the link's row plus the five for Sales.
            Assert.Equal(6, export.ResultWarnings.Count);
            Assert.Equal(ResultWarningType.NoDataFound, export.ResultWarnings[0].Type);
            Assert.StartsWith("/Monthly link", export.ResultWarnings[0].Message);
            Assert.All(export.ResultWarnings.Skip(1), r => Assert.Equal(ResultWarningType.Completed, r.Type));
            Assert.Equal("<Report>monthly</Report>", File.ReadAllText(Path.Combine(output, "Sales", "Monthly.rdl")));
        }

        [Fact]
        public void An_output_directory_that_cannot_be_cleared_is_notified()
        {
            // A plain file stands where the output folder is expected, so clearing it as a folder
            // fails.
            string file = Path.Combine(output, "not a folder");
            File.WriteAllText(file, "");
            ExportViewModel export = null;

            // export is assigned inside the lambda so that its rows can still be checked once
            // Notifications returns.
            List<Exception> notified = SqlServerStandInFixture.Notifications(() => export = ExportTickedSales(outputDirectory: file));

            Assert.IsAssignableFrom<IOException>(Assert.Single(notified));
            // The failure happens before any item is handled, so no row is written.
            Assert.Empty(export.ResultWarnings);
        }

        [Fact]
        public void Import_recreates_the_exported_items_then_finds_them_there()
        {
            ExportTickedSales();

            // The first import into the empty server creates all five entries.
            ImportViewModel first = Import(emptyServer.Url);
            Assert.Equal(5, first.ResultWarnings.Count);
            Assert.All(first.ResultWarnings, r => Assert.Equal(ResultWarningType.Completed, r.Type));
            Assert.Equal("<Report>monthly</Report>", File.ReadAllText(Path.Combine(emptyCatalog, "Sales", "Monthly.rdl")));
            Assert.Equal("<SemanticModel>sales</SemanticModel>", File.ReadAllText(Path.Combine(emptyCatalog, "Sales", "SalesModel.smdl")));
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 }, File.ReadAllBytes(Path.Combine(emptyCatalog, "Sales", "logo.png")));
            Assert.Contains("Initial Catalog=Sales", File.ReadAllText(Path.Combine(emptyCatalog, "Sales", "SalesDb.rds")));

            // The second import finds each entry already on the server and reports
            // ItemAlreadyExists for all five.
            ImportViewModel second = Import(emptyServer.Url);
            Assert.Equal(5, second.ResultWarnings.Count);
            Assert.All(second.ResultWarnings, r => Assert.Equal(ResultWarningType.ItemAlreadyExists, r.Type));
        }

        [Fact]
        public void A_url_where_nothing_listens_gives_web_exception_rows()
        {
            ExportTickedSales();

            // Nothing listens on port 1, so each of the five items gets a WebException row with
            // the cancel icon.
            ImportViewModel import = Import("http://127.0.0.1:1/ReportServer/ReportService2005.asmx");

            Assert.Equal(5, import.ResultWarnings.Count);
            Assert.All(import.ResultWarnings, r => Assert.Equal(ResultWarningType.WebException, r.Type));
            Assert.All(import.ResultWarnings, r => Assert.Equal("/Images/cancel.png", r.IconResult));
        }

        /// <summary>
        /// Post runs the callback at once on the thread that posts it. Worker reports therefore
        /// apply in order without a message loop. ServerServicesTests reuses this class for the
        /// same purpose.
        /// </summary>
        internal class InlineSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
            }
        }
    }
}
