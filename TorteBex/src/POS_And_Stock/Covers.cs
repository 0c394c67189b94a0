/*
 * Builds the Covers spreadsheet report. It writes one row per POS tab created within a date range,
 * showing its table, terminal, revenue centre, user, covers and money totals. A bold totals row
 * follows each calendar day, and a grand totals row is added when more than one day appears.
 * CoversReport fixes the date range and creates the sheet; printCovers then writes the header
 * through printCoversHeader, runs one grouped query and writes the rows. All three methods share
 * the sheet and the mRow/mCol cursor held in fields, so printCovers must only run after
 * CoversReport has created the sheet and put the cursor on row 1.
 */
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using SBase;

using DatabaseHandlers;
namespace TorteBex.POS_And_Stock
{
    public class Covers
    {
        //declare variables to be used in this class
        ClosedXML mExcelView;
        /// <summary>
        /// Current sheet row, counted from 1. The header leaves it on row 2, and the body advances
        /// it past each detail, totals and spacer row.
        /// </summary>
        int mRow;
        /// <summary>
        /// Current sheet column, counted from 1. It is reset to 1 at the start of every detail row.
        /// </summary>
        int mCol;
        /// <summary>
        /// Query bounds, both inclusive: midnight of the start day to 23:59:59 of the end day.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;
        decimal mTotalAmount;
        #region Covers Report
        /// <summary>
        /// Returns the finished report for tabs created on any day from pStartDate through
        /// pEndDate. The time parts of both arguments are ignored for the query, but the converter
        /// receives the arguments as given.
        /// </summary>
        public Report CoversReport(DateTime pStartDate, DateTime pEndDate)
        {
            this.mStartDate = pStartDate.Date;
            this.mEndDate = pEndDate.Date;
            // Moving to the next midnight and stepping back one second makes the end day inclusive
            // under the query's <= test. For example, an end time of 14:30 becomes 23:59:59 of
            // that same day.
            this.mEndDate = this.mEndDate.AddDays(1);
            this.mEndDate = this.mEndDate.AddSeconds(-1);

            List<string> lDescriptionList = new List<string>();
            String lMainCategory = "Covers";

            lDescriptionList.Add("This report generates a list of all recorded covers of POS tables.");
            lDescriptionList.Add("The effective date of the sale must fall between the user specified time period. Included are the dates of the sales, ");
            lDescriptionList.Add("the product sold, the transaction description, amounts and the user.");

            // A fresh sheet and a cursor at row 1, column 1 are needed before printCovers, which
            // writes the header there and the data below it.
            this.mExcelView = new ClosedXML("Covers");
            this.mRow = mCol = 1;
            //call the print covers method to print them
            this.printCovers();

            //do the conversion and return the report
            return Converter.ConvertFromExcel(this.mExcelView, lMainCategory, lDescriptionList, pStartDate, pEndDate);

        }
        #endregion

