/*
 * Writes report rows into per-day tabs of one Google spreadsheet through the Sheets v4 API,
 * authenticating as a service account from a JSON key file. Every tab name is a fixed prefix plus
 * a date string computed once when the type initializes, so all calls in one process run target
 * the same day's tabs. Each helper builds its own SheetsService through GetGoogleSheetService and
 * sends a single request, so no connection state is shared between calls. The Sheets API rejects
 * value calls on a tab that does not exist, so CreateSheetIfNotExists must run for a tab before
 * AddHeadersIfMissing or any AppendRowsToSheet* method targets it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using static Google.Apis.Sheets.v4.SpreadsheetsResource.ValuesResource.AppendRequest;

namespace DraraRel
{
    partial class Program
    {
        /// <summary>
        /// Day, month and year are joined with "/" and no zero padding, so day 5 of month 3 gives
        /// "5/3/" followed by the four-digit year. Static initializers run once, in textual order,
        /// and the tab-name fields below depend on this one. If this field moved below them, they
        /// would read null and become bare prefixes such as "S-".
        /// </summary>
        static string currentdate = DateTime.Now.Day + "/" + DateTime.Now.Month + "/" + DateTime.Now.Year;
        static string logFile = @"E:\newdesign\Interfaceservice\automail\drararel\DailyReportLog.txt";
        /// <summary>
        /// The indexer returns null when no "connstring" entry exists in the config file. Reading
        /// ConnectionString then throws inside the static initializer, which makes the whole
        /// Program type fail to initialize.
        /// </summary>
        static string connStr = System.Configuration.ConfigurationManager.ConnectionStrings["connstring"].ConnectionString;

        /// <summary>
        /// The tab names below are the titles that the append, create, header, format and delete
        /// helpers match against. For example, the summary tab for the date above is "S-5/3/" plus
        /// the year.
        /// </summary>
        static string tempsheetNamesummary = "S-" + currentdate;
        static string tempsheetNamedetails = "D-" + currentdate;
        static string tempsheetNameNA = "NA-" + currentdate;

        static string tempsheetNameDCJobWork = "DCJobWork-" + currentdate;
        static string tempsheetNamesales = "Sales-" + currentdate;
        static string tempsheetNameGRNPurchase = "GRNPurchase-" + currentdate;
        static string tempsheetNameGRNOthers = "GRNOthers-" + currentdate;
        static string tempsheetNamePO = "PO-" + currentdate;
        static string tempsheetNameOpenPOs = "OpenPos-" + currentdate;
        static string tempsheetNameKitIssue = "KitIssue-" + currentdate;
        static string tempsheetNameGrnProcess = "GRNProcess-" + currentdate;
        static string tempsheetNameTracking = "Tracking-" + currentdate;
        static string tempsheetNamebalancetoPlan = "BalanceToPlan-" + currentdate;
        static string tempsheetNameSimProduction = "SimProduction-" + currentdate;
        static string tempsheetNameSimBOM = "SimBOM-" + currentdate;

        /// <summary>
        /// Every helper calls this, so each API request gets a freshly built client and credential
        /// from the key file.
        /// </summary>
        static SheetsService GetGoogleSheetService()
        {
            string jsonPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "briraria-e2fe549208b1.json");

            // Load JSON as string
            string jsonContent = System.IO.File.ReadAllText(jsonPath, System.Text.Encoding.UTF8);
            // This checks the entire file text, not just the key field, for the two-character
            // sequence backslash-n. If no escaped newline appears anywhere in the file, a general
            // Exception is thrown before the credential is parsed.
            if (!jsonContent.Contains(@"\n"))
            {
                throw new Exception("PRIVATE KEY MUST CONTAIN \\n, NOT REAL NEWLINES");
            }

            GoogleCredential credential;
            // The file is opened a second time as a stream for the credential parser. The using
            // block closes the stream once the credential has been built, and the credential no
            // longer needs it after that.
            using (var stream = new FileStream(jsonPath, FileMode.Open, FileAccess.Read))
            {
                // The Spreadsheets scope grants read and write access, which the append, update
                // and batch-update calls in this class need.
                credential = GoogleCredential.FromStream(stream)
                    .CreateScoped(SheetsService.Scope.Spreadsheets);
            }
            return new SheetsService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = "MyWebFormsApp"
            });
        }

        /// <summary>
        /// This appends to the details ("D-") tab. The API searches A:Z for the existing table and
        /// writes the new rows below its last row, so repeated calls add rows and do not overwrite
        /// earlier ones. USERENTERED makes the API parse each value as if typed into the sheet, so
        /// numeric or date-like strings become numbers or dates and text beginning with "=" becomes
        /// a formula.
        /// </summary>
        static void AppendRowsToSheet(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNamedetails}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();
        }
        /// <summary>
        /// This appends to the summary ("S-") tab and uses the same USERENTERED parsing as the
        /// details append.
        /// </summary>
        static void AppendRowsToSheetsummary(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNamesummary}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "NA-" tab and uses USERENTERED parsing.
        /// </summary>
        static void AppendRowsToSheetNA(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameNA}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "Sales-" tab and uses USERENTERED parsing.
        /// </summary>
        static void AppendRowsToSheetSales(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNamesales}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();
        }
        /// <summary>
        /// This writes to the "GRNPurchase-" tab, not to a tab named only GRN.
        /// </summary>
        static void AppendRowsToSheetGRN(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameGRNPurchase}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "GRNOthers-" tab and uses USERENTERED parsing.
        /// </summary>
        static void AppendRowsToSheetGRNOthers(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameGRNOthers}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "PO-" tab and uses USERENTERED parsing.
        /// </summary>
        static void AppendRowsToSheetPO(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNamePO}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "OpenPos-" tab. The field is named OpenPOs, but the tab title uses
        /// that spelling.
        /// </summary>
        static void AppendRowsToSheetOpenPOs(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameOpenPOs}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "KitIssue-" tab. It uses RAW input, so every value is stored exactly
        /// as given: a string such as "007" keeps its leading zeros, and text beginning with "="
        /// stays text instead of becoming a formula.
        /// </summary>
        static void AppendRowsToSheetKitIssue(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameKitIssue}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.RAW;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "GRNProcess-" tab with RAW input, so values are stored unparsed.
        /// </summary>
        static void AppendRowsToSheetGRNProcess(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameGrnProcess}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.RAW;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "Tracking-" tab with RAW input.
        /// </summary>
        static void AppendRowsToSheetTracking(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameTracking}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.RAW;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "BalanceToPlan-" tab with RAW input.
        /// </summary>
        static void AppendRowsToSheetbalplan(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNamebalancetoPlan}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.RAW;
            request.Execute();
        }


        /// <summary>
        /// This appends to the "SimProduction-" tab with RAW input.
        /// </summary>
        static void AppendRowsToSheetSimProduction(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameSimProduction}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.RAW;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "SimBOM-" tab with RAW input.
        /// </summary>
        static void AppendRowsToSheetSimBOM(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameSimBOM}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.RAW;
            request.Execute();
        }

        /// <summary>
        /// This appends to the "DCJobWork-" tab. Unlike the other tabs added alongside it, this one
        /// uses USERENTERED parsing.
        /// </summary>
        static void AppendRowsToSheetDCJobWork(List<IList<object>> rowsData)
        {

            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            string range = $"{tempsheetNameDCJobWork}!A:Z";
            var service = GetGoogleSheetService();
            var body = new Google.Apis.Sheets.v4.Data.ValueRange() { Values = rowsData };
            var request = service.Spreadsheets.Values.Append(body, spreadsheetId, range);
            request.ValueInputOption = ValueInputOptionEnum.USERENTERED;
            request.Execute();
        }

        /// <summary>
        /// This fetches the spreadsheet's metadata and adds a tab only when no existing title
        /// matches. Calling it twice with the same name therefore adds one tab, not two.
        /// </summary>
        static void CreateSheetIfNotExists(string sheetName)
        {
            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            var service = GetGoogleSheetService();
            var spreadsheet = service.Spreadsheets.Get(spreadsheetId).Execute();
            // The match ignores case, so asking for "s-5/3/..." finds an existing "S-5/3/..." tab
            // and creates nothing new.
            bool sheetExists = spreadsheet.Sheets.Any(s => s.Properties.Title.Equals(sheetName, StringComparison.OrdinalIgnoreCase));
            if (sheetExists)
                return; // Sheet already exists

            var addSheetRequest = new Google.Apis.Sheets.v4.Data.AddSheetRequest
            {
                Properties = new Google.Apis.Sheets.v4.Data.SheetProperties { Title = sheetName }
            };

            var batchUpdateRequest = new Google.Apis.Sheets.v4.Data.BatchUpdateSpreadsheetRequest
            {
                Requests = new List<Google.Apis.Sheets.v4.Data.Request>
                {
                    new Google.Apis.Sheets.v4.Data.Request { AddSheet = addSheetRequest }
                }
            };
            // A single AddSheet request is sent through BatchUpdate, which is the API's only route
            // for structural changes such as adding tabs.
            service.Spreadsheets.BatchUpdate(batchUpdateRequest, spreadsheetId).Execute();
        }
        /// <summary>
        /// This writes the header row only when row 1 is completely empty within A1:Z1. If any cell
        /// there already holds a value, the existing headers are kept even when they differ from
        /// the headers passed in.
        /// </summary>
        static void AddHeadersIfMissing(string sheetName, IList<object> headers)
        {
            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            var service = GetGoogleSheetService();

            // Get existing headers (row 1)
            string headerRange = $"{sheetName}!A1:Z1";
            // For an empty range, the API omits the values from its response, which is why null is
            // tested as well as a zero count.
            var headerResponse = service.Spreadsheets.Values.Get(spreadsheetId, headerRange).Execute();

            if (headerResponse.Values == null || headerResponse.Values.Count == 0)
            {
                // Write headers
                var valueRange = new Google.Apis.Sheets.v4.Data.ValueRange
                {
                    Values = new List<IList<object>> { headers }
                };
                // The update starts at A1 and lays the headers out across row 1. With three
                // headers, it fills A1, B1 and C1 and leaves the rest of the sheet untouched.
                var updateRequest = service.Spreadsheets.Values.Update(valueRange, spreadsheetId, $"{sheetName}!A1");
                updateRequest.ValueInputOption = SpreadsheetsResource.ValuesResource.UpdateRequest.ValueInputOptionEnum.USERENTERED;
                updateRequest.Execute();
            }
        }

        /// <summary>
        /// This needs the tab's numeric sheet ID, because grid-level requests address tabs by ID
        /// rather than by title. The ID comes from the same metadata fetch that the other helpers
        /// use.
        /// </summary>
        static void FormatHeaderRow(string sheetName)
        {
            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            var service = GetGoogleSheetService();

            var spreadsheet = service.Spreadsheets.Get(spreadsheetId).Execute();
            // Unlike CreateSheetIfNotExists and DeleteSheetIfExists, this title comparison is
            // case-sensitive. If no tab matches exactly, the method returns without formatting
            // anything.
            var sheet = spreadsheet.Sheets.FirstOrDefault(s => s.Properties.Title == sheetName);
            if (sheet == null) return;

            // SheetId is a nullable int in the client model, so .Value throws if the API returned
            // no ID for the tab.
            int sheetId = sheet.Properties.SheetId.Value;

            // Both formatting requests go out in one BatchUpdate call below.
            var requests = new List<Google.Apis.Sheets.v4.Data.Request>();

            // 1. Freeze first row
            requests.Add(new Google.Apis.Sheets.v4.Data.Request
            {
                UpdateSheetProperties = new Google.Apis.Sheets.v4.Data.UpdateSheetPropertiesRequest
                {
                    Properties = new Google.Apis.Sheets.v4.Data.SheetProperties
                    {
                        SheetId = sheetId,
                        GridProperties = new Google.Apis.Sheets.v4.Data.GridProperties { FrozenRowCount = 1 }
                    },
                    Fields = "gridProperties.frozenRowCount"
                }
            });

            // 2. Bold first row
            requests.Add(new Google.Apis.Sheets.v4.Data.Request
            {
                RepeatCell = new Google.Apis.Sheets.v4.Data.RepeatCellRequest
                {
                    Range = new Google.Apis.Sheets.v4.Data.GridRange
                    {
                        SheetId = sheetId,
                        StartRowIndex = 0,
                        EndRowIndex = 1
                    },
                    Cell = new Google.Apis.Sheets.v4.Data.CellData
                    {
                        UserEnteredFormat = new Google.Apis.Sheets.v4.Data.CellFormat
                        {
                            TextFormat = new Google.Apis.Sheets.v4.Data.TextFormat
                            {
                                Bold = true
                            }
                        }
                    },
                    Fields = "userEnteredFormat.textFormat.bold"
                }
            });

            // The Fields masks on each request limit the changes to the frozen-row count and the
            // bold flag. Other grid properties and any existing cell formatting, such as colours
            // or fonts, are left as they were.
            var batchUpdateRequest = new Google.Apis.Sheets.v4.Data.BatchUpdateSpreadsheetRequest { Requests = requests };
            service.Spreadsheets.BatchUpdate(batchUpdateRequest, spreadsheetId).Execute();
        }

        /// <summary>
        /// This is a no-op when no tab matches the name, ignoring case. Otherwise it removes the
        /// tab and all of its rows in one BatchUpdate call.
        /// </summary>
        static void DeleteSheetIfExists(string sheetName)
        {
            string spreadsheetId = "YOUR_SPREADSHEET_ID";
            var service = GetGoogleSheetService();

            // Get the list of sheets
            var spreadsheet = service.Spreadsheets.Get(spreadsheetId).Execute();

            // Find the sheet by name
            var sheet = spreadsheet.Sheets.FirstOrDefault(s =>
                s.Properties.Title.Equals(sheetName, StringComparison.OrdinalIgnoreCase));

            if (sheet == null)
            {
                // Sheet does not exist
                return;
            }

            // The delete request accepts only the numeric sheet ID, so the title is first resolved
            // to that ID through the metadata fetched above.
            int sheetId = sheet.Properties.SheetId.Value;

            var deleteSheetRequest = new Google.Apis.Sheets.v4.Data.DeleteSheetRequest
            {
                SheetId = sheetId
            };

            var batchUpdateRequest = new Google.Apis.Sheets.v4.Data.BatchUpdateSpreadsheetRequest
            {
                Requests = new List<Google.Apis.Sheets.v4.Data.Request>
                {
                    new Google.Apis.Sheets.v4.Data.Request { DeleteSheet = deleteSheetRequest }
                }
            };

            service.Spreadsheets.BatchUpdate(batchUpdateRequest, spreadsheetId).Execute();
        }

    }
}
