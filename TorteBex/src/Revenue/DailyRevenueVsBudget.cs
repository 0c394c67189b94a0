/*
 * Builds a four-column spreadsheet of revenue for one day end and converts it into a Report, with
 * today, month-to-date and year-to-date figures side by side. printRevenueVSBudget loads the
 * day-end list into mDayEnds and picks the selected and previous day ends. It then runs the
 * DailyRevenue stored procedure and several inline queries once per period, and itself writes
 * every row label plus the other accommodation, covers, POS product, debtor and levy figures. Next
 * it calls packDataPeriod once per value column to fill the accommodation, hourly, conference and
 * grand-total cells on rows it laid out earlier. Both methods share the mExcelView sheet and the
 * mRow/mCol cursor, so the label layout and packDataPeriod's row walk must stay in step under the
 * same option flags. The day-end lookups and getGlCodes search mDayEnds, so LoadDayEnds has to run
 * before them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using DatabaseHandlers;
using SBase;
using BelraBex;
using BelraBex.Structs;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Holds the state of one report build: the sheet, the cached day-end list and the write
    /// cursor. Each call to printRevenueVSBudget overwrites all four fields, so two builds running
    /// at once on one instance would interleave their writes.
    /// </summary>
    public class DailyRevenueVSBudget
    {
        /// <summary>
        /// Options for one report run. It is passed by value into printRevenueVSBudget and
        /// packDataPeriod, and both read the same flags, so the label rows and the value rows line
        /// up.
        /// </summary>
        public struct DailyRevenueDetails
        {
            /// <summary>
            /// Sales recon ID of the day end to report on. It must be in the loaded day-end list,
            /// otherwise the First call in getSelectedDayEnd throws.
            /// </summary>
            public int ReconID;
            /// <summary>
            /// Adds the complimentary rooms sold and complimentary guests rows, whose values are
            /// read from columns 9 and 16 of the period's first result row.
            /// </summary>
            public bool IncludeComp;
            /// <summary>
            /// Adds the ghost/house rooms and ghost/house guests rows, whose values are read from
            /// columns 5 and 17 of the period's first result row.
            /// </summary>
            public bool IncludeGhost;
            /// <summary>
            /// Adds the hourly accommodation section. When false, hourly revenue is also left out
            /// of both grand totals, because packDataPeriod then keeps totalHourly at zero.
            /// </summary>
            public bool IncludeHourly;
            public bool VatIncl;
            public bool PackagesOnly;
            /// <summary>
            /// Picks the POS product breakdown: by GL code and then meal category (result table 2)
            /// when true, by revenue centre and then GL code (result table 3) when false.
            /// </summary>
            public bool SplitGL;
            public bool checkBoxBL;
        }

        /// <summary>
        /// Builds the whole report for pDailyRevenueDetails.ReconID and returns it, or returns null
        /// when the selected day end has an ID above 1 but no earlier day end exists. Sheet column
        /// 1 holds the labels, column 2 today, column 3 month to date and column 4 year to date.
        /// Everything below the heading row is written only when Devices.MayExecuteApp(2) is true;
        /// otherwise the report carries just the three headings. Exceptions raised while the sheet
        /// is built are rethrown, wrapped in a new Exception with the same message.
        /// </summary>
        public Report printRevenueVSBudget(DailyRevenueVSBudget.DailyRevenueDetails pDailyRevenueDetails)
        {
            // Refreshes mDayEnds first, because getSelectedDayEnd, getPreviousDayEnd and the GL
            // code lookups all search this list.
            this.mDayEnds = this.LoadDayEnds();
            // Gives a default struct (ReconID 0, CloseDate DateTime.MinValue) when the list is
            // empty, and throws when ReconID is not in a non-empty list.
            DailyRevenueVSBudget.DayEndDetails selectedDayEnd = this.getSelectedDayEnd(pDailyRevenueDetails.ReconID);
            // Nearest lower ReconID. When there is none, the result is the default struct, whose
            // CloseDate is DateTime.MinValue.
            DailyRevenueVSBudget.DayEndDetails previousDayEnd = this.getPreviousDayEnd(pDailyRevenueDetails.ReconID, DailyRevenueVSBudget.TimeFrameEnum.Day);
            // Recon IDs of 1 or less (the first day end, or the empty-list default) have no
            // predecessor. Instead of failing, a previous close date one day before the selected
            // one is set.
            if (selectedDayEnd.ReconID <= 1)
            {
                previousDayEnd.CloseDate = selectedDayEnd.CloseDate.AddDays(-1.0);
            }
            else if (previousDayEnd.CloseDate == DateTime.MinValue)
            {
                // Any later day end that has no earlier entry in the list is treated as having
                // nothing to report.
                return (Report)null;
            }
            // Two description paragraphs, handed to the report converter together with the sheet
            // at the end.
            List<string> descriptionList = new List<string>();
            descriptionList.Add("This report produces daily revenue, month to date and year to date with comparison to budget(if specified).For accommodation and conferences, revenue is presented by Revenue Centre and GL code and then by Reservation Type(if selected)");
            descriptionList.Add("POS revenue is produced by Revenue Centre/time frame (Breakfast. Lunch and dinner) and GL code. Revenue centre is set for each terminal where sales  occurs.This way you are able to group sales together by area(e.g.all revenue is the one bar vs another bar etc.)");
            // A new workbook for each call. The same title text opens the report title built in
            // the return statement.
            this.mExcelView = new ClosedXML("Daily Revenue vs Budget by Revenue Centre");
            try
            {
                // The cursor starts at the top-left cell. packDataPeriod later depends on the
                // statistic labels starting at row 3.
                this.mRow = this.mCol = 1;
                bool vatIncl = pDailyRevenueDetails.VatIncl;
                bool hasConference = false;
                // Conference rows and the conference section appear only when at least one cached
                // product type is a conference or a conference room. With a null cache,
                // hasConference stays false.
                if (GarletorCache.ProductTypes != null)
                    hasConference = GarletorCache.ProductTypes.Count(PT => PT.IsConference || PT.IsConferenceRoom) > 0;
                this.mExcelView.addRowToColumnHeadersRange(1);
                this.mExcelView.setColAlignment(2, HorizontalAlignment.Left);
                this.mExcelView.setColAlignment(2, HorizontalAlignment.Center);
                this.mExcelView.setColAlignment(3, HorizontalAlignment.Center);
                this.mExcelView.setColAlignment(4, HorizontalAlignment.Center);
                // Each of the four columns gets width 30. Columns 2 to 4 are centred for the
                // figures.
                this.mExcelView.setColWidth(1, 30);
                this.mExcelView.setColWidth(2, 30);
                this.mExcelView.setColWidth(3, 30);
                this.mExcelView.setColWidth(4, 30);
                this.mExcelView.setRowFontBold(this.mRow);
                // Row 1 headings. Column 2 covers the selected day end alone, column 3 month to
                // date and column 4 year to date; every value written later follows this mapping.
                this.mExcelView.setCellValue(this.mRow, 2, (object)"TODAY");
                this.mExcelView.setCellValue(this.mRow, 3, (object)"MONTH TO DATE");
                this.mExcelView.setCellValue(this.mRow, 4, (object)"YEAR TO DATE");
                ++this.mRow;
                // Module permission check. With it off, no data section is built and only the
                // heading row reaches the converted report.
                if (Devices.MayExecuteApp(2))
                {
                    this.mExcelView.setRowFontBold(this.mRow);
                    // Banner on row 2 across columns 1 to 4. Because of it the first label lands
                    // on row 3, which is the row packDataPeriod starts at.
                    this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Accommodation");
                    this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(201, 223, 236));
                    ++this.mRow;
                }
                // Filled in the order today, month, year, so dataSets[0], [1] and [2] match sheet
                // columns 2, 3 and 4 everywhere below.
                List<DataSet> dataSets = new List<DataSet>();
                // packDataPeriod divides the monthly budgets by this. DateTime.DaysInMonth returns
                // 28 to 31, so the divisor is never zero.
                int daysInMonth = DateTime.DaysInMonth(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month);
                if (Devices.MayExecuteApp(2))
                {
                    // Parameters for the today call. Both recon IDs are the selected one, so the
                    // stored procedure covers exactly one day end.
                    List<DBParam> intParams = new List<DBParam>();
                    intParams.Add(new DBParam()
                    {
                        Name = "@IncludeTax",
                        DBType = DbType.Boolean,
                        Value = (object)vatIncl
                    });
                    intParams.Add(new DBParam()
                    {
                        Name = "@PreviousDayEndID",
                        DBType = DbType.Int32,
                        Value = (object)selectedDayEnd.ReconID
                    });
                    intParams.Add(new DBParam()
                    {
                        Name = "@SelectedDayEndID",
                        DBType = DbType.Int32,
                        Value = (object)selectedDayEnd.ReconID
                    });
                    // Both date parameters get the selected close date for the today call.
                    intParams.Add(new DBParam()
                    {
                        Name = "@SelectedDayEndDate",
                        DBType = DbType.DateTime,
                        Value = (object)selectedDayEnd.CloseDate
                    });
                    intParams.Add(new DBParam()
                    {
                        Name = "@PreviousDayEndDate",
                        DBType = DbType.DateTime,
                        Value = (object)selectedDayEnd.CloseDate
                    });
                    // The DailyRevenue result sets are read by position further down. Table 0 row
                    // 0 holds the accommodation, hourly, conference, cancellation and debtor
                    // figures, table 1 the levy totals, table 2 the meal category totals and table
                    // 3 the revenue centre totals.
                    dataSets.Add(HelperClass.GetDataSetStoredProcedure2("DailyRevenue", intParams));
                    intParams.Clear();
                    // @StartDate is the first of the selected month at midnight. The query below
                    // returns the earliest day end dated on or after it, which opens the
                    // month-to-date range.
                    intParams.Add(new DBParam()
                    {
                        Name = "@StartDate",
                        DBType = DbType.DateTime,
                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                    });
                    DataTable monthStartRecon = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", intParams));
                    // Falls back to the selected ID when no day end is dated in the month, which
                    // shrinks the month range to the selected day end alone.
                    int monthStartReconID = selectedDayEnd.ReconID;
                    if (monthStartRecon.Rows.Count > 0)
                        monthStartReconID = Convert.ToInt32(monthStartRecon.Rows[0].ItemArray[0]);
                    intParams.Clear();
                    intParams.Add(new DBParam()
                    {
                        Name = "@IncludeTax",
                        DBType = DbType.Boolean,
                        Value = (object)vatIncl
                    });
                    // The month range runs from the month's first day end to the selected one,
                    // both ends included. For example, a month that started at ID 31 with 45
                    // selected gives 31 to 45.
                    intParams.Add(new DBParam()
                    {
                        Name = "@PreviousDayEndID",
                        DBType = DbType.Int32,
                        Value = monthStartReconID
                    });
                    intParams.Add(new DBParam()
                    {
                        Name = "@SelectedDayEndID",
                        DBType = DbType.Int32,
                        Value = (object)selectedDayEnd.ReconID
                    });
                    intParams.Add(new DBParam()
                    {
                        Name = "@SelectedDayEndDate",
                        DBType = DbType.DateTime,
                        Value = (object)selectedDayEnd.CloseDate
                    });
                    // The previous date for the month call is the first of the month rather than a
                    // day-end close time.
                    intParams.Add(new DBParam()
                    {
                        Name = "@PreviousDayEndDate",
                        DBType = DbType.DateTime,
                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                    });
                    dataSets.Add(HelperClass.GetDataSetStoredProcedure2("DailyRevenue", intParams));
                    intParams.Clear();
                    // Same lookup, this time from the first of January, for the year-to-date
                    // range.
                    intParams.Add(new DBParam()
                    {
                        Name = "@StartDate",
                        DBType = DbType.DateTime,
                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, 1, 1)
                    });
                    DataTable yearStartRecon = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", intParams));
                    // Same fallback: if no day end is dated since the first of January, the year
                    // range equals the selected day end alone.
                    int yearStartReconID = selectedDayEnd.ReconID;
                    if (yearStartRecon.Rows.Count > 0)
                        yearStartReconID = Convert.ToInt32(yearStartRecon.Rows[0].ItemArray[0]);
                    intParams.Clear();
                    intParams.Add(new DBParam()
                    {
                        Name = "@IncludeTax",
                        DBType = DbType.Boolean,
                        Value = (object)vatIncl
                    });
                    intParams.Add(new DBParam()
                    {
                        Name = "@PreviousDayEndID",
                        DBType = DbType.Int32,
                        Value = yearStartReconID
                    });
                    intParams.Add(new DBParam()
                    {
                        Name = "@SelectedDayEndID",
                        DBType = DbType.Int32,
                        Value = (object)selectedDayEnd.ReconID
                    });
                    intParams.Add(new DBParam()
                    {
                        Name = "@SelectedDayEndDate",
                        DBType = DbType.DateTime,
                        Value = (object)selectedDayEnd.CloseDate
                    });
                    intParams.Add(new DBParam()
                    {
                        Name = "@PreviousDayEndDate",
                        DBType = DbType.DateTime,
                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, 1, 1)
                    });
                    // Third result set, for column 4.
                    dataSets.Add(HelperClass.GetDataSetStoredProcedure2("DailyRevenue", intParams));
                    // Running totals per column for other accommodation revenue, other debtor
                    // revenue and levies. They fill the total rows here and are handed to
                    // packDataPeriod for the grand totals.
                    decimal totalOtherAccomToday = 0;
                    decimal totalOtherAccomMonth = 0;
                    decimal totalOtherAccomYear = 0;
                    decimal totalDebtorToday = 0;
                    decimal totalDebtorMonth = 0;
                    decimal totalDebtorYear = 0;
                    decimal totalLevyToday = 0;
                    decimal totalLevyMonth = 0;
                    decimal totalLevyYear = 0;
                    if (dataSets != null && dataSets.Count > 0)
                    {
                        // Labels for the accommodation statistics go in column 1, one per row.
                        // packDataPeriod later fills columns 2 to 4 from row 3 in the same order,
                        // so any row added here needs a matching step there under the same
                        // condition.
                        this.mCol = 1;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Days");
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Accom Revenue");
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Accom Budget");
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Accom Variance");
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total Rooms");
                        ++this.mRow;
                        // Shown only with IncludeGhost. packDataPeriod reads column 5 under the
                        // same flag.
                        if (pDailyRevenueDetails.IncludeGhost)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Ghost/House Rooms");
                            ++this.mRow;
                        }
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Out of Service Rooms");
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Accom Rooms Available To Sell");
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Accom Rooms Sold");
                        ++this.mRow;
                        // Same pairing for complimentary rooms and column 9.
                        if (pDailyRevenueDetails.IncludeComp)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Complimentary Rooms Sold");
                            ++this.mRow;
                        }
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Occupancy %");
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Unsold Accom Rooms");
                        ++this.mRow;
                        // These two rows need both a conference product type and permission 128.
                        // packDataPeriod tests the same two conditions before it writes columns 12
                        // and 13.
                        if (hasConference && Devices.MayExecuteApp(128))
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Accom Rooms not Linked to Conference");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Accom Rooms Linked to Conference");
                            ++this.mRow;
                        }
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"RevPAR");
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Guests");
                        ++this.mRow;
                        // Paired with column 16 in packDataPeriod.
                        if (pDailyRevenueDetails.IncludeComp)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Complimentary Guests");
                            ++this.mRow;
                        }
                        // Paired with column 17 in packDataPeriod.
                        if (pDailyRevenueDetails.IncludeGhost)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Ghost/House Guests");
                            ++this.mRow;
                        }
                        // Last statistic row; its value comes from column 18.
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Average Daily Rate");
                        ++this.mRow;
                        // Banner for other accommodation revenue. The rows under it get their
                        // values in this method, not in packDataPeriod.
                        this.mExcelView.setCellFontBold(this.mRow, this.mCol);
                        this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Other Accom Revenue");
                        this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(201, 223, 236));
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Cancellation Fee's");
                        // Column 19 of each period's first row is the cancellation fee, and it
                        // counts toward that period's other accommodation total. Rows[0] on an
                        // empty table throws, so the stored procedure has to return at least one
                        // row in table 0.
                        decimal cancellationFeesToday = Utils.SQLObjectGetDecimal(dataSets[0].Tables[0].Rows[0][19]);
                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 2, cancellationFeesToday);
                        totalOtherAccomToday += cancellationFeesToday;
                        decimal cancellationFeesMonth = Utils.SQLObjectGetDecimal(dataSets[1].Tables[0].Rows[0][19]);
                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 3, cancellationFeesMonth);
                        totalOtherAccomMonth += cancellationFeesMonth;
                        decimal cancellationFeesYear = Utils.SQLObjectGetDecimal(dataSets[2].Tables[0].Rows[0][19]);
                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 4, cancellationFeesYear);
                        totalOtherAccomYear += cancellationFeesYear;
                        ++this.mRow;
                        // Union of the GL codes seen in the day, month and year windows. A code
                        // with month or year revenue but none today still gets a row.
                        List<DailyRevenueVSBudget.GlCodes> glCodesVsMealCategory = this.getAllGLCodes(pDailyRevenueDetails.ReconID);
                        // startRow is the row the current GL code writes to. Each of the three
                        // period passes rewinds to it, so the today, month and year values end up
                        // side by side.
                        int startRow = this.mRow;
                        decimal revenue = 0;
                        decimal reversals = 0;
                        foreach (DailyRevenueVSBudget.GlCodes glCodes in glCodesVsMealCategory)
                        {
                            // Reset for each code. After the three passes these hold the values
                            // from the year-to-date pass, and the removal test further down reads
                            // them.
                            revenue = 0;
                            reversals = 0;
                            // Codes that are null or empty are skipped and get no row.
                            if (glCodes.GlCode != "" && glCodes.GlCode != null)
                            {
                                bool hasGlCodeRow = false;
                                // index 0, 1 and 2 stand for today, month to date and year to
                                // date, and write to columns 2, 3 and 4.
                                for (int index = 0; index < 3; ++index)
                                {
                                    this.mRow = startRow;
                                    switch (index)
                                    {
                                        case 0:
                                            this.mCol = 2;
                                            break;
                                        case 1:
                                            this.mCol = 3;
                                            break;
                                        case 2:
                                            this.mCol = 4;
                                            break;
                                    }
                                    List<DBParam> dbParamList = new List<DBParam>();
                                    switch (index)
                                    {
                                        // Today: a range of one day end, with the selected ID at
                                        // both ends.
                                        case 0:
                                            dbParamList.Clear();
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@IncludeTax",
                                                DBType = DbType.Boolean,
                                                Value = (object)vatIncl
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@PreviousDayEndID",
                                                DBType = DbType.Int32,
                                                Value = (object)selectedDayEnd.ReconID
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@SelectedDayEndID",
                                                DBType = DbType.Int32,
                                                Value = (object)selectedDayEnd.ReconID
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@GlCode",
                                                DBType = DbType.String,
                                                Value = (object)glCodes.GlCode
                                            });
                                            break;
                                        // Month: looks up the month's first day end, falling back
                                        // to the selected ID, then ranges from it to the selected
                                        // one.
                                        case 1:
                                            dbParamList.Clear();
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@IncludeTax",
                                                DBType = DbType.Boolean,
                                                Value = (object)vatIncl
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@StartDate",
                                                DBType = DbType.DateTime,
                                                Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                                            });
                                            DataTable glMonthStartRecon = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", dbParamList));
                                            int glMonthStartReconID = selectedDayEnd.ReconID;
                                            if (glMonthStartRecon.Rows.Count > 0)
                                                glMonthStartReconID = Convert.ToInt32(glMonthStartRecon.Rows[0].ItemArray[0]);
                                            dbParamList.Clear();
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@IncludeTax",
                                                DBType = DbType.Boolean,
                                                Value = (object)vatIncl
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@PreviousDayEndID",
                                                DBType = DbType.Int32,
                                                Value = glMonthStartReconID
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@SelectedDayEndID",
                                                DBType = DbType.Int32,
                                                Value = (object)selectedDayEnd.ReconID
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@GlCode",
                                                DBType = DbType.String,
                                                Value = (object)glCodes.GlCode
                                            });
                                            break;
                                        // Year: the same pattern, starting from the first day end
                                        // of the year.
                                        case 2:
                                            dbParamList.Clear();
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@IncludeTax",
                                                DBType = DbType.Boolean,
                                                Value = (object)vatIncl
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@StartDate",
                                                DBType = DbType.DateTime,
                                                Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, 1, 1)
                                            });
                                            DataTable glYearStartRecon = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", dbParamList));
                                            int glYearStartReconID = selectedDayEnd.ReconID;
                                            if (glYearStartRecon.Rows.Count > 0)
                                                glYearStartReconID = Convert.ToInt32(glYearStartRecon.Rows[0].ItemArray[0]);
                                            dbParamList.Clear();
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@IncludeTax",
                                                DBType = DbType.Boolean,
                                                Value = (object)vatIncl
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@PreviousDayEndID",
                                                DBType = DbType.Int32,
                                                Value = glYearStartReconID
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@SelectedDayEndID",
                                                DBType = DbType.Int32,
                                                Value = (object)selectedDayEnd.ReconID
                                            });
                                            dbParamList.Add(new DBParam()
                                            {
                                                Name = "@GlCode",
                                                DBType = DbType.String,
                                                Value = (object)glCodes.GlCode
                                            });
                                            break;
                                    }
                                    // Returns one row with two values: revenue posted in the recon
                                    // range, and the negated sum of transactions reversed in that
                                    // range. Both sums keep only 'Acc' terminal transactions for
                                    // products mapped to this GL code with no POS revenue link,
                                    // with ProductTypeType 1, no payment or expense type, and a
                                    // reservation or no account; product ID 3 is excluded. With
                                    // @IncludeTax 0, Tax1 is taken off each amount. For example,
                                    // 500 posted and 100 reversed give 500 and -100, so the cell
                                    // shows 400.
                                    DataTable glRevenue = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(" SELECT (SELECT SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS Revenue from SdTransactions T (NOLOCK) INNER JOIN GarletorProducts (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID ='Acc' AND T.ProductID IN (SELECT G.ProductID FROM GarletorGLCodes G WHERE G.GLAccount = @GlCode AND G.PosRevenueID IS NULL) AND T.SalesReconID >= @PreviousDayEndID AND T.SalesReconID <= @SelectedDayEndID AND T.SalesReconID > 0 AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ProductID <> " + 3.ToString() + " AND ((T.ReservationID IS NOT NULL) OR (T.AccountID IS NULL)) AND GarletorProductTypes.ProductTypeType=" + 1.ToString() + ")" + " ,(SELECT (SELECT (SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) * -1) AS Revenue from SdTransactions T (NOLOCK) INNER JOIN GarletorProducts (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID ='Acc' AND T.ProductID IN (SELECT G.ProductID FROM GarletorGLCodes G WHERE G.GLAccount = @GlCode AND G.PosRevenueID IS NULL) AND T.Reversed_SalesReconID >= @PreviousDayEndID AND T.Reversed_SalesReconID <= @SelectedDayEndID AND T.Reversed_SalesReconID > 0 AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ProductID <> " + 3.ToString() + " AND ((T.ReservationID IS NOT NULL) OR (T.AccountID IS NULL)) AND GarletorProductTypes.ProductTypeType=" + 1.ToString() + "))", dbParamList));
                                    if (glRevenue.Rows.Count > 0)
                                    {
                                        foreach (DataRow revenueRow in glRevenue.Rows)
                                        {
                                            revenue = Utils.SQLObjectGetDecimal(revenueRow[0]);
                                            reversals = Utils.SQLObjectGetDecimal(revenueRow[1]);
                                            // The label is written only on the today pass, so each
                                            // code gets it once.
                                            if (this.mCol == 2)
                                            {
                                                hasGlCodeRow = true;
                                                this.mExcelView.setCellValue(this.mRow, 1, (object)(glCodes.GlCode + " / " + glCodes.GLAccountDescription));
                                            }
                                            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                                            // mRow moves down for each result row. Because the
                                            // query returns a single row, the next pass rewinds to
                                            // startRow anyway.
                                            this.mExcelView.setCellValue(this.mRow++, this.mCol, revenue + reversals);
                                            // Each pass adds its value to the total of the column
                                            // it writes.
                                            if (this.mCol == 2)
                                                totalOtherAccomToday += revenue + reversals;
                                            else if (this.mCol == 3)
                                                totalOtherAccomMonth += revenue + reversals;
                                            else if (this.mCol == 4)
                                                totalOtherAccomYear += revenue + reversals;
                                        }
                                    }
                                }
                                // Removes the row when the year pass found no positive revenue and
                                // no positive reversal figure. The cursor steps back onto the row
                                // and deletes it, and startRow stays put, so the next code reuses
                                // that row. The amounts already added to the running totals are
                                // kept. When the row is kept, startRow moves down one so the next
                                // code writes below it.
                                if (hasGlCodeRow && revenue <= 0 && reversals <= 0)
                                {
                                    --this.mRow;
                                    this.mExcelView.DeleteRow(this.mRow);
                                }
                                else
                                    ++startRow;
                            }
                        }
                        // After the GL loop, mRow already equals startRow whether the last row was
                        // kept or removed, so this just anchors the unspecified row.
                        startRow = this.mRow;
                        revenue = 0;
                        reversals = 0;
                        // Same three-pass layout for accommodation revenue whose product has no GL
                        // account mapping.
                        for (int index = 0; index < 3; ++index)
                        {
                            this.mRow = startRow;
                            switch (index)
                            {
                                case 0:
                                    this.mCol = 2;
                                    break;
                                case 1:
                                    this.mCol = 3;
                                    break;
                                case 2:
                                    this.mCol = 4;
                                    break;
                            }
                            // Mirror of the per-code query using NOT IN. It keeps accommodation
                            // transactions whose product has no mapping row with a GL account and
                            // no POS revenue link, so it needs no @GlCode parameter.
                            string unspecifiedGlCodeQuery = " SELECT (SELECT SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS Revenue from SdTransactions T (NOLOCK) INNER JOIN GarletorProducts (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID = 'Acc' AND T.ProductID NOT IN (SELECT G.ProductID FROM GarletorGLCodes G WHERE G.GLAccount IS NOT NULL AND G.PosRevenueID IS NULL) AND T.SalesReconID >= @PreviousDayEndID AND T.SalesReconID <= @SelectedDayEndID AND T.SalesReconID > 0 AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ProductID <> " + 3.ToString() + " AND ((T.ReservationID IS NOT NULL) OR (T.AccountID IS NULL)) AND GarletorProductTypes.ProductTypeType=" + 1.ToString() + ")" + " ,(SELECT (SELECT (SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) * -1) AS Revenue from SdTransactions T (NOLOCK) INNER JOIN GarletorProducts (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID = 'Acc' AND T.ProductID NOT IN (SELECT G.ProductID FROM GarletorGLCodes G WHERE G.GLAccount IS NOT NULL AND G.PosRevenueID IS NULL) AND T.Reversed_SalesReconID >= @PreviousDayEndID AND T.Reversed_SalesReconID <= @SelectedDayEndID AND T.Reversed_SalesReconID > 0 AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ProductID <> " + 3.ToString() + " AND ((T.ReservationID IS NOT NULL) OR (T.AccountID IS NULL)) AND GarletorProductTypes.ProductTypeType=" + 1.ToString() + "))";
                            List<DBParam> dbParamList = new List<DBParam>();
                            switch (index)
                            {
                                // Today: one day end, as in the per-code query.
                                case 0:
                                    dbParamList.Clear();
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@IncludeTax",
                                        DBType = DbType.Boolean,
                                        Value = (object)vatIncl
                                    });
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@PreviousDayEndID",
                                        DBType = DbType.Int32,
                                        Value = (object)selectedDayEnd.ReconID
                                    });
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@SelectedDayEndID",
                                        DBType = DbType.Int32,
                                        Value = (object)selectedDayEnd.ReconID
                                    });
                                    break;
                                // Month start lookup, falling back to the selected ID when the
                                // month has no day end yet.
                                case 1:
                                    dbParamList.Clear();
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@StartDate",
                                        DBType = DbType.DateTime,
                                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                                    });
                                    DataTable glMonthStartRecon = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", dbParamList));
                                    int glMonthStartReconID = selectedDayEnd.ReconID;
                                    if (glMonthStartRecon.Rows.Count > 0)
                                        glMonthStartReconID = Convert.ToInt32(glMonthStartRecon.Rows[0].ItemArray[0]);
                                    dbParamList.Clear();
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@IncludeTax",
                                        DBType = DbType.Boolean,
                                        Value = (object)vatIncl
                                    });
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@PreviousDayEndID",
                                        DBType = DbType.Int32,
                                        Value = glMonthStartReconID
                                    });
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@SelectedDayEndID",
                                        DBType = DbType.Int32,
                                        Value = (object)selectedDayEnd.ReconID
                                    });
                                    break;
                                // Year start lookup, with the same fallback.
                                case 2:
                                    dbParamList.Clear();
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@StartDate",
                                        DBType = DbType.DateTime,
                                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, 1, 1)
                                    });
                                    DataTable glYearStartRecon = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", dbParamList));
                                    int glYearStartReconID = selectedDayEnd.ReconID;
                                    if (glYearStartRecon.Rows.Count > 0)
                                        glYearStartReconID = Convert.ToInt32(glYearStartRecon.Rows[0].ItemArray[0]);
                                    dbParamList.Clear();
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@IncludeTax",
                                        DBType = DbType.Boolean,
                                        Value = (object)vatIncl
                                    });
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@PreviousDayEndID",
                                        DBType = DbType.Int32,
                                        Value = glYearStartReconID
                                    });
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@SelectedDayEndID",
                                        DBType = DbType.Int32,
                                        Value = (object)selectedDayEnd.ReconID
                                    });
                                    break;
                            }
                            // Unlike the GL code rows, this row is kept even when all three values
                            // are zero.
                            DataTable unspecifiedGlRevenue = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(unspecifiedGlCodeQuery, dbParamList));
                            if (unspecifiedGlRevenue.Rows.Count > 0)
                            {
                                foreach (DataRow revenueRow in unspecifiedGlRevenue.Rows)
                                {
                                    revenue = Utils.SQLObjectGetDecimal(revenueRow[0]);
                                    reversals = Utils.SQLObjectGetDecimal(revenueRow[1]);
                                    // Label written on the today pass only.
                                    if (this.mCol == 2)
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)"< Unspecified GL Code Accom >");
                                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow++, this.mCol, revenue + reversals);
                                    if (this.mCol == 2)
                                        totalOtherAccomToday += revenue + reversals;
                                    else if (this.mCol == 3)
                                        totalOtherAccomMonth += revenue + reversals;
                                    else if (this.mCol == 4)
                                        totalOtherAccomYear += revenue + reversals;
                                }
                            }
                        }
                        // Total Other Accom Revenue for each column: cancellation fees, plus every
                        // GL code row written above (including removed ones), plus the unspecified
                        // row.
                        this.mCol = 1;
                        this.mExcelView.setRowFontBold(this.mRow);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total Other Accom Revenue");
                        this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 2, totalOtherAccomToday);
                        this.mExcelView.setCellColor(this.mRow, 2, Color.FromArgb(207, 236, 236));
                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 3, totalOtherAccomMonth);
                        this.mExcelView.setCellColor(this.mRow, 3, Color.FromArgb(207, 236, 236));
                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 4, totalOtherAccomYear);
                        this.mExcelView.setCellColor(this.mRow, 4, Color.FromArgb(207, 236, 236));
                        ++this.mRow;
                        // Remembered so that packDataPeriod can later write accommodation revenue
                        // plus other accommodation revenue into this row. Only the label is set
                        // now.
                        int totalAccomRow = this.mRow;
                        this.mExcelView.setRowFontBold(this.mRow);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total Accom Revenue");
                        this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                        ++this.mRow;
                        // Hourly section: a banner plus six labelled rows. packDataPeriod steps
                        // over the banner with one increment and fills the next six rows from
                        // columns 20 to 25, so the row count here has to match.
                        if (pDailyRevenueDetails.IncludeHourly)
                        {
                            this.mExcelView.setCellFontBold(this.mRow, this.mCol);
                            this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Hourly Accommodation");
                            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(201, 223, 236));
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Hourly Accom Revenue");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Hourly Rooms");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Hourly Reservations");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Hourly Guests");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Other Hourly Revenue");
                            ++this.mRow;
                            this.mExcelView.setRowFontBold(this.mRow);
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total Hourly Revenue");
                            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                            ++this.mRow;
                        }
                        // Conference section: a banner plus seven rows. packDataPeriod fills them
                        // from columns 26 to 30, with the budget and variance rows worked out in
                        // between. This section tests hasConference only, not permission 128.
                        if (hasConference)
                        {
                            this.mExcelView.setCellFontBold(this.mRow, this.mCol);
                            this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Conference");
                            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(201, 223, 236));
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Venue Hire");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Conf Budget");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Conf Variance");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total Conference Delegates");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Average Room Hire per Delegate");
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Other Conf Revenue");
                            ++this.mRow;
                            this.mExcelView.setRowFontBold(this.mRow);
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total Conf Revenue");
                            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                            ++this.mRow;
                        }
                        // Start of the covers section. This method fills it completely;
                        // packDataPeriod does not touch it.
                        this.mExcelView.setCellFontBold(this.mRow, 1);
                        this.mExcelView.mergeAndAlign(this.mRow, 1, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                        this.mExcelView.setCellValue(this.mRow, 1, (object)"Covers");
                        this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(201, 223, 236));
                        ++this.mRow;
                        // Each query sums Covers over closed POS tabs that have at least one
                        // transaction in the recon range with meal category time 1, 2 or 3.
                        // Because of the IN test, a tab with several matching transactions is
                        // counted once. The three are run as one batch, giving three result tables
                        // in breakfast, lunch, dinner order.
                        string breakfastCoversQuery = " SELECT SUM(PT.Covers) FROM SdPosTabs PT WHERE PT.PosTabID IN (SELECT T.PosTabID FROM  SdTransactions T WHERE PT.Closed  = " + DatabaseHandler.SQLBoolean(true) + " AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0)  AND T.MealCategoryTimeID IS NOT NULL AND T.MealCategoryTimeID = " + 1.ToString() + ");";
                        string lunchCoversQuery = " SELECT SUM(PT.Covers) FROM SdPosTabs PT WHERE PT.PosTabID IN (SELECT T.PosTabID FROM  SdTransactions T WHERE PT.Closed  = " + DatabaseHandler.SQLBoolean(true) + " AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0)  AND T.MealCategoryTimeID IS NOT NULL AND T.MealCategoryTimeID = " + 2.ToString() + ");";
                        string dinnerCoversQuery = " SELECT SUM(PT.Covers) FROM SdPosTabs PT WHERE PT.PosTabID IN (SELECT T.PosTabID FROM  SdTransactions T WHERE PT.Closed  = " + DatabaseHandler.SQLBoolean(true) + " AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0)  AND T.MealCategoryTimeID IS NOT NULL AND T.MealCategoryTimeID = " + 3.ToString() + ");";
                        // Cover counts per meal and period. A value stays 0 when its result table
                        // has no rows.
                        decimal dinnerCoversMonth = 0;
                        decimal dinnerCoversToday = 0;
                        decimal breakfastCoversYear = 0;
                        decimal breakfastCoversMonth = 0;
                        decimal breakfastCoversToday = 0;
                        decimal lunchCoversYear = 0;
                        decimal lunchCoversMonth = 0;
                        decimal lunchCoversToday = 0;
                        decimal dinnerCoversYear = 0;
                        List<DataSet> dataSetList = new List<DataSet>();
                        List<DBParam> coverParams = new List<DBParam>();
                        // Today's covers use the selected ID at both ends of the range.
                        coverParams.Add(new DBParam()
                        {
                            Name = "@PreviousDayEndID",
                            DBType = DbType.Int32,
                            Value = (object)selectedDayEnd.ReconID
                        });
                        coverParams.Add(new DBParam()
                        {
                            Name = "@SelectedDayEndID",
                            DBType = DbType.Int32,
                            Value = (object)selectedDayEnd.ReconID
                        });
                        coverParams.Add(new DBParam()
                        {
                            Name = "@SelectedDayEndDate",
                            DBType = DbType.DateTime,
                            Value = (object)selectedDayEnd.CloseDate
                        });
                        coverParams.Add(new DBParam()
                        {
                            Name = "@PreviousDayEndDate",
                            DBType = DbType.DateTime,
                            Value = (object)previousDayEnd.CloseDate
                        });
                        DailyRevenueVSBudget.getSQLParamString(coverParams);
                        // One round trip returns the three meal tables for today.
                        DataSet coversToday = HelperClass.GetDataSet2(breakfastCoversQuery + lunchCoversQuery + dinnerCoversQuery, coverParams);
                        dataSetList.Add(coversToday);
                        coverParams.Clear();
                        // Month-to-date covers start at the first day end dated in the month, or
                        // at the selected one when there is none.
                        coverParams.Add(new DBParam()
                        {
                            Name = "@StartDate",
                            DBType = DbType.DateTime,
                            Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                        });
                        DataTable coversMonthStartRecon = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", coverParams));
                        int coversMonthStartReconID = selectedDayEnd.ReconID;
                        if (coversMonthStartRecon.Rows.Count > 0)
                            coversMonthStartReconID = Convert.ToInt32(coversMonthStartRecon.Rows[0].ItemArray[0]);
                        coverParams.Clear();
                        coverParams.Add(new DBParam()
                        {
                            Name = "@PreviousDayEndID",
                            DBType = DbType.Int32,
                            Value = coversMonthStartReconID
                        });
                        coverParams.Add(new DBParam()
                        {
                            Name = "@SelectedDayEndID",
                            DBType = DbType.Int32,
                            Value = (object)selectedDayEnd.ReconID
                        });
                        coverParams.Add(new DBParam()
                        {
                            Name = "@SelectedDayEndDate",
                            DBType = DbType.DateTime,
                            Value = (object)selectedDayEnd.CloseDate
                        });
                        coverParams.Add(new DBParam()
                        {
                            Name = "@PreviousDayEndDate",
                            DBType = DbType.DateTime,
                            Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                        });
                        DailyRevenueVSBudget.getSQLParamString(coverParams);
                        DataSet coversMonth = HelperClass.GetDataSet2(breakfastCoversQuery + lunchCoversQuery + dinnerCoversQuery, coverParams);
                        dataSetList.Add(coversMonth);
                        coverParams.Clear();
                        // Year-to-date covers start at the first day end dated on or after the
                        // first of January.
                        coverParams.Add(new DBParam()
                        {
                            Name = "@StartDate",
                            DBType = DbType.DateTime,
                            Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, 1, 1)
                        });
                        DataTable coversYearStartRecon = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", coverParams));
                        int coversYearStartReconID = selectedDayEnd.ReconID;
                        if (coversYearStartRecon.Rows.Count > 0)
                            coversYearStartReconID = Convert.ToInt32(coversYearStartRecon.Rows[0].ItemArray[0]);
                        coverParams.Clear();
                        coverParams.Add(new DBParam()
                        {
                            Name = "@PreviousDayEndID",
                            DBType = DbType.Int32,
                            Value = coversYearStartReconID
                        });
                        coverParams.Add(new DBParam()
                        {
                            Name = "@SelectedDayEndID",
                            DBType = DbType.Int32,
                            Value = (object)selectedDayEnd.ReconID
                        });
                        coverParams.Add(new DBParam()
                        {
                            Name = "@SelectedDayEndDate",
                            DBType = DbType.DateTime,
                            Value = (object)selectedDayEnd.CloseDate
                        });
                        coverParams.Add(new DBParam()
                        {
                            Name = "@PreviousDayEndDate",
                            DBType = DbType.DateTime,
                            Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, 1, 1)
                        });
                        DailyRevenueVSBudget.getSQLParamString(coverParams);
                        DataSet coversYear = HelperClass.GetDataSet2(breakfastCoversQuery + lunchCoversQuery + dinnerCoversQuery, coverParams);
                        dataSetList.Add(coversYear);
                        if (dataSetList != null)
                        {
                            // periodIndex picks the column (0 today, 1 month, 2 year) and
                            // tableIndex the meal (0 breakfast, 1 lunch, 2 dinner). Any extra
                            // table or period falls through the switches unread.
                            for (int periodIndex = 0; periodIndex < dataSetList.Count; ++periodIndex)
                            {
                                for (int tableIndex = 0; tableIndex < dataSetList[periodIndex].Tables.Count; ++tableIndex)
                                {
                                    foreach (DataRow row in dataSetList[periodIndex].Tables[tableIndex].Rows)
                                    {
                                        switch (periodIndex)
                                        {
                                            case 0:
                                                switch (tableIndex)
                                                {
                                                    case 0:
                                                        breakfastCoversToday = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 1:
                                                        lunchCoversToday = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 2:
                                                        dinnerCoversToday = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                }
                                                break;
                                            case 1:
                                                switch (tableIndex)
                                                {
                                                    case 0:
                                                        breakfastCoversMonth = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 1:
                                                        lunchCoversMonth = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 2:
                                                        dinnerCoversMonth = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                }
                                                break;
                                            case 2:
                                                switch (tableIndex)
                                                {
                                                    case 0:
                                                        breakfastCoversYear = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 1:
                                                        lunchCoversYear = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 2:
                                                        dinnerCoversYear = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                            // Covers are counts, so these cells get no currency format.
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Breakfast Covers");
                            this.mExcelView.setCellValue(this.mRow, 2, breakfastCoversToday);
                            this.mExcelView.setCellValue(this.mRow, 3, breakfastCoversMonth);
                            this.mExcelView.setCellValue(this.mRow, 4, breakfastCoversYear);
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Lunch Covers");
                            this.mExcelView.setCellValue(this.mRow, 2, lunchCoversToday);
                            this.mExcelView.setCellValue(this.mRow, 3, lunchCoversMonth);
                            this.mExcelView.setCellValue(this.mRow, 4, lunchCoversYear);
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Dinner Covers");
                            this.mExcelView.setCellValue(this.mRow, 2, dinnerCoversToday);
                            this.mExcelView.setCellValue(this.mRow, 3, dinnerCoversMonth);
                            this.mExcelView.setCellValue(this.mRow, 4, dinnerCoversYear);
                            ++this.mRow;
                            // Running POS product totals per column. They are built from whichever
                            // breakdown is chosen below and passed to packDataPeriod as
                            // TotalPOSProd.
                            decimal totalPOSProdToday = 0;
                            decimal totalPOSProdMonth = 0;
                            decimal totalPOSProdYear = 0;
                            // With SplitGL, POS revenue is grouped by GL code and then meal;
                            // otherwise by revenue centre and then GL code.
                            if (pDailyRevenueDetails.SplitGL)
                            {
                                // One entry for each meal category and GL code pair, holding the
                                // today, month and year totals in GlTotalCol2, 3 and 4.
                                List<DailyRevenueVSBudget.MealCategory> mealCategoryList = new List<DailyRevenueVSBudget.MealCategory>();
                                // Table 2 rows carry meal category ID, GL code and amount. A
                                // missing GL code is shown as '< Unspecified GL Code >'.
                                foreach (DataRow todayRow in dataSets[0].Tables[2].Rows)
                                {
                                    DailyRevenueVSBudget.MealCategory mealCategory = new DailyRevenueVSBudget.MealCategory();
                                    mealCategory.MealCatID = Utils.SQLObjectGetId(todayRow[0]);
                                    mealCategory.GlCode = Utils.SQLObjectGetString(todayRow[1]);
                                    mealCategory.GlTotalCol2 = Utils.SQLObjectGetDecimal(todayRow[2]);
                                    if (string.IsNullOrEmpty(mealCategory.GlCode))
                                        mealCategory.GlCode = "< Unspecified GL Code >";
                                    // When no entry matches, Find returns a default struct with
                                    // MealCatID 0, which the check below treats as not found.
                                    DailyRevenueVSBudget.MealCategory existingMealCategory = mealCategoryList.Find(RC =>
                                    {
                                        if (RC.MealCatID == mealCategory.MealCatID)
                                            return RC.GlCode == mealCategory.GlCode;
                                        return false;
                                    }
                                    );
                                    // Entries with MealCatID 0 or below never pass this check and
                                    // are appended as new entries. The sums further down add every
                                    // entry with the same GL code and ID, so their amounts are
                                    // still combined in the output.
                                    if (existingMealCategory.MealCatID <= 0)
                                    {
                                        mealCategoryList.Add(mealCategory);
                                    }
                                    else
                                    {
                                        // MealCategory is a struct, so existingMealCategory is a
                                        // copy. The code finds its position by value equality,
                                        // adds to the copy and puts it back at the same index. For
                                        // example, today rows (1, '4000', 100) and (1, '4000', 20)
                                        // end as one entry with GlTotalCol2 of 120.
                                        int index = mealCategoryList.IndexOf(existingMealCategory);
                                        existingMealCategory.GlTotalCol2 += mealCategory.GlTotalCol2;
                                        mealCategoryList.RemoveAt(index);
                                        mealCategoryList.Insert(index, existingMealCategory);
                                    }
                                }
                                // Month rows merge into the same list. A pair already seen today
                                // gets its GlTotalCol3 filled, and a pair first seen in the month
                                // starts with a zero today value.
                                foreach (DataRow monthRow in dataSets[1].Tables[2].Rows)
                                {
                                    DailyRevenueVSBudget.MealCategory mealCategory = new DailyRevenueVSBudget.MealCategory();
                                    mealCategory.MealCatID = Utils.SQLObjectGetId(monthRow[0]);
                                    mealCategory.GlCode = Utils.SQLObjectGetString(monthRow[1]);
                                    mealCategory.GlTotalCol3 = Utils.SQLObjectGetDecimal(monthRow[2]);
                                    if (string.IsNullOrEmpty(mealCategory.GlCode))
                                        mealCategory.GlCode = "< Unspecified GL Code >";
                                    DailyRevenueVSBudget.MealCategory existingMealCategory = mealCategoryList.Find(RC =>
                                    {
                                        if (RC.MealCatID == mealCategory.MealCatID)
                                            return RC.GlCode == mealCategory.GlCode;
                                        return false;
                                    }
                                    );
                                    if (existingMealCategory.MealCatID <= 0)
                                    {
                                        mealCategoryList.Add(mealCategory);
                                    }
                                    else
                                    {
                                        int index = mealCategoryList.IndexOf(existingMealCategory);
                                        existingMealCategory.GlTotalCol3 += mealCategory.GlTotalCol3;
                                        mealCategoryList.RemoveAt(index);
                                        mealCategoryList.Insert(index, existingMealCategory);
                                    }
                                }
                                // Year rows fill GlTotalCol4 the same way.
                                foreach (DataRow yearRow in dataSets[2].Tables[2].Rows)
                                {
                                    DailyRevenueVSBudget.MealCategory mealCategory = new DailyRevenueVSBudget.MealCategory();
                                    mealCategory.MealCatID = Utils.SQLObjectGetId(yearRow[0]);
                                    mealCategory.GlCode = Utils.SQLObjectGetString(yearRow[1]);
                                    mealCategory.GlTotalCol4 = Utils.SQLObjectGetDecimal(yearRow[2]);
                                    if (string.IsNullOrEmpty(mealCategory.GlCode))
                                        mealCategory.GlCode = "< Unspecified GL Code >";
                                    DailyRevenueVSBudget.MealCategory existingMealCategory = mealCategoryList.Find(RC =>
                                    {
                                        if (RC.MealCatID == mealCategory.MealCatID)
                                            return RC.GlCode == mealCategory.GlCode;
                                        return false;
                                    }
                                    );
                                    if (existingMealCategory.MealCatID <= 0)
                                    {
                                        mealCategoryList.Add(mealCategory);
                                    }
                                    else
                                    {
                                        int index = mealCategoryList.IndexOf(existingMealCategory);
                                        existingMealCategory.GlTotalCol4 += mealCategory.GlTotalCol4;
                                        mealCategoryList.RemoveAt(index);
                                        mealCategoryList.Insert(index, existingMealCategory);
                                    }
                                }
                                // Sorting by GL code puts all meals of one code next to each
                                // other. The unspecified label is sorted among the codes by plain
                                // string order.
                                List<DailyRevenueVSBudget.MealCategory> sortedMealCategories = mealCategoryList.OrderBy(o => o.GlCode).ToList();
                                string currentGlCode = "";
                                foreach (DailyRevenueVSBudget.MealCategory mealCategory in sortedMealCategories)
                                {
                                    // The banner and meal rows are written only for the first
                                    // entry of each GL code. Later entries with that code are
                                    // already covered by the inner sums.
                                    if (currentGlCode != mealCategory.GlCode)
                                    {
                                        currentGlCode = mealCategory.GlCode;
                                        this.mExcelView.setCellFontBold(this.mRow, 1);
                                        this.mExcelView.mergeAndAlign(this.mRow, 1, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)mealCategory.GlCode);
                                        this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(201, 223, 236));
                                        ++this.mRow;
                                        decimal breakfastToday = 0;
                                        decimal breakfastMonth = 0;
                                        decimal breakfastYear = 0;
                                        // Adds up every entry of this GL code with MealCatID 1
                                        // across the whole list, so repeated entries still sum
                                        // together.
                                        foreach (DailyRevenueVSBudget.MealCategory item in sortedMealCategories)
                                        {
                                            if (mealCategory.GlCode == item.GlCode && item.MealCatID == 1)
                                            {
                                                breakfastToday += item.GlTotalCol2;
                                                breakfastMonth += item.GlTotalCol3;
                                                breakfastYear += item.GlTotalCol4;
                                            }
                                        }
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)"Breakfast Revenue");
                                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 2, breakfastToday);
                                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 3, breakfastMonth);
                                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 4, breakfastYear);
                                        totalPOSProdToday += breakfastToday;
                                        totalPOSProdMonth += breakfastMonth;
                                        totalPOSProdYear += breakfastYear;
                                        ++this.mRow;
                                        decimal lunchToday = 0;
                                        decimal lunchMonth = 0;
                                        decimal lunchYear = 0;
                                        foreach (DailyRevenueVSBudget.MealCategory item in sortedMealCategories)
                                        {
                                            if (mealCategory.GlCode == item.GlCode && item.MealCatID == 2)
                                            {
                                                lunchToday += item.GlTotalCol2;
                                                lunchMonth += item.GlTotalCol3;
                                                lunchYear += item.GlTotalCol4;
                                            }
                                        }
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)"Lunch Revenue");
                                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 2, lunchToday);
                                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 3, lunchMonth);
                                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 4, lunchYear);
                                        totalPOSProdToday += lunchToday;
                                        totalPOSProdMonth += lunchMonth;
                                        totalPOSProdYear += lunchYear;
                                        ++this.mRow;
                                        decimal dinnerToday = 0;
                                        decimal dinnerMonth = 0;
                                        decimal dinnerYear = 0;
                                        foreach (DailyRevenueVSBudget.MealCategory item in sortedMealCategories)
                                        {
                                            if (mealCategory.GlCode == item.GlCode && item.MealCatID == 3)
                                            {
                                                dinnerToday += item.GlTotalCol2;
                                                dinnerMonth += item.GlTotalCol3;
                                                dinnerYear += item.GlTotalCol4;
                                            }
                                        }
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)"Dinner Revenue");
                                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 2, dinnerToday);
                                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 3, dinnerMonth);
                                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 4, dinnerYear);
                                        totalPOSProdToday += dinnerToday;
                                        totalPOSProdMonth += dinnerMonth;
                                        totalPOSProdYear += dinnerYear;
                                        ++this.mRow;
                                        // Meal category IDs of 0 or less are reported together as
                                        // unspecified.
                                        decimal unspecifiedToday = 0;
                                        decimal unspecifiedMonth = 0;
                                        decimal unspecifiedYear = 0;
                                        foreach (DailyRevenueVSBudget.MealCategory item in sortedMealCategories)
                                        {
                                            if (mealCategory.GlCode == item.GlCode && item.MealCatID <= 0)
                                            {
                                                unspecifiedToday += item.GlTotalCol2;
                                                unspecifiedMonth += item.GlTotalCol3;
                                                unspecifiedYear += item.GlTotalCol4;
                                            }
                                        }
                                        // Shown only when the three period values do not add up to
                                        // zero; the breakfast, lunch and dinner rows appear even
                                        // when they are empty. Values such as 50, -50 and 0 also
                                        // hide the row, and their amounts are then left out of the
                                        // product totals.
                                        if (unspecifiedToday + unspecifiedMonth + unspecifiedYear != 0)
                                        {
                                            this.mExcelView.setCellValue(this.mRow, 1, (object)"< Unspecified Meal Category >");
                                            this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                            this.mExcelView.setCellValue(this.mRow, 2, unspecifiedToday);
                                            this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                            this.mExcelView.setCellValue(this.mRow, 3, unspecifiedMonth);
                                            this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                            this.mExcelView.setCellValue(this.mRow, 4, unspecifiedYear);
                                            totalPOSProdToday += unspecifiedToday;
                                            totalPOSProdMonth += unspecifiedMonth;
                                            totalPOSProdYear += unspecifiedYear;
                                            ++this.mRow;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // One entry for each revenue centre ID and GL code pair, built
                                // from table 3 rows of ID, name, GL code and amount.
                                List<DailyRevenueVSBudget.RevCentre> revCentreList = new List<DailyRevenueVSBudget.RevCentre>();
                                foreach (DataRow todayRow in dataSets[0].Tables[3].Rows)
                                {
                                    DailyRevenueVSBudget.RevCentre revCentre = new DailyRevenueVSBudget.RevCentre();
                                    revCentre.RCentreID = Utils.SQLObjectGetId(todayRow[0]);
                                    revCentre.RCentre = Utils.SQLObjectGetString(todayRow[1]);
                                    revCentre.GlCode = Utils.SQLObjectGetString(todayRow[2]);
                                    revCentre.GlTotalCol2 = Utils.SQLObjectGetDecimal(todayRow[3]);
                                    // A default struct returned by Find has a null RCentre, which
                                    // the IsNullOrEmpty check treats as not found.
                                    DailyRevenueVSBudget.RevCentre existingRevCentre = revCentreList.Find(RC =>
                                    {
                                        if (RC.RCentreID == revCentre.RCentreID)
                                            return RC.GlCode == revCentre.GlCode;
                                        return false;
                                    }
                                    );
                                    if (string.IsNullOrEmpty(existingRevCentre.RCentre))
                                    {
                                        revCentreList.Add(revCentre);
                                    }
                                    else
                                    {
                                        // Same copy, update and reinsert step as for meal
                                        // categories, needed because RevCentre is a struct.
                                        int index = revCentreList.IndexOf(existingRevCentre);
                                        existingRevCentre.GlTotalCol2 += revCentre.GlTotalCol2;
                                        revCentreList.RemoveAt(index);
                                        revCentreList.Insert(index, existingRevCentre);
                                    }
                                }
                                // Month amounts go into GlTotalCol3 of the matching centre and GL
                                // pair, or into a new entry.
                                foreach (DataRow monthRow in dataSets[1].Tables[3].Rows)
                                {
                                    DailyRevenueVSBudget.RevCentre revCentre = new DailyRevenueVSBudget.RevCentre();
                                    revCentre.RCentreID = Utils.SQLObjectGetId(monthRow[0]);
                                    revCentre.RCentre = Utils.SQLObjectGetString(monthRow[1]);
                                    revCentre.GlCode = Utils.SQLObjectGetString(monthRow[2]);
                                    revCentre.GlTotalCol3 = Utils.SQLObjectGetDecimal(monthRow[3]);
                                    DailyRevenueVSBudget.RevCentre existingRevCentre = revCentreList.Find(RC =>
                                    {
                                        if (RC.RCentreID == revCentre.RCentreID)
                                            return RC.GlCode == revCentre.GlCode;
                                        return false;
                                    }
                                    );
                                    if (string.IsNullOrEmpty(existingRevCentre.RCentre))
                                    {
                                        revCentreList.Add(revCentre);
                                    }
                                    else
                                    {
                                        int index = revCentreList.IndexOf(existingRevCentre);
                                        existingRevCentre.GlTotalCol3 += revCentre.GlTotalCol3;
                                        revCentreList.RemoveAt(index);
                                        revCentreList.Insert(index, existingRevCentre);
                                    }
                                }
                                // Year amounts go into GlTotalCol4 the same way.
                                foreach (DataRow yearRow in dataSets[2].Tables[3].Rows)
                                {
                                    DailyRevenueVSBudget.RevCentre revCentre = new DailyRevenueVSBudget.RevCentre();
                                    revCentre.RCentreID = Utils.SQLObjectGetId(yearRow[0]);
                                    revCentre.RCentre = Utils.SQLObjectGetString(yearRow[1]);
                                    revCentre.GlCode = Utils.SQLObjectGetString(yearRow[2]);
                                    revCentre.GlTotalCol4 = Utils.SQLObjectGetDecimal(yearRow[3]);
                                    DailyRevenueVSBudget.RevCentre existingRevCentre = revCentreList.Find(RC =>
                                    {
                                        if (RC.RCentreID == revCentre.RCentreID)
                                            return RC.GlCode == revCentre.GlCode;
                                        return false;
                                    }
                                    );
                                    if (string.IsNullOrEmpty(existingRevCentre.RCentre))
                                    {
                                        revCentreList.Add(revCentre);
                                    }
                                    else
                                    {
                                        int index = revCentreList.IndexOf(existingRevCentre);
                                        existingRevCentre.GlTotalCol4 += revCentre.GlTotalCol4;
                                        revCentreList.RemoveAt(index);
                                        revCentreList.Insert(index, existingRevCentre);
                                    }
                                }
                                // Sorted by centre name, so each name gets one banner followed by
                                // its GL code rows.
                                List<DailyRevenueVSBudget.RevCentre> sortedRevCentres = revCentreList.OrderBy(o => o.RCentre).ToList();
                                string currentRevCentre = "";
                                foreach (DailyRevenueVSBudget.RevCentre revCentre in sortedRevCentres)
                                {
                                    if (currentRevCentre != revCentre.RCentre)
                                    {
                                        currentRevCentre = revCentre.RCentre;
                                        this.mExcelView.setCellFontBold(this.mRow, 1);
                                        this.mExcelView.mergeAndAlign(this.mRow, 1, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)revCentre.RCentre);
                                        this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(201, 223, 236));
                                        ++this.mRow;
                                    }
                                    // One row per centre and GL code pair, labelled with the GL
                                    // code only.
                                    this.mExcelView.setCellValue(this.mRow, 1, (object)revCentre.GlCode);
                                    this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 2, (object)revCentre.GlTotalCol2);
                                    totalPOSProdToday += revCentre.GlTotalCol2;
                                    this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 3, (object)revCentre.GlTotalCol3);
                                    totalPOSProdMonth += revCentre.GlTotalCol3;
                                    this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 4, (object)revCentre.GlTotalCol4);
                                    totalPOSProdYear += revCentre.GlTotalCol4;
                                    ++this.mRow;
                                }
                            }
                            // Total Product Revenue is the sum of every figure written in the POS
                            // breakdown above.
                            this.mExcelView.setRowFontBold(this.mRow);
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Total Product Revenue");
                            this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(207, 236, 236));
                            this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 2, totalPOSProdToday);
                            this.mExcelView.setCellColor(this.mRow, 2, Color.FromArgb(207, 236, 236));
                            this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 3, totalPOSProdMonth);
                            this.mExcelView.setCellColor(this.mRow, 3, Color.FromArgb(207, 236, 236));
                            this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 4, totalPOSProdYear);
                            this.mExcelView.setCellColor(this.mRow, 4, Color.FromArgb(207, 236, 236));
                            ++this.mRow;
                            this.mExcelView.setRowFontBold(this.mRow);
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Other Debtor Revenue");
                            this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(207, 236, 236));
                            // Column 31 of each period's first row is the other debtor revenue. It
                            // reaches the grand total through TotalDebtor.
                            decimal otherDebtorToday = Utils.SQLObjectGetDecimal(dataSets[0].Tables[0].Rows[0][31]);
                            totalDebtorToday += otherDebtorToday;
                            this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 2, otherDebtorToday);
                            this.mExcelView.setCellColor(this.mRow, 2, Color.FromArgb(207, 236, 236));
                            decimal otherDebtorMonth = Utils.SQLObjectGetDecimal(dataSets[1].Tables[0].Rows[0][31]);
                            totalDebtorMonth += otherDebtorMonth;
                            this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 3, otherDebtorMonth);
                            this.mExcelView.setCellColor(this.mRow, 3, Color.FromArgb(207, 236, 236));
                            decimal otherDebtorYear = Utils.SQLObjectGetDecimal(dataSets[2].Tables[0].Rows[0][31]);
                            totalDebtorYear += otherDebtorYear;
                            this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 4, otherDebtorYear);
                            this.mExcelView.setCellColor(this.mRow, 4, Color.FromArgb(207, 236, 236));
                            ++this.mRow;
                            // Levies are listed in the order of GarletorCache.Levies. With a null
                            // cache, the section and its total row are skipped and TotalLevy stays
                            // 0.
                            if (GarletorCache.Levies != null)
                            {
                                bool hasLevies = false;
                                for (int index = 0; index < GarletorCache.Levies.Count; ++index)
                                {
                                    decimal levyToday = 0;
                                    decimal levyMonth = 0;
                                    decimal levyYear = 0;
                                    int mLevyId = GarletorCache.Levies[index].mLevyID;
                                    // Table 1 rows are (levy ID, amount). For each period, only
                                    // the first row that matches the levy ID is used.
                                    foreach (DataRow todayRow in dataSets[0].Tables[1].Rows)
                                    {
                                        if (mLevyId == Utils.SQLObjectGetId(todayRow[0]))
                                        {
                                            levyToday = Utils.SQLObjectGetDecimal(todayRow[1]);
                                            // The running total takes every matched levy,
                                            // including one whose row is hidden below because its
                                            // three values add up to zero.
                                            totalLevyToday += levyToday;
                                            break;
                                        }
                                    }
                                    foreach (DataRow monthRow in dataSets[1].Tables[1].Rows)
                                    {
                                        if (mLevyId == Utils.SQLObjectGetId(monthRow[0]))
                                        {
                                            levyMonth = Utils.SQLObjectGetDecimal(monthRow[1]);
                                            totalLevyMonth += levyMonth;
                                            break;
                                        }
                                    }
                                    foreach (DataRow yearRow in dataSets[2].Tables[1].Rows)
                                    {
                                        if (mLevyId == Utils.SQLObjectGetId(yearRow[0]))
                                        {
                                            levyYear = Utils.SQLObjectGetDecimal(yearRow[1]);
                                            totalLevyYear += levyYear;
                                            break;
                                        }
                                    }
                                    // A levy row is shown only when today, month and year do not
                                    // add up to zero. The Levies banner is written just before the
                                    // first row that is shown.
                                    if (levyToday + levyMonth + levyYear != 0)
                                    {
                                        if (!hasLevies)
                                        {
                                            hasLevies = true;
                                            this.mExcelView.setCellFontBold(this.mRow, 1);
                                            this.mExcelView.mergeAndAlign(this.mRow, 1, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Levies");
                                            this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(201, 223, 236));
                                            ++this.mRow;
                                        }
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)GarletorCache.Levies[index].mName);
                                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 2, levyToday);
                                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 3, levyMonth);
                                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 4, levyYear);
                                        ++this.mRow;
                                    }
                                }
                                // The total row appears only when at least one levy row was shown.
                                if (hasLevies)
                                {
                                    this.mExcelView.setRowFontBold(this.mRow);
                                    this.mExcelView.setCellValue(this.mRow, 1, (object)"Total Levies");
                                    this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(207, 236, 236));
                                    this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 2, totalLevyToday);
                                    this.mExcelView.setCellColor(this.mRow, 2, Color.FromArgb(207, 236, 236));
                                    this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 3, totalLevyMonth);
                                    this.mExcelView.setCellColor(this.mRow, 3, Color.FromArgb(207, 236, 236));
                                    this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 4, totalLevyYear);
                                    this.mExcelView.setCellColor(this.mRow, 4, Color.FromArgb(207, 236, 236));
                                    ++this.mRow;
                                }
                            }
                            // reportInfo is a struct reused for the three calls. Only the
                            // per-period fields change between calls, while TotalsStart,
                            // AfterOtherAccomRow, HasConference and DaysInMonth stay the same.
                            DailyRevenueVSBudget.reportInfo reportInfo = new DailyRevenueVSBudget.reportInfo();
                            reportInfo.Col = 2;
                            // The totals block starts right after the levies. packDataPeriod
                            // writes its banner and two grand-total rows from here.
                            reportInfo.TotalsStart = this.mRow;
                            reportInfo.HasConference = hasConference;
                            reportInfo.AfterOtherAccomRow = totalAccomRow;
                            reportInfo.Data = dataSets[0].Tables[0].Rows[0];
                            reportInfo.DaysInMonth = daysInMonth;
                            reportInfo.TotalLevy = totalLevyToday;
                            reportInfo.TotalDebtor = totalDebtorToday;
                            reportInfo.TotalPOSProd = totalPOSProdToday;
                            reportInfo.TotalOtherAccom = totalOtherAccomToday;
                            // Column 2 goes first. It writes the Totals banner and the grand-total
                            // labels, which the month and year calls leave alone.
                            this.packDataPeriod(reportInfo, pDailyRevenueDetails);
                            reportInfo.Col = 3;
                            reportInfo.Data = dataSets[1].Tables[0].Rows[0];
                            reportInfo.TotalLevy = totalLevyMonth;
                            reportInfo.TotalDebtor = totalDebtorMonth;
                            reportInfo.TotalPOSProd = totalPOSProdMonth;
                            reportInfo.TotalOtherAccom = totalOtherAccomMonth;
                            this.packDataPeriod(reportInfo, pDailyRevenueDetails);
                            reportInfo.Col = 4;
                            reportInfo.Data = dataSets[2].Tables[0].Rows[0];
                            reportInfo.TotalLevy = totalLevyYear;
                            reportInfo.TotalDebtor = totalDebtorYear;
                            reportInfo.TotalPOSProd = totalPOSProdYear;
                            reportInfo.TotalOtherAccom = totalOtherAccomYear;
                            this.packDataPeriod(reportInfo, pDailyRevenueDetails);
                            // Thin borders on every cell from row 1, column 1 to column 4 of the
                            // row mRow points to after the year call, which is TotalsStart plus 3.
                            this.mExcelView.setBordersThin(1, 1, this.mRow, 4, Color.Black, ClosedXML.BorderSide.All);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original as the inner exception.
                throw new Exception(ex.Message, ex);
            }
            // The report title carries the day-end ID, and the selected close date is passed as
            // both period bounds. This runs whether or not the data sections were built.
            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, "Daily Revenue vs Budget by Revenue Centre - Day-end # " + selectedDayEnd.ReconID.ToString(), descriptionList, selectedDayEnd.CloseDate, selectedDayEnd.CloseDate);
        }

        /// <summary>
        /// Fills one value column of the rows whose labels printRevenueVSBudget wrote
        /// (pReportInfo.Col: 2 today, 3 month, 4 year), reading fixed column positions of the
        /// period's DailyRevenue row. It walks the accommodation statistics from row 3, jumps to
        /// AfterOtherAccomRow for total accommodation and the hourly and conference sections, then
        /// to TotalsStart for the grand totals. Its option checks mirror the ones in the label
        /// code, so a row added on one side needs the same condition on the other. It overwrites
        /// mRow and mCol.
        /// </summary>
        private void packDataPeriod(
          DailyRevenueVSBudget.reportInfo pReportInfo,
          DailyRevenueVSBudget.DailyRevenueDetails pDailyRevenueDetails)
        {
            // Row 1 holds the headings and row 2 the Accommodation banner, so the statistics start
            // at row 3.
            this.mRow = 3;
            this.mCol = pReportInfo.Col;
            decimal totalAccom = 0;
            decimal totalHourly = 0;
            decimal totalConference = 0;
            decimal grandTotal = 0;
            // Counts are read with SQLGetObjectZeroId and amounts with SQLObjectGetDecimal. Column
            // 0 is the number of days.
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[0]));
            ++this.mRow;
            decimal accomRevenue = Utils.SQLObjectGetDecimal(pReportInfo.Data[1]);
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, accomRevenue);
            ++this.mRow;
            // Columns 2 and 3 hold the monthly accommodation and conference budgets, and every
            // period derives its budget figure from them.
            decimal accomBudget = Utils.SQLObjectGetDecimal(pReportInfo.Data[2]);
            decimal confBudget = Utils.SQLObjectGetDecimal(pReportInfo.Data[3]);
            switch (this.mCol)
            {
                // Today: the monthly budget divided by the days in the month, so 30000 over a
                // 30-day month gives 1000. No variance is written, and the second increment steps
                // over the variance row.
                case 2:
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, accomBudget / pReportInfo.DaysInMonth);
                    ++this.mRow;
                    ++this.mRow;
                    break;
                // Month: the budget as it is, with variance equal to revenue minus budget, so
                // 28000 against 30000 gives -2000.
                case 3:
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, accomBudget);
                    ++this.mRow;
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, accomRevenue - accomBudget);
                    ++this.mRow;
                    break;
                // Year: twelve times the monthly budget, so 30000 gives 360000, with variance
                // against that figure.
                case 4:
                    decimal accomYearBudget = accomBudget * 12;
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, accomYearBudget);
                    ++this.mRow;
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, accomRevenue - accomYearBudget);
                    ++this.mRow;
                    break;
            }
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[4]));
            ++this.mRow;
            // Same IncludeGhost condition as the label row, which keeps the rows aligned.
            if (pDailyRevenueDetails.IncludeGhost)
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[5]));
                ++this.mRow;
            }
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[6]));
            ++this.mRow;
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[7]));
            ++this.mRow;
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[8]));
            ++this.mRow;
            if (pDailyRevenueDetails.IncludeComp)
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[9]));
                ++this.mRow;
            }
            // Occupancy is written as a plain decimal with no format.
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLObjectGetDecimal(pReportInfo.Data[10]));
            ++this.mRow;
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[11]));
            ++this.mRow;
            // Same two conditions as the conference-linked label rows.
            if (pReportInfo.HasConference && Devices.MayExecuteApp(128))
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[12]));
                ++this.mRow;
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[13]));
                ++this.mRow;
            }
            // RevPAR is formatted as currency.
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLObjectGetDecimal(pReportInfo.Data[14]));
            ++this.mRow;
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[15]));
            ++this.mRow;
            if (pDailyRevenueDetails.IncludeComp)
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[16]));
                ++this.mRow;
            }
            if (pDailyRevenueDetails.IncludeGhost)
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[17]));
                ++this.mRow;
            }
            // Column 18 fills Average Daily Rate. Column 19 is read by printRevenueVSBudget for
            // cancellation fees instead.
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLObjectGetDecimal(pReportInfo.Data[18]));
            ++this.mRow;
            // Jumps past the other accommodation rows, which printRevenueVSBudget filled itself,
            // to the Total Accom Revenue row.
            this.mRow = pReportInfo.AfterOtherAccomRow;
            // Accommodation revenue plus this period's other accommodation total, so 10000 plus
            // 500 gives 10500.
            totalAccom = accomRevenue + pReportInfo.TotalOtherAccom;
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, totalAccom);
            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
            ++this.mRow;
            // The first increment steps over the Hourly Accommodation banner.
            if (pDailyRevenueDetails.IncludeHourly)
            {
                ++this.mRow;
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLObjectGetDecimal(pReportInfo.Data[20]));
                ++this.mRow;
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[21]));
                ++this.mRow;
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[22]));
                ++this.mRow;
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[23]));
                ++this.mRow;
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLObjectGetDecimal(pReportInfo.Data[24]));
                ++this.mRow;
                // Column 25 is both shown as Total Hourly Revenue and added to the grand total. It
                // stays 0 when the section is off.
                totalHourly = Utils.SQLObjectGetDecimal(pReportInfo.Data[25]);
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, totalHourly);
                this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                ++this.mRow;
            }
            // The first increment steps over the Conference banner.
            if (pReportInfo.HasConference)
            {
                ++this.mRow;
                decimal venueHire = Utils.SQLObjectGetDecimal(pReportInfo.Data[26]);
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, venueHire);
                ++this.mRow;
                // Same budget split as for accommodation, with venue hire as the actual figure.
                // Today shows the daily budget and skips the variance, month compares to the
                // monthly budget, and year compares to twelve times it.
                switch (this.mCol)
                {
                    case 2:
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, confBudget / pReportInfo.DaysInMonth);
                        ++this.mRow;
                        ++this.mRow;
                        break;
                    case 3:
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, confBudget);
                        ++this.mRow;
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, venueHire - confBudget);
                        ++this.mRow;
                        break;
                    case 4:
                        decimal confYearBudget = confBudget * 12;
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, confYearBudget);
                        ++this.mRow;
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, venueHire - confYearBudget);
                        ++this.mRow;
                        break;
                }
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[27]));
                ++this.mRow;
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLObjectGetDecimal(pReportInfo.Data[28]));
                ++this.mRow;
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLObjectGetDecimal(pReportInfo.Data[29]));
                ++this.mRow;
                // Column 30 is Total Conf Revenue and the conference part of the grand total. It
                // stays 0 without conference product types.
                totalConference = Utils.SQLObjectGetDecimal(pReportInfo.Data[30]);
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, totalConference);
                this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                ++this.mRow;
            }
            // Totals block. The banner and labels are written only on the column 2 call, so they
            // are set once.
            this.mRow = pReportInfo.TotalsStart;
            if (this.mCol == 2)
            {
                this.mExcelView.setCellFontBold(this.mRow, 1);
                this.mExcelView.mergeAndAlign(this.mRow, 1, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                this.mExcelView.setCellValue(this.mRow, 1, (object)"Totals");
                this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(201, 223, 236));
            }
            ++this.mRow;
            if (this.mCol == 2)
            {
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, (object)"Grand Total (Excl. levies)");
                this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(207, 236, 236));
            }
            // Grand total without levies: 10500 accommodation, 0 hourly, 0 conference, 4000 POS
            // and 200 debtor give 14700. Cancellation fees and GL rows enter through totalAccom.
            // The next row adds TotalLevy, so 300 in levies makes 15000.
            grandTotal = totalAccom + totalHourly + totalConference + pReportInfo.TotalPOSProd + pReportInfo.TotalDebtor;
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, grandTotal);
            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
            ++this.mRow;
            if (this.mCol == 2)
            {
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, (object)"Grand Total (Incl. levies)");
                this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(207, 236, 236));
            }
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, grandTotal + pReportInfo.TotalLevy);
            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
            ++this.mRow;
        }

        /// <summary>
        /// Reloads every day end with a positive ID into mDayEnds, newest first, and returns that
        /// same list. Only ReconID, CloseDate and Description are filled. The list is replaced even
        /// when the query returns no rows, which leaves it empty.
        /// </summary>
        public List<DailyRevenueVSBudget.DayEndDetails> LoadDayEnds()
        {
            this.mDayEnds = new List<DailyRevenueVSBudget.DayEndDetails>();
            // Only SalesReconID and SalesReconDate are read from each row.
            DataTable dayEndsTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT SalesReconID,SalesReconDate,DayEndTotal,(SELECT SdUsers.Username FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdSalesRecon.CreatedUserID),CreatedDate FROM SdSalesRecon (NOLOCK) WHERE SalesReconID > 0 ORDER BY SalesReconID DESC", ""));
            if (dayEndsTable.Rows.Count > 0)
            {
                foreach (DataRow row in dayEndsTable.Rows)
                {
                    int reconID = Utils.SQLObjectGetId(row[0]);
                    // The description is the ID, then ' - ', then the close date as day/month/year
                    // hours:minutes:seconds.
                    string description = reconID.ToString() + " - " + Utils.SQLObjectGetDateTime(row[1]).ToString("dd/MM/yyyy HH:mm:ss");
                    this.mDayEnds.Add(new DailyRevenueVSBudget.DayEndDetails()
                    {
                        CloseDate = Utils.SQLObjectGetDateTime(row[1]),
                        ReconID = reconID,
                        Description = description
                    });
                }
            }
            return this.mDayEnds;
        }

        /// <summary>
        /// Same load, but mDayEnds is replaced only when rows come back. With no rows, the list
        /// from before is returned, and it may be null.
        /// </summary>
        public List<DailyRevenueVSBudget.DayEndDetails> LoadDayEnds(int pActiveDayEndID)
        {
            DataTable dayEndsTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT SalesReconID,SalesReconDate,DayEndTotal,(SELECT SdUsers.Username FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdSalesRecon.CreatedUserID),CreatedDate FROM SdSalesRecon (NOLOCK) WHERE SalesReconID > 0 ORDER BY SalesReconID DESC", ""));
            if (dayEndsTable.Rows.Count > 0)
            {
                this.mDayEnds = new List<DailyRevenueVSBudget.DayEndDetails>();
                foreach (DataRow row in dayEndsTable.Rows)
                {
                    int reconID = Utils.SQLObjectGetId(row[0]);
                    string description = reconID.ToString() + " - " + Utils.SQLObjectGetDateTime(row[1]).ToString("dd/MM/yyyy HH:mm:ss");
                    this.mDayEnds.Add(new DailyRevenueVSBudget.DayEndDetails()
                    {
                        CloseDate = Utils.SQLObjectGetDateTime(row[1]),
                        ReconID = reconID,
                        Description = description
                    });
                }
            }
            return this.mDayEnds;
        }

        /// <summary>
        /// Looks up a day end in mDayEnds by ID. A null or empty list gives a default struct
        /// (ReconID 0, CloseDate DateTime.MinValue). An ID that is not in a non-empty list makes
        /// First throw InvalidOperationException.
        /// </summary>
        private DailyRevenueVSBudget.DayEndDetails getSelectedDayEnd(int pActiveDayEndID)
        {
            if (GarletorCache.ListIsNullOrEmpty(this.mDayEnds))
                return new DailyRevenueVSBudget.DayEndDetails();
            return this.mDayEnds.First(D => D.ReconID == pActiveDayEndID);
        }

        /// <summary>
        /// Finds the day end that opens the pTimeFrame range before pActiveDayEndID, searching
        /// mDayEnds. When nothing qualifies, the caller gets ReconID 0 and CloseDate
        /// DateTime.MinValue.
        /// </summary>
        private DailyRevenueVSBudget.DayEndDetails getPreviousDayEnd(
          int pActiveDayEndID,
          DailyRevenueVSBudget.TimeFrameEnum pTimeFrame)
        {
            if (GarletorCache.ListIsNullOrEmpty(this.mDayEnds))
                return new DailyRevenueVSBudget.DayEndDetails();
            DailyRevenueVSBudget.DayEndDetails previousDayEnd = new DailyRevenueVSBudget.DayEndDetails();
            // Throws when the ID is not in the list, the same as getSelectedDayEnd.
            DailyRevenueVSBudget.DayEndDetails SelectedDayEnd = this.mDayEnds.First(D => D.ReconID == pActiveDayEndID);
            switch (pTimeFrame)
            {
                case DailyRevenueVSBudget.TimeFrameEnum.Day:
                    // Day: the highest ID below the selected one, so 44 when 45 is selected.
                    previousDayEnd = this.mDayEnds.OrderByDescending(D => D.ReconID).FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID);
                    break;
                case DailyRevenueVSBudget.TimeFrameEnum.Month:
                    // Month: the highest lower ID whose close date has the same month number and
                    // falls on day 1.
                    previousDayEnd = this.mDayEnds.OrderByDescending(D => D.ReconID).FirstOrDefault(D =>
                    {
                        if (D.ReconID < SelectedDayEnd.ReconID && D.CloseDate.Month == SelectedDayEnd.CloseDate.Month)
                            return D.CloseDate.Day == 1;
                        return false;
                    }
                    );
                    break;
                case DailyRevenueVSBudget.TimeFrameEnum.Year:
                    // Year: the highest lower ID that closed on the first of January of the same
                    // year.
                    previousDayEnd = this.mDayEnds.OrderByDescending(D => D.ReconID).FirstOrDefault(D =>
                    {
                        if (D.ReconID < SelectedDayEnd.ReconID && D.CloseDate.Year == SelectedDayEnd.CloseDate.Year && D.CloseDate.Month == 1)
                            return D.CloseDate.Day == 1;
                        return false;
                    }
                    );
                    break;
            }
            // When nothing matched, FirstOrDefault gave a default with ReconID 0. The fallback is
            // then the lowest ID below the selected one, the oldest earlier day end, so for IDs 1
            // to 45 with 45 selected it is 1.
            if (previousDayEnd.ReconID <= 0)
                previousDayEnd = this.mDayEnds.OrderBy(D => D.ReconID).FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID);
            return previousDayEnd;
        }

        /// <summary>
        /// Collects the distinct GL codes with matching transactions in the day, month or year
        /// window. Day codes come first in the query's ascending order, then codes seen only in the
        /// month, then codes seen only in the year, so the result is not sorted as a whole. Errors
        /// are wrapped as 'All GlCodes Error'.
        /// </summary>
        private List<DailyRevenueVSBudget.GlCodes> getAllGLCodes(int pActiveDayEndID)
        {
            List<DailyRevenueVSBudget.GlCodes> allGlCodes = new List<DailyRevenueVSBudget.GlCodes>();
            try
            {
                // GroupBy keeps the first entry for each code, since the query can return one code
                // twice with different descriptions.
                allGlCodes = this.getGlCodes(pActiveDayEndID, DailyRevenueVSBudget.TimeFrameEnum.Day).GroupBy(x => x.GlCode).Select(x => x.First()).ToList();
                foreach (DailyRevenueVSBudget.GlCodes glCodes in this.getGlCodes(pActiveDayEndID, DailyRevenueVSBudget.TimeFrameEnum.Month))
                {
                    // FindIndex returns -1 when the code is absent, and only then is it added, so
                    // the first description seen for a code is the one kept.
                    if (allGlCodes.FindIndex(G => G.GlCode == glCodes.GlCode) <= -1)
                        allGlCodes.Add(glCodes);
                }
                foreach (DailyRevenueVSBudget.GlCodes glCodes in this.getGlCodes(pActiveDayEndID, DailyRevenueVSBudget.TimeFrameEnum.Year))
                {
                    if (allGlCodes.FindIndex(G => G.GlCode == glCodes.GlCode) <= -1)
                        allGlCodes.Add(glCodes);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("All GlCodes Error", ex);
            }
            return allGlCodes;
        }

        /// <summary>
        /// Lists the GL accounts and descriptions of ProductTypeType 1 products mapped in the
        /// active venue that have transactions effective between the previous day end's close date
        /// for pTimeFrame and the selected close date. It depends on mDayEnds through the two
        /// day-end lookups. Errors are wrapped as 'GlCodes Error'.
        /// </summary>
        private List<DailyRevenueVSBudget.GlCodes> getGlCodes(
          int pActiveDayEndID,
          DailyRevenueVSBudget.TimeFrameEnum pTimeFrame)
        {
            DailyRevenueVSBudget.DayEndDetails selectedDayEnd = this.getSelectedDayEnd(pActiveDayEndID);
            DailyRevenueVSBudget.DayEndDetails previousDayEnd = this.getPreviousDayEnd(pActiveDayEndID, pTimeFrame);
            // Same one-day-earlier previous date as in printRevenueVSBudget for the first day end.
            if (selectedDayEnd.ReconID <= 1)
                previousDayEnd.CloseDate = selectedDayEnd.CloseDate.AddDays(-1.0);
            List<DailyRevenueVSBudget.GlCodes> glCodesList = new List<DailyRevenueVSBudget.GlCodes>();
            try
            {
                string glCodeFilter = " AND T.ProductID IN  (SELECT G.ProductID FROM GarletorGLCodes WITH (NOLOCK) WHERE G.GLAccount IS NOT NULL ) ";
                // Filters on ProductTypeType 1, the active venue's ID and the date window, then
                // groups by account and description and sorts by account.
                string cmdText = "SELECT G.GLAccount, G.GLAccountDescription FROM SdTransactions AS T  LEFT JOIN GarletorGLCodes AS G ON G.ProductID=T.ProductID WHERE T.ProductID IS NOT NULL AND T.ProductID IN (SELECT ProductID FROM GarleTorProducts (NOLOCK) WHERE ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WHERE PT.ProductTypeType=" + 1.ToString() + ")) AND DateEffective >= @PreviousDayEndDate AND DateEffective <= @SelectedDayEndDate AND G.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + glCodeFilter + " GROUP BY G.GLAccount, G.GLAccountDescription  ORDER BY G.GLAccount ASC";
                List<DBParam> intParams = new List<DBParam>();
                intParams.Add(new DBParam()
                {
                    Name = "@SelectedDayEndDate",
                    DBType = DbType.DateTime,
                    Value = (object)selectedDayEnd.CloseDate
                });
                intParams.Add(new DBParam()
                {
                    Name = "@PreviousDayEndDate",
                    DBType = DbType.DateTime,
                    Value = (object)previousDayEnd.CloseDate
                });
                // Each row becomes a GlCodes entry. getAllGLCodes later removes codes repeated
                // under different descriptions.
                foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(cmdText, intParams)).Rows)
                {
                    DailyRevenueVSBudget.GlCodes glCode = new DailyRevenueVSBudget.GlCodes();
                    glCode.GlCode = Utils.SQLObjectGetString(row[0]);
                    glCode.GLAccountDescription = Utils.SQLObjectGetString(row[1]);
                    glCodesList.Add(glCode);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("GlCodes Error", ex);
            }
            return glCodesList;
        }

        private static string getSQLParamString(List<DBParam> pParameters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (DBParam dbParam in pParameters)
            {
                stringBuilder.Append("DECLARE " + dbParam.Name);
                stringBuilder.Append(" AS " + dbParam.DBType.ToString());
                stringBuilder.Append(" SET " + dbParam.Name);
                stringBuilder.Append("=");
                switch (dbParam.DBType)
                {
                    // Strings are wrapped in single quotes. A null value gives two quotes with
                    // nothing between them.
                    case DbType.String:
                        stringBuilder.Append("'" + dbParam.Value?.ToString() + "'");
                        break;
                    case DbType.Time:
                        // Time and DateTime values are formatted with the invariant culture, so
                        // the separators do not depend on the machine's settings. These casts need
                        // the value to be a DateTime.
                        string timeString = ((DateTime)dbParam.Value).ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        stringBuilder.Append("'" + timeString + "'");
                        break;
                    case DbType.DateTime:
                        string dateTimeString = ((DateTime)dbParam.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        stringBuilder.Append("'" + dateTimeString + "'");
                        break;
                    case DbType.Date:
                        string dateString = ((DateTime)dbParam.Value).ToString("yyyy-MM-dd");
                        stringBuilder.Append("=" + dateString);
                        break;
                    // Any other type appends the value's own string form.
                    default:
                        stringBuilder.Append(dbParam.Value);
                        break;
                }
                // One parameter per line.
                stringBuilder.AppendLine();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Sheet being built. It is replaced at the start of each printRevenueVSBudget call and
        /// shared with packDataPeriod.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Day-end list, newest ID first. It has to be loaded before getSelectedDayEnd,
        /// getPreviousDayEnd or getGlCodes can find anything.
        /// </summary>
        private List<DailyRevenueVSBudget.DayEndDetails> mDayEnds;
        /// <summary>
        /// Write cursor shared by printRevenueVSBudget and packDataPeriod. packDataPeriod
        /// overwrites both, and after the calls the caller reads only mRow, for the border.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        /// <summary>
        /// Range kind used by getPreviousDayEnd and getGlCodes.
        /// </summary>
        public enum TimeFrameEnum
        {
            Day,
            Month,
            Year,
        }

        /// <summary>
        /// One day end as loaded by LoadDayEnds. A default instance (ReconID 0, CloseDate
        /// DateTime.MinValue) stands for "none found" throughout the class.
        /// </summary>
        public struct DayEndDetails
        {
            public int ReconID;
            public DateTime CloseDate;
            public decimal DayEndTotal;
            public string CreatedBy;
            public DateTime CreatedDate;
            public string Description;
        }

        /// <summary>
        /// Inputs for packDataPeriod for one column.
        /// </summary>
        private struct reportInfo
        {
            /// <summary>
            /// Sheet column to fill, 2, 3 or 4. It also chooses the budget rule.
            /// </summary>
            public int Col;
            /// <summary>
            /// Row of the Totals banner.
            /// </summary>
            public int TotalsStart;
            /// <summary>
            /// Row of Total Accom Revenue.
            /// </summary>
            public int AfterOtherAccomRow;
            public int DaysInMonth;
            /// <summary>
            /// Row 0 of the period's first DailyRevenue table, read by fixed column index.
            /// </summary>
            public DataRow Data;
            public bool HasConference;
            /// <summary>
            /// Totals this method already worked out for the period; packDataPeriod adds them into
            /// the grand totals.
            /// </summary>
            public decimal TotalLevy;
            public decimal TotalDebtor;
            public decimal TotalPOSProd;
            public decimal TotalOtherAccom;
        }

        /// <summary>
        /// A GL account and its description.
        /// </summary>
        public struct GlCodes
        {
            public string GlCode;
            public string GLAccountDescription;
        }

        /// <summary>
        /// Merged POS totals for one meal category and GL code. Col2, Col3 and Col4 hold today,
        /// month and year, matching the sheet columns.
        /// </summary>
        private struct MealCategory
        {
            public int MealCatID;
            public string GlCode;
            public decimal GlTotalCol2;
            public decimal GlTotalCol3;
            public decimal GlTotalCol4;
        }

        /// <summary>
        /// Merged POS totals for one revenue centre and GL code, with the same column mapping.
        /// </summary>
        private struct RevCentre
        {
            public int RCentreID;
            public string RCentre;
            public string GlCode;
            public decimal GlTotalCol2;
            public decimal GlTotalCol3;
            public decimal GlTotalCol4;
        }
    }
}
