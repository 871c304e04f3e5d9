// Stand-in for the request and resource classes of the Google Sheets API v4 client library:
// only the classes and properties that DraraRel sets or reads, plus the cells that the
// stand-in service keeps for each tab.
using System.Collections.Generic;

namespace Google.Apis.Sheets.v4.Data
{
    public class Spreadsheet
    {
        public IList<Sheet> Sheets { get; set; }
    }

    public class Sheet
    {
        public SheetProperties Properties { get; set; }

        // Kept by the stand-in service: the tab's values row by row, and the rows made bold.
        public List<List<object>> Cells { get; set; } = new List<List<object>>();
        public List<int> BoldRows { get; set; } = new List<int>();
    }

    public class SheetProperties
    {
        public int? SheetId { get; set; }
        public string Title { get; set; }
        public GridProperties GridProperties { get; set; }
    }

    public class GridProperties
    {
        public int? FrozenRowCount { get; set; }
    }

    public class ValueRange
    {
        public string Range { get; set; }
        public IList<IList<object>> Values { get; set; }
    }

    public class BatchUpdateSpreadsheetRequest
    {
        public IList<Request> Requests { get; set; }
    }

    public class Request
    {
        public AddSheetRequest AddSheet { get; set; }
        public DeleteSheetRequest DeleteSheet { get; set; }
        public UpdateSheetPropertiesRequest UpdateSheetProperties { get; set; }
        public RepeatCellRequest RepeatCell { get; set; }
    }

    public class AddSheetRequest
    {
        public SheetProperties Properties { get; set; }
    }

    public class DeleteSheetRequest
    {
        public int? SheetId { get; set; }
    }

    public class UpdateSheetPropertiesRequest
    {
        public SheetProperties Properties { get; set; }
        public string Fields { get; set; }
    }

    public class RepeatCellRequest
    {
        public GridRange Range { get; set; }
        public CellData Cell { get; set; }
        public string Fields { get; set; }
    }

    public class GridRange
    {
        public int? SheetId { get; set; }
        public int? StartRowIndex { get; set; }
        public int? EndRowIndex { get; set; }
    }

    public class CellData
    {
        public CellFormat UserEnteredFormat { get; set; }
    }

    public class CellFormat
    {
        public TextFormat TextFormat { get; set; }
    }

    public class TextFormat
    {
        public bool? Bold { get; set; }
    }
}
