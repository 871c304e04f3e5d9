/*
 * Runs the DraraRel program end to end and checks the spreadsheet tabs and the log it leaves
 * behind. Each test starts a SQL server process over a database built from a schema plus the
 * test's own rows, adds tabs through the Sheets client, calls the program's entry point by
 * reflection, and then reads the spreadsheet back from the working directory.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using Xunit;

namespace DraraRel.Tests
{
    // Each test runs Program.Main in a working directory of its own, against the SQL Server
    // stand-in started on a new SQLite file made from src/schema.sql, with the spreadsheet kept by
    // the Sheets stand-in in that directory.
    public class RunTests : IDisposable
    {
        const string LogFile = @"E:\newdesign\Interfaceservice\automail\drararel\DailyReportLog.txt";
        /// <summary>
        /// The format is day/month/year without leading zeros and always with slashes. For example,
        /// on 7 March 2026 Today is 7/3/2026 and ThreeDaysAgo is 4/3/2026.
        /// </summary>
        static readonly string Today = DateTime.Now.ToString("d/M/yyyy", CultureInfo.InvariantCulture);
        static readonly string ThreeDaysAgo = DateTime.Now.AddDays(-3).ToString("d/M/yyyy", CultureInfo.InvariantCulture);
        static readonly string FourDaysAgo = DateTime.Now.AddDays(-4).ToString("d/M/yyyy", CultureInfo.InvariantCulture);
        readonly string directory = Directory.CreateTempSubdirectory().FullName;
        Process server;

        public RunTests()
        {
            // Every relative path lands in the temporary directory, including rows.sql, reports.db
            // and the spreadsheet's JSON file. xUnit runs the tests of one class one after
            // another, so they never share this process-wide setting at the same time.
            Environment.CurrentDirectory = directory;
        }

        public void Dispose()
        {
            // The server is stopped and waited for first, because it works on reports.db inside
            // the directory that is deleted below.
            server?.Kill();
            server?.WaitForExit();
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Directory.Delete(directory, true);
        }

        [Fact]
        public void RunRebuildsTodaysTabsAndRemovesThoseOfThreeDaysAgo()
        {
            StartServer(@"INSERT INTO DailyReportSales VALUES ('1001', '2026-12-01', 'Acme Ltd', 'A-100', 5, 1250.50);
                INSERT INTO DailyReportSales VALUES ('1002', '2026-12-02', NULL, 'B-200', 2, 300);
                INSERT INTO DailyReportKitIssue VALUES ('K-1', '01/02', 'WO-7', '007', 3);");
            // The lower-case tab from three days ago must go and the one from four days ago must
            // stay. Today's Sales tab, given old content next, must be replaced.
            AddTabs("sales-" + ThreeDaysAgo, "Sales-" + FourDaysAgo, "Sales-" + Today);
            Spreadsheets().Values.Update(new ValueRange { Values = new[] { new object[] { "an earlier run" } } }, "YOUR_SPREADSHEET_ID", "Sales-" + Today + "!A1").Execute();
            // Tab names keep their slashes on a machine whose date separator is a dot.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator = ".";

            RunMain();
            CultureInfo.CurrentCulture = culture;

            var sheets = GetSpreadsheet().Sheets;
            string[] prefixes = { "S-", "D-", "NA-", "DCJobWork-", "Sales-", "GRNPurchase-", "GRNOthers-", "PO-", "OpenPos-", "KitIssue-", "GRNProcess-", "Tracking-", "BalanceToPlan-", "SimProduction-", "SimBOM-" };
            // Sales- sits between DCJobWork- and GRNPurchase- here, so today's earlier Sales tab
            // has to be deleted and added again rather than left where it was.
            Assert.Equal(new[] { "Sheet1", "Sales-" + FourDaysAgo }.Concat(prefixes.Select(p => p + Today)), sheets.Select(s => s.Properties.Title));

            var sales = sheets.Single(s => s.Properties.Title == "Sales-" + Today);
            Assert.Equal(new object[] { "InvoiceNo", "InvoiceDate", "Customer", "ItemCode", "Qty", "Amount" }, sales.Cells[0]);
            // Text that reads as a number comes back as a double (1001.0) and integer columns as
            // long (5L). The date stays text, and below, a NULL customer becomes an empty string.
            Assert.Equal(new object[] { 1001.0, "2026-12-01", "Acme Ltd", "A-100", 5L, 1250.5 }, sales.Cells[1]);
            Assert.Equal(new object[] { 1002.0, "2026-12-02", "", "B-200", 2L, 300.0 }, sales.Cells[2]);
            Assert.Equal(3, sales.Cells.Count);
            Assert.Equal(1, sales.Properties.GridProperties.FrozenRowCount);
            Assert.Equal(new[] { 0 }, sales.BoldRows);

            var kitIssue = sheets.Single(s => s.Properties.Title == "KitIssue-" + Today);
            // '007' and '01/02' must keep their text, although '007' would become 7 if written as
            // user-entered.
            Assert.Equal(new object[] { "K-1", "01/02", "WO-7", "007", 3L }, kitIssue.Cells[1]);

            Assert.Equal(new[] { "Task Started.", "Google Sheet Updated successfully.", "Task Finished." },
                File.ReadAllLines(LogFile).Select(line => line.Substring("yyyy-MM-dd HH:mm:ss - ".Length)));
        }

        [Fact]
        public void FailedRefreshIsLoggedAndSkipsTheCleanUp()
        {
            // Dropping one report table makes a query fail partway through the run.
            StartServer("DROP TABLE DailyReportNA;");
            AddTabs("Sales-" + ThreeDaysAgo);

            RunMain();

            string log = File.ReadAllText(LogFile);
            Assert.Contains("Error: System.Data.SqlClient.SqlException", log);
            Assert.Contains("no such table: DailyReportNA", log);
            Assert.DoesNotContain("Google Sheet Updated successfully.", log);
            Assert.EndsWith("Task Finished." + Environment.NewLine, log);
            Assert.Contains(GetSpreadsheet().Sheets, s => s.Properties.Title == "Sales-" + ThreeDaysAgo);
        }

        void StartServer(string sql)
        {
            File.WriteAllText("rows.sql", sql);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "SqlServer.dll"), "reports.db", Path.Combine(AppContext.BaseDirectory, "schema.sql"), "rows.sql" })
                start.ArgumentList.Add(argument);
            server = Process.Start(start);
            // The first output line signals that the server accepts connections, and reading it
            // blocks until then.
            Assert.Equal("Listening on 127.0.0.1:1433", server.StandardOutput.ReadLine());
            // Connections pooled by an earlier test lead to a server that is gone.
            SqlConnection.ClearAllPools();
        }

        static void RunMain() => Assembly.Load("DraraRel").EntryPoint.Invoke(null, new object[] { new string[0] });

        static SpreadsheetsResource Spreadsheets() => new SheetsService(new BaseClientService.Initializer()).Spreadsheets;

        static Spreadsheet GetSpreadsheet() => Spreadsheets().Get("YOUR_SPREADSHEET_ID").Execute();

        static void AddTabs(params string[] titles) =>
            Spreadsheets().BatchUpdate(new BatchUpdateSpreadsheetRequest
            {
                Requests = titles.Select(t => new Request { AddSheet = new AddSheetRequest { Properties = new SheetProperties { Title = t } } }).ToList()
            }, "YOUR_SPREADSHEET_ID").Execute();
    }
}