        #region Print covers
        /// <summary>
        /// Writes the header, then one row per tab, keeping two sets of running sums. The day sums
        /// are _TotalCovers, _Total, mTotalT1Amount (sales excl.), mTotalT2Amount (expenses) and
        /// mTotalPayments; they are printed and reset whenever the calendar day changes. The Final
        /// sums run across the whole report.
        /// </summary>
        private void printCovers()
        {
            int _TotalCovers = 0, _Cnt = 0;
            decimal mTotalT1Amount = 0.00M, mTotalT2Amount = 0.00M, mTotalPayments = 0.00M, _TotalCash = 0.00M, _Total = 0.00M;
            decimal mTotalPaymentsFinal = 0.00M, mTotalExpensesFinal = 0.00M, mTotalCashFinal = 0.00M, _TotalFinal = 0.00M, _TotalExclFinal = 0.00M;
            int _TotalCoversFinal = 0;

            //print header
            this.printCoversHeader();

            // The query returns one row per tab (grouped by PosTabID), indexed as 0 name, 1
            // terminal, 2 created, 3 covers, 4 product sales, 5 product sales less Tax1, 6
            // expenses, 7 payments, 8 user name, 9 revenue centre. Each sum skips cancelled
            // transactions. A tab passes the terminal filter when a transaction's POSTerminalIDs
            // is in SdPOSTerminals, or failing that its TerminalID, or failing both the tab's
            // opening terminal. Sorting by calendar day first is what the day-break check below
            // relies on.
            try
            {
                //generate the summary data
                string mSQL = "SELECT P.Name,(P.Open_POSTerminalID) AS Terminal,P.DateCreated,P.Covers," +
                 "(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ProductID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Amount," +
                "(SELECT SUM(Amount - Tax1) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ProductID IS NOT NULL AND Cancel_TransactionID IS NULL) AS AmountExcl," +
                "(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.ExpenseTypeID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Expenses," +
                "(SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.PosTabID=P.PosTabId AND SdTransactions.PaymentTypeID IS NOT NULL AND Cancel_TransactionID IS NULL) AS Payments," +
                "(SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + GarletorCache.GetSharedTableName("SdUsers") + " U (NOLOCK) WHERE U.UserID=P.UserID) AS UserName," +
                "(SELECT PR.Name FROM GarletorPOSRevenueCentres PR (NOLOCK) WHERE PR.POSRevenueId =  (SELECT RevGroup FROM SdPOSTerminals PTS WHERE PTS.TerminalNo = P.Open_POSTerminalID)) AS RevenueCentre " +
                 "FROM SdPosTabs P WITH (NOLOCK) LEFT OUTER JOIN SdTransactions T WITH (NOLOCK) ON P.PosTabID = T.PosTabID " +
                "WHERE (P.DateCreated >= @StartDate AND P.DateCreated <= @EndDate) AND T.Cancel_TransactionID IS NULL AND P.IsDeleted = " + DatabaseHandler.SQLBoolean(false) + 
                " AND (((T.POSTerminalIDs IS NOT NULL) " +
                "AND (T.POSTerminalIDs IN (SELECT TerminalNo FROM SdPOSTerminals))) " +
                "OR ((T.POSTerminalIDs IS NULL) AND (T.TerminalID IS NOT NULL) AND (T.TerminalID IN(SELECT TerminalNo FROM SdPOSTerminals))) " +
                "OR ((T.POSTerminalIDs IS NULL) AND (T.TerminalID IS NULL) AND (P.Open_POSTerminalID IN(SELECT TerminalNo FROM SdPOSTerminals)))) " +
                "GROUP BY P.PosTabID, P.Name, P.Open_POSTerminalID, P.UserID, P.DateCreated, P.Covers " +
                "ORDER BY CONVERT(DATE, P.DateCreated), RevenueCentre, Terminal, UserName";

                // The @StartDate and @EndDate placeholders are bound as DateTime parameters from
                // the normalized fields rather than written into the SQL text.
                List<BelraBex.Structs.DBParam> lQueryParamsList = new List<BelraBex.Structs.DBParam>();
                BelraBex.Structs.DBParam lQueryParams;

                lQueryParams = new BelraBex.Structs.DBParam();
                lQueryParams.Name = "@StartDate";
                lQueryParams.DBType = DbType.DateTime;
                lQueryParams.Value = this.mStartDate;
                lQueryParamsList.Add(lQueryParams);

                lQueryParams = new BelraBex.Structs.DBParam();
                lQueryParams.Name = "@EndDate";
                lQueryParams.DBType = DbType.DateTime;
                lQueryParams.Value = this.mEndDate;
                lQueryParamsList.Add(lQueryParams);

                // dt holds the rows in query order. An empty result runs no loop, leaving only the
                // header on the sheet.
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(mSQL, lQueryParamsList));

                this.mTotalAmount = 0;
                // mCntry is the index of the current row in dt.Rows, used to look ahead at the
                // next row's date.
                int mCntry = 0;

