/*
 * Rebuilds a set of report tabs in a Google spreadsheet from SQL Server tables, then deletes the
 * dated tabs of the same reports from three days earlier, writing progress and errors to a log
 * file. Main drives the run: googlesheetdataupdate passes each query, tab name and row appender to
 * updatereportsheet, which reads the whole result into a DataTable before it touches the sheet.
 * The connection string, log path and tab names are fields of the class used here. Any exception
 * stops the rest of the run and is logged, and Log itself never throws, so the finally block
 * always reaches "Task Finished."
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using System.IO;
using System.Linq;


namespace DraraRel
{
    partial class Program
    {
        static void Main(string[] args)
        {

            string outputExcelPath = "";
            string outputExcelpath_grn = "";
            string outputExcelpath_po = "";
            try
            {
                Log("Task Started.");

                googlesheetdataupdate();
                Log("Google Sheet Updated successfully.");

                // The format has no leading zeros, so day 2 of month 3 in year Y gives "2/3/Y",
                // and with the prefix S- the tab sought is "S-2/3/Y".
                DateTime targetDate = DateTime.Now.AddDays(-3);
                string sheetNameDatePart = targetDate.ToString("d/M/yyyy", CultureInfo.InvariantCulture);

                string[] prefixes = new string[]
                {
                    "S-", "D-", "NA-", "DC-", "Sales-", "GRNPurchase-",
                    "GRNOthers-", "GRN-", "PO-", "KitIssue-", "OpenPos-",
                    "DCJobWork-", "GRNProcess-", "Tracking-", "BalanceToPlan-","SimProduction-","SimBOM-"
                };

                // Only tabs dated exactly three days back are matched, so tabs from a day when the
                // job did not run stay in place.
                foreach (string prefix in prefixes)
                {
                    string sheetNameToDelete = prefix + sheetNameDatePart;
                    DeleteSheetIfExists(sheetNameToDelete);
                }
            }
            catch (Exception ex)
            {
                // Because the whole run shares one try, a failure in one report skips every later
                // report and the old-tab cleanup.
                Log("Error: " + ex.ToString());
            }
            finally
            {
                // This inner try keeps a failed file delete from escaping Main; the error is
                // logged instead.
                try
                {
                    // Delete temporary Excel file
                    if (!string.IsNullOrEmpty(outputExcelPath) && File.Exists(outputExcelPath))
                    {
                        File.Delete(outputExcelPath);
                        Log("Temporary Excel file deleted.");
                    }
                    if (!string.IsNullOrEmpty(outputExcelpath_grn) && File.Exists(outputExcelpath_grn))
                    {
                        File.Delete(outputExcelpath_grn);
                        Log("Temporary Excel grn file deleted.");
                    }
                    if (!string.IsNullOrEmpty(outputExcelpath_po) && File.Exists(outputExcelpath_po))
                    {
                        File.Delete(outputExcelpath_po);
                        Log("Temporary Excel po file deleted.");
                    }
                }
                catch (Exception ex)
                {
                    Log("Error deleting temp Excel: " + ex.ToString());
                }

                Log("Task Finished.");
            }
        }

        /// <summary>
        /// Rebuilds today's tab of each report from the database, in the order of the tabs.
        /// </summary>
        static void googlesheetdataupdate()
        {
            // Each call is independent, but an exception in one propagates out and the reports
            // after it are not rebuilt.
            updatereportsheet(tempsheetNamesummary, "SELECT * FROM DailyReportSummary", AppendRowsToSheetsummary);
            updatereportsheet(tempsheetNamedetails, "SELECT * FROM DailyReportDetails", AppendRowsToSheet);
            updatereportsheet(tempsheetNameNA, "SELECT * FROM DailyReportNA", AppendRowsToSheetNA);
            updatereportsheet(tempsheetNameDCJobWork, "SELECT * FROM DailyReportDCJobWork", AppendRowsToSheetDCJobWork);
            updatereportsheet(tempsheetNamesales, "SELECT * FROM DailyReportSales", AppendRowsToSheetSales);
            updatereportsheet(tempsheetNameGRNPurchase, "SELECT * FROM DailyReportGRNPurchase", AppendRowsToSheetGRN);
            updatereportsheet(tempsheetNameGRNOthers, "SELECT * FROM DailyReportGRNOthers", AppendRowsToSheetGRNOthers);
            updatereportsheet(tempsheetNamePO, "SELECT * FROM DailyReportPO", AppendRowsToSheetPO);
            updatereportsheet(tempsheetNameOpenPOs, "SELECT * FROM DailyReportOpenPOs", AppendRowsToSheetOpenPOs);
            updatereportsheet(tempsheetNameKitIssue, "SELECT * FROM DailyReportKitIssue", AppendRowsToSheetKitIssue);
            updatereportsheet(tempsheetNameGrnProcess, "SELECT * FROM DailyReportGRNProcess", AppendRowsToSheetGRNProcess);
            updatereportsheet(tempsheetNameTracking, "SELECT * FROM DailyReportTracking", AppendRowsToSheetTracking);
            updatereportsheet(tempsheetNamebalancetoPlan, "SELECT * FROM DailyReportBalanceToPlan", AppendRowsToSheetbalplan);
            updatereportsheet(tempsheetNameSimProduction, "SELECT * FROM DailyReportSimProduction", AppendRowsToSheetSimProduction);
            updatereportsheet(tempsheetNameSimBOM, "SELECT * FROM DailyReportSimBOM", AppendRowsToSheetSimBOM);
        }

        /// <summary>
        /// Reads one report and writes it to a fresh tab: the column names as row 1, then the rows
        /// with DBNull as empty text, then row 1 frozen and bold.
        /// </summary>
        static void updatereportsheet(string sheetName, string query, Action<List<IList<object>>> appendRows)
        {
            // The query result is fully loaded before any sheet call, so a failed query leaves the
            // existing tab untouched.
            DataTable dataTable = new DataTable();
            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlDataAdapter adapter = new SqlDataAdapter(query, conn))
            {
                // Fill opens and closes the connection itself when it is passed closed.
                adapter.Fill(dataTable);
            }

            // Deleting and then creating yields an empty tab, so the header check sees none of the
            // previous run's rows.
            DeleteSheetIfExists(sheetName);
            CreateSheetIfNotExists(sheetName);
            AddHeadersIfMissing(sheetName, dataTable.Columns.Cast<DataColumn>().Select(c => (object)c.ColumnName).ToList());
            List<IList<object>> rows = dataTable.Rows.Cast<DataRow>()
                .Select(r => (IList<object>)r.ItemArray.Select(v => v is DBNull ? "" : v).ToList()).ToList();
            // A query that returns no rows leaves a tab holding just the header row, and the
            // appender is not called.
            if (rows.Count > 0)
                appendRows(rows);
            FormatHeaderRow(sheetName);
        }


        private static void Log(string message)
        {
            try
            {
                // Each entry is a local timestamp, " - ", and the message; any failure to write is
                // swallowed so logging cannot end the run.
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - " + message + Environment.NewLine);
            }
            catch { }
        }

    }
}
