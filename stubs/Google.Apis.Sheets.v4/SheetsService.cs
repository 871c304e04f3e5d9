// Stand-in for the Google Sheets API v4 service and its client library, which can't be had here:
// only the calls that DraraRel makes. It does the service's work on a file: each spreadsheet is
// kept in <spreadsheetId>.json in the working directory, a new one starting with one tab "Sheet1"
// (sheet id 0). Failures are thrown as Google.GoogleApiException, as the client does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;
using Newtonsoft.Json;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService
    {
        public static class Scope
        {
            public const string Spreadsheets = "https://www.googleapis.com/auth/spreadsheets";
        }

        /// <summary>
        /// The initializer is ignored here and no request leaves the machine, whereas the client
        /// library uses it for credentials and sends each call to the Sheets API.
        /// </summary>
        public SheetsService(BaseClientService.Initializer initializer)
        {
        }

        public SpreadsheetsResource Spreadsheets { get; } = new SpreadsheetsResource();
    }

    public class SpreadsheetsResource
    {
        public ValuesResource Values { get; } = new ValuesResource();

        public GetRequest Get(string spreadsheetId) => new GetRequest { SpreadsheetId = spreadsheetId };

        public BatchUpdateRequest BatchUpdate(BatchUpdateSpreadsheetRequest body, string spreadsheetId) =>
            new BatchUpdateRequest { Body = body, SpreadsheetId = spreadsheetId };

        public class GetRequest
        {
            internal string SpreadsheetId;

            public Spreadsheet Execute() => Store.Load(SpreadsheetId);
        }

        public class BatchUpdateRequest
        {
            internal BatchUpdateSpreadsheetRequest Body;
            internal string SpreadsheetId;

            // The requests change one copy that is saved only when all of them succeed.
            public void Execute()
            {
                var spreadsheet = Store.Load(SpreadsheetId);
                foreach (var request in Body.Requests)
                {
                    if (request.AddSheet != null)
                    {
                        string title = request.AddSheet.Properties.Title;
                        if (spreadsheet.Sheets.Any(s => s.Properties.Title.Equals(title, StringComparison.OrdinalIgnoreCase)))
                            throw new GoogleApiException("sheets", $"A sheet with the name \"{title}\" already exists.");
                        int sheetId = spreadsheet.Sheets.Max(s => s.Properties.SheetId.Value) + 1;
                        spreadsheet.Sheets.Add(new Sheet { Properties = new SheetProperties { SheetId = sheetId, Title = title } });
                    }
                    if (request.DeleteSheet != null)
                    {
                        var sheet = Store.Find(spreadsheet, request.DeleteSheet.SheetId);
                        if (spreadsheet.Sheets.Count == 1)
                            throw new GoogleApiException("sheets", "You can't remove all the sheets in a document.");
                        spreadsheet.Sheets.Remove(sheet);
                    }
                    if (request.UpdateSheetProperties != null)
                    {
                        var properties = request.UpdateSheetProperties.Properties;
                        // Fields is ignored here and only GridProperties is replaced, whereas the
                        // real API copies every property named in Fields.
                        Store.Find(spreadsheet, properties.SheetId).Properties.GridProperties = properties.GridProperties;
                    }
                    if (request.RepeatCell != null)
                    {
                        var range = request.RepeatCell.Range;
                        var sheet = Store.Find(spreadsheet, range.SheetId);
                        bool bold = request.RepeatCell.Cell.UserEnteredFormat.TextFormat.Bold == true;
                        // Only the bold flag is kept. A range without EndRowIndex covers no rows
                        // here, whereas the real API treats a missing end as reaching the last
                        // row.
                        for (int row = range.StartRowIndex ?? 0; row < range.EndRowIndex; row++)
                        {
                            sheet.BoldRows.Remove(row);
                            if (bold) sheet.BoldRows.Add(row);
                        }
                    }
                }
                Store.Save(SpreadsheetId, spreadsheet);
            }
        }

        public class ValuesResource
        {
            public AppendRequest Append(ValueRange body, string spreadsheetId, string range) =>
                new AppendRequest { Body = body, SpreadsheetId = spreadsheetId, Range = range };

            public GetRequest Get(string spreadsheetId, string range) =>
                new GetRequest { SpreadsheetId = spreadsheetId, Range = range };

            public UpdateRequest Update(ValueRange body, string spreadsheetId, string range) =>
                new UpdateRequest { Body = body, SpreadsheetId = spreadsheetId, Range = range };

            public class AppendRequest
            {
                public enum ValueInputOptionEnum { INPUTVALUEOPTIONUNSPECIFIED, RAW, USERENTERED }

                public ValueInputOptionEnum? ValueInputOption { get; set; }
                internal ValueRange Body;
                internal string SpreadsheetId, Range;

                /// <summary>
                /// An unset ValueInputOption is taken as RAW here, whereas the real API rejects
                /// append and update calls that don't give one.
                /// </summary>
                public void Execute() =>
                    Store.Write(SpreadsheetId, Range, Body.Values, ValueInputOption == ValueInputOptionEnum.USERENTERED, true);
            }

            public class UpdateRequest
            {
                public enum ValueInputOptionEnum { INPUTVALUEOPTIONUNSPECIFIED, RAW, USERENTERED }

                public ValueInputOptionEnum? ValueInputOption { get; set; }
                internal ValueRange Body;
                internal string SpreadsheetId, Range;

                public void Execute() =>
                    Store.Write(SpreadsheetId, Range, Body.Values, ValueInputOption == ValueInputOptionEnum.USERENTERED, false);
            }

            public class GetRequest
            {
                internal string SpreadsheetId, Range;

                public ValueRange Execute() => Store.Read(SpreadsheetId, Range);
            }
        }
    }

    static class Store
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static Spreadsheet Load(string spreadsheetId)
        {
            string path = spreadsheetId + ".json";
            // A missing file gives a fresh spreadsheet here, whereas the real API answers an
            // unknown spreadsheet id with a not-found error.
            if (!File.Exists(path))
                return new Spreadsheet { Sheets = new List<Sheet> { new Sheet { Properties = new SheetProperties { SheetId = 0, Title = "Sheet1" } } } };
            return JsonConvert.DeserializeObject<Spreadsheet>(File.ReadAllText(path), Settings);
        }

        public static void Save(string spreadsheetId, Spreadsheet spreadsheet) =>
            File.WriteAllText(spreadsheetId + ".json", JsonConvert.SerializeObject(spreadsheet, Formatting.Indented));

        public static Sheet Find(Spreadsheet spreadsheet, int? sheetId) =>
            spreadsheet.Sheets.FirstOrDefault(s => s.Properties.SheetId == sheetId)
            ?? throw new GoogleApiException("sheets", $"No grid with id: {sheetId}");

        // Reads the rows of the range, without trailing empty cells and rows; Values is null when
        // none holds a value.
        public static ValueRange Read(string spreadsheetId, string range)
        {
            var (sheet, row, col, endRow, endCol) = Parse(Load(spreadsheetId), range);
            var values = sheet.Cells.Skip(row).Take(endRow - row)
                .Select(cells => (IList<object>)cells.Skip(col).Take(endCol - col).ToList()).ToList();
            foreach (var cells in values)
                while (cells.Count > 0 && Empty(cells[cells.Count - 1])) cells.RemoveAt(cells.Count - 1);
            while (values.Count > 0 && values[values.Count - 1].Count == 0) values.RemoveAt(values.Count - 1);
            // Values come back as stored, numbers included, whereas the real API by default
            // returns each cell as its formatted text.
            return new ValueRange { Range = range, Values = values.Count == 0 ? null : values };
        }

        // Writes from the range's start cell, or for an append below the last row that holds values.
        // USERENTERED turns text that reads as a number into a number; RAW keeps each value as given.
        public static void Write(string spreadsheetId, string range, IList<IList<object>> values, bool userEntered, bool append)
        {
            var spreadsheet = Load(spreadsheetId);
            var (sheet, row, col, _, _) = Parse(spreadsheet, range);
            if (append)
                row = sheet.Cells.FindLastIndex(cells => cells.Any(v => !Empty(v))) + 1;
            foreach (var rowValues in values)
            {
                while (sheet.Cells.Count <= row) sheet.Cells.Add(new List<object>());
                var cells = sheet.Cells[row++];
                for (int i = 0; i < rowValues.Count; i++)
                {
                    while (cells.Count <= col + i) cells.Add(null);
                    cells[col + i] = userEntered && rowValues[i] is string text
                        && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : rowValues[i];
                }
            }
            Save(spreadsheetId, spreadsheet);
        }

        // Ranges look like Tab!A:Z, Tab!A1:Z1 or Tab!A1; the tab is matched ignoring case. Row and
        // column numbers come back from 0, the ends excluded.
        static (Sheet, int, int, int, int) Parse(Spreadsheet spreadsheet, string range)
        {
            var m = Regex.Match(range, @"^(.+)!([A-Z]+)(\d*)(?::([A-Z]+)(\d*))?$");
            var sheet = m.Success ? spreadsheet.Sheets.FirstOrDefault(s => s.Properties.Title.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) : null;
            if (sheet == null)
                throw new GoogleApiException("sheets", "Unable to parse range: " + range);
            int row = m.Groups[3].Value == "" ? 0 : int.Parse(m.Groups[3].Value) - 1;
            int col = Column(m.Groups[2].Value);
            if (!m.Groups[4].Success)
                return (sheet, row, col, m.Groups[3].Value == "" ? int.MaxValue : row + 1, col + 1);
            return (sheet, row, col, m.Groups[5].Value == "" ? int.MaxValue : int.Parse(m.Groups[5].Value), Column(m.Groups[4].Value) + 1);
        }

        static int Column(string letters) => letters.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1) - 1;

        static bool Empty(object value) => value == null || value as string == "";
    }
}