                this.mCol = 1;
                int mCounter = 0;//On details temp is the counter
                int mCounter2 = 0;//had to do this one for totals
                List<string> _TempList = new List<string>();
                //print body of the report
                foreach (DataRow dr in dt.Rows)
                {
                    #region excel

                    // Detail columns follow the header order, so fields are read out of query
                    // order: revenue centre (9) goes in column 3 and user (8) in column 5.
                    _TempList.Add(Utils.SQLObjectGetString(dr[0]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol, Utils.SQLObjectGetString(dr[0]));
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol, Utils.SQLObjectGetString(dr[1]));
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(dr[9]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol, Utils.SQLObjectGetDateTime(dr[2]).ToString());
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(dr[8]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol, Utils.SQLObjectGetId(dr[3]).ToString());
                    this.mCol++;
                    // Covers are added to both the day sum and the report sum; each money column
                    // below uses the same pairing.
                    _TotalCovers = _TotalCovers + Utils.SQLObjectGetId(dr[3]);
                    _TotalCoversFinal = _TotalCoversFinal + Utils.SQLObjectGetId(dr[3]);
                    this.mExcelView.setCellValue(this.mRow, this.mCol, Utils.SQLObjectGetDecimal(dr[4]).ToString());
                    _Total = _Total + Utils.SQLObjectGetDecimal(dr[4]);
                    _TotalFinal = _TotalFinal + Utils.SQLObjectGetDecimal(dr[4]);
                    // The day average per head is recomputed after every row from the day sums,
                    // e.g. 300.00 over 6 covers gives 50.00. While the day has no covers it keeps
                    // its last value, which is 0 after a reset.
                    if (_TotalCovers > 0)
                        _TotalCash = _Total / _TotalCovers;
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol, Utils.SQLObjectGetDecimal(dr[5]).ToString());
                    mTotalT1Amount = mTotalT1Amount + Utils.SQLObjectGetDecimal(dr[5]);
                    _TotalExclFinal = _TotalExclFinal + Utils.SQLObjectGetDecimal(dr[5]);
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol, Utils.SQLObjectGetDecimal(dr[6]).ToString());
                    mTotalExpensesFinal += Utils.SQLObjectGetDecimal(dr[6]);
                    mTotalT2Amount += Utils.SQLObjectGetDecimal(dr[6]);
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol, Utils.SQLObjectGetDecimal(dr[7]).ToString());
                    mTotalPayments += Utils.SQLObjectGetDecimal(dr[7]);
                    mTotalPaymentsFinal += Utils.SQLObjectGetDecimal(dr[7]);
                    this.mCol++;
                    // The row average is only computed when both sales and covers are positive,
                    // which also avoids dividing by zero covers; otherwise the cell shows 0. E.g.
                    // 150.00 over 3 covers shows 50.
                    if (Utils.SQLObjectGetDecimal(dr[4]) > 0 && Utils.SQLObjectGetId(dr[3]) > 0)
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, (Utils.SQLObjectGetDecimal(dr[4]) / Utils.SQLObjectGetId(dr[3])).ToString());
                    else
                        this.mExcelView.setCellValue(this.mRow, this.mCol++, "0");

                    // The column is reset here for the next detail row; totals rows use their own
                    // cursor, mCol1.
                    this.mCol = 1;

                    mCounter++;
                    //if the next record is on another date or this is the last record we need to put a totals
                    int mCol1 = 5;
                    // Totals rows start at column 5, so the "Totals :" label sits in the User
                    // column and the sums line up under covers through average per head. A day
                    // break is found by comparing the next row's created date with this one's as
                    // dd/MM/yyyy text, so tabs at different times on the same day stay in one
                    // group.
                    if (dt.Rows.Count > mCntry + 1)
                    {
                        if (Utils.SQLObjectGetDateTime(dt.Rows[mCntry + 1][2].ToString()).ToString("dd/MM/yyyy") != Utils.SQLObjectGetDateTime(dr[2]).ToString("dd/MM/yyyy"))
                        {
                            // The day totals go on the row after the last detail. The increment
                            // after it, plus the one at the end of the loop, leave one blank row
                            // before the next day's first tab.
                            this.mRow++;
                            this.mExcelView.setCellValue(this.mRow, mCol1++, "Totals :");
                            this.mExcelView.setCellValue(this.mRow, mCol1++, _TotalCovers.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, _Total.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, mTotalT1Amount.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, mTotalT2Amount.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, mTotalPayments.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, _TotalCash.ToString());
                            this.mExcelView.setRowFontBold(this.mRow);
                            this.mRow++;

                            // The report-wide average is refreshed at each day break, so it is
                            // ready if the grand totals row is written.
                            if (_TotalCoversFinal > 0)
                                mTotalCashFinal = _TotalFinal / _TotalCoversFinal;
                            // Only the day sums are reset; the Final sums keep accumulating across
                            // days.
                            _Total = _TotalCash = mTotalT1Amount = mTotalT2Amount = mTotalPayments = 0.00M;
                            _TotalCovers = _Cnt = 0;
                            _TotalCash = 0.0M;
                            // mCounter2 counts the day totals rows written so far.
                            mCounter2++;
                        }
                    }
                    else
                    {
                        // This branch handles the last row of the result. Its day's totals are
                        // always written here, whether or not its date differs from the previous
                        // row.
                        this.mRow++;

                        this.mExcelView.setCellValue(this.mRow, mCol1++, "Totals :");
                        this.mExcelView.setCellValue(this.mRow, mCol1++, _TotalCovers.ToString());
                        this.mExcelView.setCellValue(this.mRow, mCol1++, _Total.ToString());
                        this.mExcelView.setCellValue(this.mRow, mCol1++, mTotalT1Amount.ToString());
                        this.mExcelView.setCellValue(this.mRow, mCol1++, mTotalT2Amount.ToString());
                        this.mExcelView.setCellValue(this.mRow, mCol1++, mTotalPayments.ToString());
                        this.mExcelView.setCellValue(this.mRow, mCol1++, _TotalCash.ToString());
                        this.mExcelView.setRowFontBold(this.mRow);
                        this.mRow++;

                        // E.g. one day with 500.00 over 10 covers and another with 250.00 over 5
                        // give a grand average of 750.00 / 15 = 50.00.
                        if (_TotalCoversFinal > 0)
                            mTotalCashFinal = _TotalFinal / _TotalCoversFinal;
                        _Total = _TotalCash = mTotalT1Amount = mTotalT2Amount = mTotalPayments = 0.00M;
                        _TotalCovers = 0;

                        _TotalCash = 0.0M;
                        mCounter2++;
                        _Cnt = 0;

                        // Grand totals are only written when more than one day totals row exists,
                        // since with a single day they would equal that day's row. The two
                        // increments place them after two blank rows.
                        if (mCounter2 > 1)
                        {
                            mCol1 = 5;
                            this.mRow++;
                            this.mRow++;
                            this.mExcelView.setCellValue(this.mRow, mCol1++, "Totals :");
                            this.mExcelView.setCellValue(this.mRow, mCol1++, _TotalCoversFinal.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, _TotalFinal.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, _TotalExclFinal.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, mTotalExpensesFinal.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, mTotalPaymentsFinal.ToString());
                            this.mExcelView.setCellValue(this.mRow, mCol1++, mTotalCashFinal.ToString());
                            this.mExcelView.setRowFontBold(this.mRow);
                        }

                    }
                    // The row advance and next-index step happen for every data row, after any
                    // totals rows written above.
                    _Cnt++;
                    //increment row.
                    this.mRow++;
                    mCntry++;

                    #endregion excel

                }

            }
            catch (Exception ex)
            {
                // Rethrows with the same message and the original exception attached as the inner
                // exception, so the caller still sees the first failure's details.
                throw new Exception(ex.Message, ex);
            }

        }
        #endregion

        #region Make Covers header
        /// <summary>
        /// Writes the header row at the current mRow and sets each column's width, number format
        /// and alignment. It starts at column 1 and leaves the cursor on the next row, column 1,
        /// ready for the data.
        /// </summary>
        private void printCoversHeader()
        {
            //set font sizes for columns
            for (int i = 1; i <= 6; i++)
            {
                // Font size 8 is applied to the first six columns only; the money columns keep the
                // sheet's default size.
                this.mExcelView.setColFontSize(i, 8);
            }

            //make the header
            this.mCol = 1;
            // Marks this row as the sheet's column headers range and makes it bold before the
            // labels are written.
            this.mExcelView.addRowToColumnHeadersRange(this.mRow);
            this.mExcelView.setRowFontBold(this.mRow);

            //table name
            this.mExcelView.setColWidth(this.mCol, 15);
            // The "@" format is Excel's text format, so table names and terminal numbers are kept
            // as text rather than read as numbers.
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Table Name");

            //terminal
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Terminal");

            //revenue centre
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Revenue Centre");

            //date created
            this.mExcelView.setColWidth(this.mCol, 20);
            // The Created column shows both date and time, while the day grouping in printCovers
            // ignores the time.
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy HH:mm:ss");
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Created");

            //user
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "User");

            this.mExcelView.setColWidth(this.mCol, 15);
            // Covers are written as strings, so this column is formatted as text and centred.
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Number of Covers");

            //total sales incl
            this.mExcelView.setColWidth(this.mCol, 18);
            // The five money columns from here on share the sheet's currency format and right
            // alignment.
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Total Sales (Incl.)");

            //total sales excl
            this.mExcelView.setColWidth(this.mCol, 18);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Total Sales (Excl.)");

            this.mExcelView.setColWidth(this.mCol, 18);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Total Expenses");

            this.mExcelView.setColWidth(this.mCol, 18);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Total Payments");

            this.mExcelView.setColWidth(this.mCol, 18);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Av. Income / Head");

            //increment the row.
            this.mRow++;
            this.mCol = 1;
        }
        #endregion
    }
}
