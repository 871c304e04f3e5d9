-- The reports that DraraRel copies to the spreadsheet, one table a tab. Plain T-SQL that SQLite
-- also takes. A site's database may give the same names as views.
CREATE TABLE DailyReportSummary (ReportDate DATE, Section NVARCHAR(50), Orders INT, Qty INT, Amount DECIMAL(18,2));
CREATE TABLE DailyReportDetails (ReportDate DATE, OrderNo NVARCHAR(20), Customer NVARCHAR(100), ItemCode NVARCHAR(30), Qty INT, Amount DECIMAL(18,2));
CREATE TABLE DailyReportNA (OrderNo NVARCHAR(20), ItemCode NVARCHAR(30), Qty INT, Reason NVARCHAR(200));
CREATE TABLE DailyReportDCJobWork (DCNo NVARCHAR(20), DCDate DATE, Vendor NVARCHAR(100), ItemCode NVARCHAR(30), Qty INT, Process NVARCHAR(50));
CREATE TABLE DailyReportSales (InvoiceNo NVARCHAR(20), InvoiceDate DATE, Customer NVARCHAR(100), ItemCode NVARCHAR(30), Qty INT, Amount DECIMAL(18,2));
CREATE TABLE DailyReportGRNPurchase (GRNNo NVARCHAR(20), GRNDate DATE, Supplier NVARCHAR(100), PONo NVARCHAR(20), ItemCode NVARCHAR(30), Qty INT, Amount DECIMAL(18,2));
CREATE TABLE DailyReportGRNOthers (GRNNo NVARCHAR(20), GRNDate DATE, Party NVARCHAR(100), ItemCode NVARCHAR(30), Qty INT, Remarks NVARCHAR(200));
CREATE TABLE DailyReportPO (PONo NVARCHAR(20), PODate DATE, Supplier NVARCHAR(100), ItemCode NVARCHAR(30), Qty INT, Rate DECIMAL(18,2), Amount DECIMAL(18,2));
CREATE TABLE DailyReportOpenPOs (PONo NVARCHAR(20), PODate DATE, Supplier NVARCHAR(100), ItemCode NVARCHAR(30), OrderedQty INT, ReceivedQty INT, PendingQty INT);
CREATE TABLE DailyReportKitIssue (IssueNo NVARCHAR(20), IssueDate DATE, WorkOrder NVARCHAR(20), ItemCode NVARCHAR(30), Qty INT);
CREATE TABLE DailyReportGRNProcess (GRNNo NVARCHAR(20), GRNDate DATE, Vendor NVARCHAR(100), Process NVARCHAR(50), ItemCode NVARCHAR(30), Qty INT);
CREATE TABLE DailyReportTracking (OrderNo NVARCHAR(20), Customer NVARCHAR(100), ItemCode NVARCHAR(30), Stage NVARCHAR(50), Status NVARCHAR(50), DueDate DATE);
CREATE TABLE DailyReportBalanceToPlan (ItemCode NVARCHAR(30), OrderQty INT, PlannedQty INT, BalanceQty INT);
CREATE TABLE DailyReportSimProduction (ItemCode NVARCHAR(30), Description NVARCHAR(200), RequiredQty INT, PossibleQty INT);
CREATE TABLE DailyReportSimBOM (ParentItem NVARCHAR(30), ComponentItem NVARCHAR(30), QtyPerUnit DECIMAL(18,4), RequiredQty DECIMAL(18,2), StockQty DECIMAL(18,2), ShortageQty DECIMAL(18,2));
