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
    public class DailyRevenueVSBudget
    {
        public struct DailyRevenueDetails
        {
            public int ReconID;
            public bool IncludeComp;
            public bool IncludeGhost;
            public bool IncludeHourly;
            public bool VatIncl;
            public bool PackagesOnly;
            public bool SplitGL;
            public bool checkBoxBL;
        }

        public Report printRevenueVSBudget(DailyRevenueVSBudget.DailyRevenueDetails pDailyRevenueDetails)
        {
            this.mDayEnds = this.LoadDayEnds();
            DailyRevenueVSBudget.DayEndDetails selectedDayEnd = this.getSelectedDayEnd(pDailyRevenueDetails.ReconID);
            DailyRevenueVSBudget.DayEndDetails previousDayEnd = this.getPreviousDayEnd(pDailyRevenueDetails.ReconID, DailyRevenueVSBudget.TimeFrameEnum.Day);
            if (selectedDayEnd.ReconID <= 1)
            {
                previousDayEnd.CloseDate = selectedDayEnd.CloseDate.AddDays(-1.0);
            }
            else if (previousDayEnd.CloseDate == DateTime.MinValue)
            {
                return (Report)null;
            }
            List<string> list = new List<string>();
            list.Add("This report produces daily revenue, month to date and year to date with comparison to budget(if specified).For accommodation and conferences, revenue is presented by Revenue Centre and GL code and then by Reservation Type(if selected)");
            list.Add("POS revenue is produced by Revenue Centre/time frame (Breakfast. Lunch and dinner) and GL code. Revenue centre is set for each terminal where sales  occurs.This way you are able to group sales together by area(e.g.all revenue is the one bar vs another bar etc.)");
            this.mExcelView = new ClosedXML("Daily Revenue vs Budget by Revenue Centre");
            try
            {
                int col;
                this.mRow = col = 1;
                this.mCol = col;
                bool vatIncl = pDailyRevenueDetails.VatIncl;
                bool flag = false;
                if (GarletorCache.ProductTypes != null)
                    flag = ((IEnumerable<SdhProductType>)GarletorCache.ProductTypes).Count<SdhProductType>((Func<SdhProductType, bool>)(PT => PT.IsConference || PT.IsConferenceRoom)) > 0;
                this.mExcelView.addRowToColumnHeadersRange(1);
                this.mExcelView.setColAlignment(2, HorizontalAlignment.Left);
                this.mExcelView.setColAlignment(2, HorizontalAlignment.Center);
                this.mExcelView.setColAlignment(3, HorizontalAlignment.Center);
                this.mExcelView.setColAlignment(4, HorizontalAlignment.Center);
                this.mExcelView.setColWidth(1, 30);
                this.mExcelView.setColWidth(2, 30);
                this.mExcelView.setColWidth(3, 30);
                this.mExcelView.setColWidth(4, 30);
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 2, (object)"TODAY");
                this.mExcelView.setCellValue(this.mRow, 3, (object)"MONTH TO DATE");
                this.mExcelView.setCellValue(this.mRow, 4, (object)"YEAR TO DATE");
                ++this.mRow;
                if (Devices.MayExecuteApp(2))
                {
                    this.mExcelView.setRowFontBold(this.mRow);
                    this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                    this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Accommodation");
                    this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(201, 223, 236));
                    ++this.mRow;
                }
                List<DataSet> dataSets = new List<DataSet>();
                int daysInMonth = DateTime.DaysInMonth(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month);
                if (Devices.MayExecuteApp(2))
                {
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
                    dataSets.Add(HelperClass.GetDataSetStoredProcedure2("DailyRevenue", intParams));
                    intParams.Clear();
                    intParams.Add(new DBParam()
                    {
                        Name = "@StartDate",
                        DBType = DbType.DateTime,
                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                    });
                    DataTable dataSetTable1 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", intParams));
                    int num1 = selectedDayEnd.ReconID;
                    if (dataSetTable1.Rows.Count > 0)
                        num1 = Convert.ToInt32(dataSetTable1.Rows[0].ItemArray[0]);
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
                        Value = (object)num1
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
                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                    });
                    dataSets.Add(HelperClass.GetDataSetStoredProcedure2("DailyRevenue", intParams));
                    intParams.Clear();
                    intParams.Add(new DBParam()
                    {
                        Name = "@StartDate",
                        DBType = DbType.DateTime,
                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, 1, 1)
                    });
                    DataTable dataSetTable2 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", intParams));
                    int num2 = selectedDayEnd.ReconID;
                    if (dataSetTable2.Rows.Count > 0)
                        num2 = Convert.ToInt32(dataSetTable2.Rows[0].ItemArray[0]);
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
                        Value = (object)num2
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
                    dataSets.Add(HelperClass.GetDataSetStoredProcedure2("DailyRevenue", intParams));
                    decimal num1a = System.Convert.ToDecimal(0);
                    decimal num2a = System.Convert.ToDecimal(0);
                    decimal num3a = System.Convert.ToDecimal(0);
                    decimal num1b = System.Convert.ToDecimal(0);
                    decimal num2b = System.Convert.ToDecimal(0);
                    decimal num3b = System.Convert.ToDecimal(0);
                    decimal num1c = System.Convert.ToDecimal(0);
                    decimal num2c = System.Convert.ToDecimal(0);
                    decimal num3c = System.Convert.ToDecimal(0);
                    if (dataSets != null && dataSets.Count > 0)
                    {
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
                        if (pDailyRevenueDetails.IncludeComp)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Complimentary Rooms Sold");
                            ++this.mRow;
                        }
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Occupancy %");
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Unsold Accom Rooms");
                        ++this.mRow;
                        if (flag && Devices.MayExecuteApp(128))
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
                        if (pDailyRevenueDetails.IncludeComp)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Complimentary Guests");
                            ++this.mRow;
                        }
                        if (pDailyRevenueDetails.IncludeGhost)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"No. of Ghost/House Guests");
                            ++this.mRow;
                        }
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Average Daily Rate");
                        ++this.mRow;
                        this.mExcelView.setCellFontBold(this.mRow, this.mCol);
                        this.mExcelView.mergeAndAlign(this.mRow, this.mCol, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Other Accom Revenue");
                        this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(201, 223, 236));
                        ++this.mRow;
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Cancellation Fee's");
                        decimal num4a = Utils.SQLObjectGetDecimal(dataSets[0].Tables[0].Rows[0][19]);
                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 2, (object)num4a);
                        num1a += num4a;
                        decimal num4b = Utils.SQLObjectGetDecimal(dataSets[1].Tables[0].Rows[0][19]);
                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 3, (object)num4b);
                        num2a += num4b;
                        decimal num4c = Utils.SQLObjectGetDecimal(dataSets[2].Tables[0].Rows[0][19]);
                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 4, (object)num4c);
                        num3a += num4c;
                        ++this.mRow;
                        List<DailyRevenueVSBudget.GlCodes> glCodesVsMealCategory = this.getAllGLCodes(pDailyRevenueDetails.ReconID);
                        int row2 = this.mRow;
                        decimal num3 = new decimal();
                        decimal num4 = new decimal();
                        foreach (DailyRevenueVSBudget.GlCodes glCodes in glCodesVsMealCategory)
                        {
                            num3 = new decimal();
                            num4 = new decimal();
                            if (glCodes.GlCode != "" && glCodes.GlCode != null)
                            {
                                bool flag2 = false;
                                for (int index = 0; index < 3; ++index)
                                {
                                    this.mRow = row2;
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
                                            DataTable dataSetTable3 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", dbParamList));
                                            int num5 = selectedDayEnd.ReconID;
                                            if (dataSetTable3.Rows.Count > 0)
                                                num5 = Convert.ToInt32(dataSetTable3.Rows[0].ItemArray[0]);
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
                                                Value = (object)num5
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
                                            DataTable dataSetTable4 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", dbParamList));
                                            int num6 = selectedDayEnd.ReconID;
                                            if (dataSetTable4.Rows.Count > 0)
                                                num6 = Convert.ToInt32(dataSetTable4.Rows[0].ItemArray[0]);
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
                                                Value = (object)num6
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
                                    DataTable dataSetTable5 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(" SELECT (SELECT SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS Revenue from SdTransactions T (NOLOCK) INNER JOIN GarletorProducts (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID ='Acc' AND T.ProductID IN (SELECT G.ProductID FROM GarletorGLCodes G WHERE G.GLAccount = @GlCode AND G.PosRevenueID IS NULL) AND T.SalesReconID >= @PreviousDayEndID AND T.SalesReconID <= @SelectedDayEndID AND T.SalesReconID > 0 AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ProductID <> " + 3.ToString() + " AND ((T.ReservationID IS NOT NULL) OR (T.AccountID IS NULL)) AND GarletorProductTypes.ProductTypeType=" + 1.ToString() + ")" + " ,(SELECT (SELECT (SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) * -1) AS Revenue from SdTransactions T (NOLOCK) INNER JOIN GarletorProducts (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID ='Acc' AND T.ProductID IN (SELECT G.ProductID FROM GarletorGLCodes G WHERE G.GLAccount = @GlCode AND G.PosRevenueID IS NULL) AND T.Reversed_SalesReconID >= @PreviousDayEndID AND T.Reversed_SalesReconID <= @SelectedDayEndID AND T.Reversed_SalesReconID > 0 AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ProductID <> " + 3.ToString() + " AND ((T.ReservationID IS NOT NULL) OR (T.AccountID IS NULL)) AND GarletorProductTypes.ProductTypeType=" + 1.ToString() + "))", dbParamList));
                                    if (dataSetTable5.Rows.Count > 0)
                                    {
                                        foreach (DataRow row3 in (InternalDataCollectionBase)dataSetTable5.Rows)
                                        {
                                            num3 = Utils.SQLObjectGetDecimal(row3[0]);
                                            num4 = Utils.SQLObjectGetDecimal(row3[1]);
                                            if (this.mCol == 2)
                                            {
                                                flag2 = true;
                                                this.mExcelView.setCellValue(this.mRow, 1, (object)(glCodes.GlCode + " / " + glCodes.GLAccountDescription));
                                            }
                                            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                                            this.mExcelView.setCellValue(this.mRow++, this.mCol, (object)(num3 + num4));
                                            if (this.mCol == 2)
                                                num1a += num3 + num4;
                                            else if (this.mCol == 3)
                                                num2a += num3 + num4;
                                            else if (this.mCol == 4)
                                                num3a += num3 + num4;
                                        }
                                    }
                                }
                                if (flag2 && num3 <= Decimal.Zero && num4 <= Decimal.Zero)
                                {
                                    --this.mRow;
                                    this.mExcelView.DeleteRow(this.mRow);
                                }
                                else
                                    ++row2;
                            }
                        }
                        row2 = this.mRow;
                        num3 = Convert.ToDecimal(0);
                        num4 = Convert.ToDecimal(0);
                        for (int index1 = 0; index1 < 3; ++index1)
                        {
                            this.mRow = row2;
                            switch (index1)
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
                            string str = " SELECT (SELECT SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS Revenue from SdTransactions T (NOLOCK) INNER JOIN GarletorProducts (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID = 'Acc' AND T.ProductID NOT IN (SELECT G.ProductID FROM GarletorGLCodes G WHERE G.GLAccount IS NOT NULL AND G.PosRevenueID IS NULL) AND T.SalesReconID >= @PreviousDayEndID AND T.SalesReconID <= @SelectedDayEndID AND T.SalesReconID > 0 AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ProductID <> " + 3.ToString() + " AND ((T.ReservationID IS NOT NULL) OR (T.AccountID IS NULL)) AND GarletorProductTypes.ProductTypeType=" + 1.ToString() + ")" + " ,(SELECT (SELECT (SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) * -1) AS Revenue from SdTransactions T (NOLOCK) INNER JOIN GarletorProducts (NOLOCK) ON T.ProductID=GarletorProducts.ProductID INNER JOIN GarletorProductTypes (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID WHERE T.TerminalID = 'Acc' AND T.ProductID NOT IN (SELECT G.ProductID FROM GarletorGLCodes G WHERE G.GLAccount IS NOT NULL AND G.PosRevenueID IS NULL) AND T.Reversed_SalesReconID >= @PreviousDayEndID AND T.Reversed_SalesReconID <= @SelectedDayEndID AND T.Reversed_SalesReconID > 0 AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ProductID <> " + 3.ToString() + " AND ((T.ReservationID IS NOT NULL) OR (T.AccountID IS NULL)) AND GarletorProductTypes.ProductTypeType=" + 1.ToString() + "))";
                            List<DBParam> dbParamList = new List<DBParam>();
                            switch (index1)
                            {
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
                                case 1:
                                    dbParamList.Clear();
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@StartDate",
                                        DBType = DbType.DateTime,
                                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                                    });
                                    DataTable dataSetTable3 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", dbParamList));
                                    int num5 = selectedDayEnd.ReconID;
                                    if (dataSetTable3.Rows.Count > 0)
                                        num5 = Convert.ToInt32(dataSetTable3.Rows[0].ItemArray[0]);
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
                                        Value = (object)num5
                                    });
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@SelectedDayEndID",
                                        DBType = DbType.Int32,
                                        Value = (object)selectedDayEnd.ReconID
                                    });
                                    break;
                                case 2:
                                    dbParamList.Clear();
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@StartDate",
                                        DBType = DbType.DateTime,
                                        Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, 1, 1)
                                    });
                                    DataTable dataSetTable4 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", dbParamList));
                                    int num6 = selectedDayEnd.ReconID;
                                    if (dataSetTable4.Rows.Count > 0)
                                        num6 = Convert.ToInt32(dataSetTable4.Rows[0].ItemArray[0]);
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
                                        Value = (object)num6
                                    });
                                    dbParamList.Add(new DBParam()
                                    {
                                        Name = "@SelectedDayEndID",
                                        DBType = DbType.Int32,
                                        Value = (object)selectedDayEnd.ReconID
                                    });
                                    break;
                            }
                            DataTable dataSetTable6 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(str, dbParamList));
                            if (dataSetTable6.Rows.Count > 0)
                            {
                                foreach (DataRow row3 in (InternalDataCollectionBase)dataSetTable6.Rows)
                                {
                                    num3 = Utils.SQLObjectGetDecimal(row3[0]);
                                    num4 = Utils.SQLObjectGetDecimal(row3[1]);
                                    if (this.mCol == 2)
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)"< Unspecified GL Code Accom >");
                                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow++, this.mCol, (object)(num3 + num4));
                                    if (this.mCol == 2)
                                        num1a += num3 + num4;
                                    else if (this.mCol == 3)
                                        num2a += num3 + num4;
                                    else if (this.mCol == 4)
                                        num3a += num3 + num4;
                                }
                            }
                        }
                        this.mCol = 1;
                        this.mExcelView.setRowFontBold(this.mRow);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total Other Accom Revenue");
                        this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 2, (object)num1a);
                        this.mExcelView.setCellColor(this.mRow, 2, Color.FromArgb(207, 236, 236));
                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 3, (object)num2a);
                        this.mExcelView.setCellColor(this.mRow, 3, Color.FromArgb(207, 236, 236));
                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, 4, (object)num3a);
                        this.mExcelView.setCellColor(this.mRow, 4, Color.FromArgb(207, 236, 236));
                        ++this.mRow;
                        int totalAccomRow = this.mRow;
                        this.mExcelView.setRowFontBold(this.mRow);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)"Total Accom Revenue");
                        this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                        ++this.mRow;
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
                        if (flag)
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
                        this.mExcelView.setCellFontBold(this.mRow, 1);
                        this.mExcelView.mergeAndAlign(this.mRow, 1, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                        this.mExcelView.setCellValue(this.mRow, 1, (object)"Covers");
                        this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(201, 223, 236));
                        ++this.mRow;
                        string str1 = " SELECT SUM(PT.Covers) FROM SdPosTabs PT WHERE PT.PosTabID IN (SELECT T.PosTabID FROM  SdTransactions T WHERE PT.Closed  = " + DatabaseHandler.SQLBoolean(true) + " AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0)  AND T.MealCategoryTimeID IS NOT NULL AND T.MealCategoryTimeID = " + 1.ToString() + ");";
                        string str2 = " SELECT SUM(PT.Covers) FROM SdPosTabs PT WHERE PT.PosTabID IN (SELECT T.PosTabID FROM  SdTransactions T WHERE PT.Closed  = " + DatabaseHandler.SQLBoolean(true) + " AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0)  AND T.MealCategoryTimeID IS NOT NULL AND T.MealCategoryTimeID = " + 2.ToString() + ");";
                        string str3 = " SELECT SUM(PT.Covers) FROM SdPosTabs PT WHERE PT.PosTabID IN (SELECT T.PosTabID FROM  SdTransactions T WHERE PT.Closed  = " + DatabaseHandler.SQLBoolean(true) + " AND T.SalesReconID IN (SELECT S.SalesReconID FROM SdSalesRecon S WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0)  AND T.MealCategoryTimeID IS NOT NULL AND T.MealCategoryTimeID = " + 3.ToString() + ");";
                        decimal num9 = new decimal();
                        decimal num10 = new decimal();
                        decimal num11 = new decimal();
                        decimal num12 = new decimal();
                        decimal num13 = new decimal();
                        decimal num14 = new decimal();
                        decimal num15 = new decimal();
                        decimal num16 = new decimal();
                        decimal num17 = new decimal();
                        List<DataSet> dataSetList = new List<DataSet>();
                        List<DBParam> coverParams = new List<DBParam>();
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
                        DataSet dataSet1 = HelperClass.GetDataSet2(str1 + str2 + str3, coverParams);
                        dataSetList.Add(dataSet1);
                        coverParams.Clear();
                        coverParams.Add(new DBParam()
                        {
                            Name = "@StartDate",
                            DBType = DbType.DateTime,
                            Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, selectedDayEnd.CloseDate.Month, 1)
                        });
                        DataTable dataSetTable7 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", coverParams));
                        int num18 = selectedDayEnd.ReconID;
                        if (dataSetTable7.Rows.Count > 0)
                            num18 = Convert.ToInt32(dataSetTable7.Rows[0].ItemArray[0]);
                        coverParams.Clear();
                        coverParams.Add(new DBParam()
                        {
                            Name = "@PreviousDayEndID",
                            DBType = DbType.Int32,
                            Value = (object)num18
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
                        DataSet dataSet2 = HelperClass.GetDataSet2(str1 + str2 + str3, coverParams);
                        dataSetList.Add(dataSet2);
                        coverParams.Clear();
                        coverParams.Add(new DBParam()
                        {
                            Name = "@StartDate",
                            DBType = DbType.DateTime,
                            Value = (object)new DateTime(selectedDayEnd.CloseDate.Year, 1, 1)
                        });
                        DataTable dataSetTable8 = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate", coverParams));
                        int num19 = selectedDayEnd.ReconID;
                        if (dataSetTable8.Rows.Count > 0)
                            num19 = Convert.ToInt32(dataSetTable8.Rows[0].ItemArray[0]);
                        coverParams.Clear();
                        coverParams.Add(new DBParam()
                        {
                            Name = "@PreviousDayEndID",
                            DBType = DbType.Int32,
                            Value = (object)num19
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
                        DataSet dataSet3 = HelperClass.GetDataSet2(str1 + str2 + str3, coverParams);
                        dataSetList.Add(dataSet3);
                        if (dataSetList != null)
                        {
                            for (int index2 = 0; index2 < dataSetList.Count; ++index2)
                            {
                                for (int index3 = 0; index3 < dataSetList[index2].Tables.Count; ++index3)
                                {
                                    foreach (DataRow row in (InternalDataCollectionBase)dataSetList[index2].Tables[index3].Rows)
                                    {
                                        switch (index2)
                                        {
                                            case 0:
                                                switch (index3)
                                                {
                                                    case 0:
                                                        num13 = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 1:
                                                        num16 = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 2:
                                                        num10 = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                }
                                                break;
                                            case 1:
                                                switch (index3)
                                                {
                                                    case 0:
                                                        num12 = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 1:
                                                        num15 = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 2:
                                                        num9 = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                }
                                                break;
                                            case 2:
                                                switch (index3)
                                                {
                                                    case 0:
                                                        num11 = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 1:
                                                        num14 = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                    case 2:
                                                        num17 = Utils.SQLObjectGetDecimal(row[0]);
                                                        break;
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Breakfast Covers");
                            this.mExcelView.setCellValue(this.mRow, 2, (object)num13);
                            this.mExcelView.setCellValue(this.mRow, 3, (object)num12);
                            this.mExcelView.setCellValue(this.mRow, 4, (object)num11);
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Lunch Covers");
                            this.mExcelView.setCellValue(this.mRow, 2, (object)num16);
                            this.mExcelView.setCellValue(this.mRow, 3, (object)num15);
                            this.mExcelView.setCellValue(this.mRow, 4, (object)num14);
                            ++this.mRow;
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Dinner Covers");
                            this.mExcelView.setCellValue(this.mRow, 2, (object)num10);
                            this.mExcelView.setCellValue(this.mRow, 3, (object)num9);
                            this.mExcelView.setCellValue(this.mRow, 4, (object)num17);
                            ++this.mRow;
                            decimal num1e1 = new decimal();
                            decimal num2e1 = new decimal();
                            decimal num3e1 = new decimal();
                            if (pDailyRevenueDetails.SplitGL)
                            {
                                List<DailyRevenueVSBudget.MealCategory> mealCategoryList = new List<DailyRevenueVSBudget.MealCategory>();
                                foreach (DataRow row3 in (InternalDataCollectionBase)dataSets[0].Tables[2].Rows)
                                {
                                    DailyRevenueVSBudget.MealCategory mealCategory = new DailyRevenueVSBudget.MealCategory();
                                    mealCategory.MealCatID = Utils.SQLObjectGetId(row3[0]);
                                    mealCategory.GlCode = Utils.SQLObjectGetString(row3[1]);
                                    mealCategory.GlTotalCol2 = Utils.SQLObjectGetDecimal(row3[2]);
                                    if (string.IsNullOrEmpty(mealCategory.GlCode))
                                        mealCategory.GlCode = "< Unspecified GL Code >";
                                    DailyRevenueVSBudget.MealCategory mealCat1 = mealCategoryList.Find((Predicate<DailyRevenueVSBudget.MealCategory>)(RC =>
                                    {
                                        if (RC.MealCatID == mealCategory.MealCatID)
                                            return RC.GlCode == mealCategory.GlCode;
                                        return false;
                                    }
                                    ));
                                    if (mealCat1.MealCatID <= 0)
                                    {
                                        mealCategoryList.Add(mealCategory);
                                    }
                                    else
                                    {
                                        int index = mealCategoryList.IndexOf(mealCat1);
                                        mealCat1.GlTotalCol2 += mealCategory.GlTotalCol2;
                                        mealCategoryList.RemoveAt(index);
                                        mealCategoryList.Insert(index, mealCat1);
                                    }
                                }
                                foreach (DataRow row4 in (InternalDataCollectionBase)dataSets[1].Tables[2].Rows)
                                {
                                    DailyRevenueVSBudget.MealCategory mealCategory = new DailyRevenueVSBudget.MealCategory();
                                    mealCategory.MealCatID = Utils.SQLObjectGetId(row4[0]);
                                    mealCategory.GlCode = Utils.SQLObjectGetString(row4[1]);
                                    mealCategory.GlTotalCol3 = Utils.SQLObjectGetDecimal(row4[2]);
                                    if (string.IsNullOrEmpty(mealCategory.GlCode))
                                        mealCategory.GlCode = "< Unspecified GL Code >";
                                    DailyRevenueVSBudget.MealCategory mealCat1 = mealCategoryList.Find((Predicate<DailyRevenueVSBudget.MealCategory>)(RC =>
                                    {
                                        if (RC.MealCatID == mealCategory.MealCatID)
                                            return RC.GlCode == mealCategory.GlCode;
                                        return false;
                                    }
                                    ));
                                    if (mealCat1.MealCatID <= 0)
                                    {
                                        mealCategoryList.Add(mealCategory);
                                    }
                                    else
                                    {
                                        int index = mealCategoryList.IndexOf(mealCat1);
                                        mealCat1.GlTotalCol3 += mealCategory.GlTotalCol3;
                                        mealCategoryList.RemoveAt(index);
                                        mealCategoryList.Insert(index, mealCat1);
                                    }
                                }
                                foreach (DataRow row5 in (InternalDataCollectionBase)dataSets[2].Tables[2].Rows)
                                {
                                    DailyRevenueVSBudget.MealCategory mealCategory = new DailyRevenueVSBudget.MealCategory();
                                    mealCategory.MealCatID = Utils.SQLObjectGetId(row5[0]);
                                    mealCategory.GlCode = Utils.SQLObjectGetString(row5[1]);
                                    mealCategory.GlTotalCol4 = Utils.SQLObjectGetDecimal(row5[2]);
                                    if (string.IsNullOrEmpty(mealCategory.GlCode))
                                        mealCategory.GlCode = "< Unspecified GL Code >";
                                    DailyRevenueVSBudget.MealCategory mealCat1 = mealCategoryList.Find((Predicate<DailyRevenueVSBudget.MealCategory>)(RC =>
                                    {
                                        if (RC.MealCatID == mealCategory.MealCatID)
                                            return RC.GlCode == mealCategory.GlCode;
                                        return false;
                                    }
                                    ));
                                    if (mealCat1.MealCatID <= 0)
                                    {
                                        mealCategoryList.Add(mealCategory);
                                    }
                                    else
                                    {
                                        int index = mealCategoryList.IndexOf(mealCat1);
                                        mealCat1.GlTotalCol4 += mealCategory.GlTotalCol4;
                                        mealCategoryList.RemoveAt(index);
                                        mealCategoryList.Insert(index, mealCat1);
                                    }
                                }
                                List<DailyRevenueVSBudget.MealCategory> list1 = mealCategoryList.OrderBy<DailyRevenueVSBudget.MealCategory, string>((Func<DailyRevenueVSBudget.MealCategory, string>)(o => o.GlCode)).ToList<DailyRevenueVSBudget.MealCategory>();
                                string str4 = "";
                                foreach (DailyRevenueVSBudget.MealCategory mealCategory in list1)
                                {
                                    if (str4 != mealCategory.GlCode)
                                    {
                                        str4 = mealCategory.GlCode;
                                        this.mExcelView.setCellFontBold(this.mRow, 1);
                                        this.mExcelView.mergeAndAlign(this.mRow, 1, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)mealCategory.GlCode);
                                        this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(201, 223, 236));
                                        ++this.mRow;
                                        decimal num1g = new decimal();
                                        decimal num2g = new decimal();
                                        decimal num3g = new decimal();
                                        foreach (DailyRevenueVSBudget.MealCategory item in list1)
                                        {
                                            if (mealCategory.GlCode == item.GlCode && item.MealCatID == 1)
                                            {
                                                num1g += item.GlTotalCol2;
                                                num2g += item.GlTotalCol3;
                                                num3g += item.GlTotalCol4;
                                            }
                                        }
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)"Breakfast Revenue");
                                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 2, (object)num1g);
                                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 3, (object)num2g);
                                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 4, (object)num3g);
                                        num1e1 += num1g;
                                        num2e1 += num2g;
                                        num3e1 += num3g;
                                        ++this.mRow;
                                        decimal num4g = new decimal();
                                        decimal num5g = new decimal();
                                        decimal num6g = new decimal();
                                        foreach (DailyRevenueVSBudget.MealCategory item in list1)
                                        {
                                            if (mealCategory.GlCode == item.GlCode && item.MealCatID == 2)
                                            {
                                                num4g += item.GlTotalCol2;
                                                num5g += item.GlTotalCol3;
                                                num6g += item.GlTotalCol4;
                                            }
                                        }
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)"Lunch Revenue");
                                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 2, (object)num4g);
                                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 3, (object)num5g);
                                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 4, (object)num6g);
                                        num1e1 += num4g;
                                        num2e1 += num5g;
                                        num3e1 += num6g;
                                        ++this.mRow;
                                        decimal num7g = new decimal();
                                        decimal num8g = new decimal();
                                        decimal num9g = new decimal();
                                        foreach (DailyRevenueVSBudget.MealCategory item in list1)
                                        {
                                            if (mealCategory.GlCode == item.GlCode && item.MealCatID == 3)
                                            {
                                                num7g += item.GlTotalCol2;
                                                num8g += item.GlTotalCol3;
                                                num9g += item.GlTotalCol4;
                                            }
                                        }
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)"Dinner Revenue");
                                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 2, (object)num7g);
                                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 3, (object)num8g);
                                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 4, (object)num9g);
                                        num1e1 += num7g;
                                        num2e1 += num8g;
                                        num3e1 += num9g;
                                        ++this.mRow;
                                        decimal num10g = new decimal();
                                        decimal num11g = new decimal();
                                        decimal num12g = new decimal();
                                        foreach (DailyRevenueVSBudget.MealCategory item in list1)
                                        {
                                            if (mealCategory.GlCode == item.GlCode && item.MealCatID <= 0)
                                            {
                                                num10g += item.GlTotalCol2;
                                                num11g += item.GlTotalCol3;
                                                num12g += item.GlTotalCol4;
                                            }
                                        }
                                        if (num10g + num11g + num12g != Decimal.Zero)
                                        {
                                            this.mExcelView.setCellValue(this.mRow, 1, (object)"< Unspecified Meal Category >");
                                            this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                            this.mExcelView.setCellValue(this.mRow, 2, (object)num10g);
                                            this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                            this.mExcelView.setCellValue(this.mRow, 3, (object)num11g);
                                            this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                            this.mExcelView.setCellValue(this.mRow, 4, (object)num12g);
                                            num1e1 += num10g;
                                            num2e1 += num11g;
                                            num3e1 += num12g;
                                            ++this.mRow;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                List<DailyRevenueVSBudget.RevCentre> revCentreList = new List<DailyRevenueVSBudget.RevCentre>();
                                foreach (DataRow row3 in (InternalDataCollectionBase)dataSets[0].Tables[3].Rows)
                                {
                                    DailyRevenueVSBudget.RevCentre revCentre = new DailyRevenueVSBudget.RevCentre();
                                    revCentre.RCentreID = Utils.SQLObjectGetId(row3[0]);
                                    revCentre.RCentre = Utils.SQLObjectGetString(row3[1]);
                                    revCentre.GlCode = Utils.SQLObjectGetString(row3[2]);
                                    revCentre.GlTotalCol2 = Utils.SQLObjectGetDecimal(row3[3]);
                                    DailyRevenueVSBudget.RevCentre rCentre = revCentreList.Find((Predicate<DailyRevenueVSBudget.RevCentre>)(RC =>
                                    {
                                        if (RC.RCentreID == revCentre.RCentreID)
                                            return RC.GlCode == revCentre.GlCode;
                                        return false;
                                    }
                                    ));
                                    if (string.IsNullOrEmpty(rCentre.RCentre))
                                    {
                                        revCentreList.Add(revCentre);
                                    }
                                    else
                                    {
                                        int index = revCentreList.IndexOf(rCentre);
                                        rCentre.GlTotalCol2 += revCentre.GlTotalCol2;
                                        revCentreList.RemoveAt(index);
                                        revCentreList.Insert(index, rCentre);
                                    }
                                }
                                foreach (DataRow row4 in (InternalDataCollectionBase)dataSets[1].Tables[3].Rows)
                                {
                                    DailyRevenueVSBudget.RevCentre revCentre = new DailyRevenueVSBudget.RevCentre();
                                    revCentre.RCentreID = Utils.SQLObjectGetId(row4[0]);
                                    revCentre.RCentre = Utils.SQLObjectGetString(row4[1]);
                                    revCentre.GlCode = Utils.SQLObjectGetString(row4[2]);
                                    revCentre.GlTotalCol3 = Utils.SQLObjectGetDecimal(row4[3]);
                                    DailyRevenueVSBudget.RevCentre rCentre = revCentreList.Find((Predicate<DailyRevenueVSBudget.RevCentre>)(RC =>
                                    {
                                        if (RC.RCentreID == revCentre.RCentreID)
                                            return RC.GlCode == revCentre.GlCode;
                                        return false;
                                    }
                                    ));
                                    if (string.IsNullOrEmpty(rCentre.RCentre))
                                    {
                                        revCentreList.Add(revCentre);
                                    }
                                    else
                                    {
                                        int index = revCentreList.IndexOf(rCentre);
                                        rCentre.GlTotalCol3 += revCentre.GlTotalCol3;
                                        revCentreList.RemoveAt(index);
                                        revCentreList.Insert(index, rCentre);
                                    }
                                }
                                foreach (DataRow row5 in (InternalDataCollectionBase)dataSets[2].Tables[3].Rows)
                                {
                                    DailyRevenueVSBudget.RevCentre revCentre = new DailyRevenueVSBudget.RevCentre();
                                    revCentre.RCentreID = Utils.SQLObjectGetId(row5[0]);
                                    revCentre.RCentre = Utils.SQLObjectGetString(row5[1]);
                                    revCentre.GlCode = Utils.SQLObjectGetString(row5[2]);
                                    revCentre.GlTotalCol4 = Utils.SQLObjectGetDecimal(row5[3]);
                                    DailyRevenueVSBudget.RevCentre rCentre = revCentreList.Find((Predicate<DailyRevenueVSBudget.RevCentre>)(RC =>
                                    {
                                        if (RC.RCentreID == revCentre.RCentreID)
                                            return RC.GlCode == revCentre.GlCode;
                                        return false;
                                    }
                                    ));
                                    if (string.IsNullOrEmpty(rCentre.RCentre))
                                    {
                                        revCentreList.Add(revCentre);
                                    }
                                    else
                                    {
                                        int index = revCentreList.IndexOf(rCentre);
                                        rCentre.GlTotalCol4 += revCentre.GlTotalCol4;
                                        revCentreList.RemoveAt(index);
                                        revCentreList.Insert(index, rCentre);
                                    }
                                }
                                List<DailyRevenueVSBudget.RevCentre> list1 = revCentreList.OrderBy<DailyRevenueVSBudget.RevCentre, string>((Func<DailyRevenueVSBudget.RevCentre, string>)(o => o.RCentre)).ToList<DailyRevenueVSBudget.RevCentre>();
                                string str4 = "";
                                foreach (DailyRevenueVSBudget.RevCentre revCentre in list1)
                                {
                                    if (str4 != revCentre.RCentre)
                                    {
                                        str4 = revCentre.RCentre;
                                        this.mExcelView.setCellFontBold(this.mRow, 1);
                                        this.mExcelView.mergeAndAlign(this.mRow, 1, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)revCentre.RCentre);
                                        this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(201, 223, 236));
                                        ++this.mRow;
                                    }
                                    this.mExcelView.setCellValue(this.mRow, 1, (object)revCentre.GlCode);
                                    this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 2, (object)revCentre.GlTotalCol2);
                                    num1e1 += revCentre.GlTotalCol2;
                                    this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 3, (object)revCentre.GlTotalCol3);
                                    num2e1 += revCentre.GlTotalCol3;
                                    this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 4, (object)revCentre.GlTotalCol4);
                                    num3e1 += revCentre.GlTotalCol4;
                                    ++this.mRow;
                                }
                            }
                            this.mExcelView.setRowFontBold(this.mRow);
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Total Product Revenue");
                            this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(207, 236, 236));
                            this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 2, (object)num1e1);
                            this.mExcelView.setCellColor(this.mRow, 2, Color.FromArgb(207, 236, 236));
                            this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 3, (object)num2e1);
                            this.mExcelView.setCellColor(this.mRow, 3, Color.FromArgb(207, 236, 236));
                            this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 4, (object)num3e1);
                            this.mExcelView.setCellColor(this.mRow, 4, Color.FromArgb(207, 236, 236));
                            ++this.mRow;
                            this.mExcelView.setRowFontBold(this.mRow);
                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Other Debtor Revenue");
                            this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(207, 236, 236));
                            decimal num2f1 = Utils.SQLObjectGetDecimal(dataSets[0].Tables[0].Rows[0][31]);
                            num1b += num2f1;
                            this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 2, (object)num2f1);
                            this.mExcelView.setCellColor(this.mRow, 2, Color.FromArgb(207, 236, 236));
                            decimal num3f1 = Utils.SQLObjectGetDecimal(dataSets[1].Tables[0].Rows[0][31]);
                            num2b += num3f1;
                            this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 3, (object)num3f1);
                            this.mExcelView.setCellColor(this.mRow, 3, Color.FromArgb(207, 236, 236));
                            decimal num4f1 = Utils.SQLObjectGetDecimal(dataSets[2].Tables[0].Rows[0][31]);
                            num3b += num4f1;
                            this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                            this.mExcelView.setCellValue(this.mRow, 4, (object)num4f1);
                            this.mExcelView.setCellColor(this.mRow, 4, Color.FromArgb(207, 236, 236));
                            ++this.mRow;
                            if (GarletorCache.Levies != null)
                            {
                                bool flag2 = false;
                                for (int index = 0; index < GarletorCache.Levies.Count; ++index)
                                {
                                    decimal num5 = new decimal();
                                    decimal num6 = new decimal();
                                    decimal num7 = new decimal();
                                    int mLevyId = GarletorCache.Levies[index].mLevyID;
                                    foreach (DataRow row3 in (InternalDataCollectionBase)dataSets[0].Tables[1].Rows)
                                    {
                                        if (mLevyId == Utils.SQLObjectGetId(row3[0]))
                                        {
                                            num5 = Utils.SQLObjectGetDecimal(row3[1]);
                                            num1c += num5;
                                            break;
                                        }
                                    }
                                    foreach (DataRow row4 in (InternalDataCollectionBase)dataSets[1].Tables[1].Rows)
                                    {
                                        if (mLevyId == Utils.SQLObjectGetId(row4[0]))
                                        {
                                            num6 = Utils.SQLObjectGetDecimal(row4[1]);
                                            num2c += num6;
                                            break;
                                        }
                                    }
                                    foreach (DataRow row5 in (InternalDataCollectionBase)dataSets[2].Tables[1].Rows)
                                    {
                                        if (mLevyId == Utils.SQLObjectGetId(row5[0]))
                                        {
                                            num7 = Utils.SQLObjectGetDecimal(row5[1]);
                                            num3c += num7;
                                            break;
                                        }
                                    }
                                    if (num5 + num6 + num7 != Decimal.Zero)
                                    {
                                        if (!flag2)
                                        {
                                            flag2 = true;
                                            this.mExcelView.setCellFontBold(this.mRow, 1);
                                            this.mExcelView.mergeAndAlign(this.mRow, 1, this.mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                                            this.mExcelView.setCellValue(this.mRow, 1, (object)"Levies");
                                            this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(201, 223, 236));
                                            ++this.mRow;
                                        }
                                        this.mExcelView.setCellValue(this.mRow, 1, (object)GarletorCache.Levies[index].mName);
                                        this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 2, (object)num5);
                                        this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 3, (object)num6);
                                        this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(this.mRow, 4, (object)num7);
                                        ++this.mRow;
                                    }
                                }
                                if (flag2)
                                {
                                    this.mExcelView.setRowFontBold(this.mRow);
                                    this.mExcelView.setCellValue(this.mRow, 1, (object)"Total Levies");
                                    this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(207, 236, 236));
                                    this.mExcelView.setCellFormat(this.mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 2, (object)num1c);
                                    this.mExcelView.setCellColor(this.mRow, 2, Color.FromArgb(207, 236, 236));
                                    this.mExcelView.setCellFormat(this.mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 3, (object)num2c);
                                    this.mExcelView.setCellColor(this.mRow, 3, Color.FromArgb(207, 236, 236));
                                    this.mExcelView.setCellFormat(this.mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(this.mRow, 4, (object)num3c);
                                    this.mExcelView.setCellColor(this.mRow, 4, Color.FromArgb(207, 236, 236));
                                    ++this.mRow;
                                }
                            }
                            int mRow = this.mRow;
                            DailyRevenueVSBudget.reportInfo reportInfo = new DailyRevenueVSBudget.reportInfo();
                            reportInfo.Col = 2;
                            reportInfo.TotalsStart = mRow;
                            reportInfo.HasConference = flag;
                            reportInfo.AfterOtherAccomRow = totalAccomRow;
                            reportInfo.Data = dataSets[0].Tables[0].Rows[0];
                            reportInfo.DaysInMonth = daysInMonth;
                            reportInfo.TotalLevy = num1c;
                            reportInfo.TotalDebtor = num1b;
                            reportInfo.TotalPOSProd = num1e1;
                            reportInfo.TotalOtherAccom = num1a;
                            this.packDataPeriod(reportInfo, pDailyRevenueDetails);
                            reportInfo.Col = 3;
                            reportInfo.Data = dataSets[1].Tables[0].Rows[0];
                            reportInfo.TotalLevy = num2c;
                            reportInfo.TotalDebtor = num2b;
                            reportInfo.TotalPOSProd = num2e1;
                            reportInfo.TotalOtherAccom = num2a;
                            this.packDataPeriod(reportInfo, pDailyRevenueDetails);
                            reportInfo.Col = 4;
                            reportInfo.Data = dataSets[2].Tables[0].Rows[0];
                            reportInfo.TotalLevy = num3c;
                            reportInfo.TotalDebtor = num3b;
                            reportInfo.TotalPOSProd = num3e1;
                            reportInfo.TotalOtherAccom = num3a;
                            this.packDataPeriod(reportInfo, pDailyRevenueDetails);
                            this.mExcelView.setBordersThin(1, 1, this.mRow, 4, Color.Black, ClosedXML.BorderSide.All);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, "Daily Revenue vs Budget by Revenue Centre - Day-end # " + selectedDayEnd.ReconID.ToString(), (List<string>)list, selectedDayEnd.CloseDate, selectedDayEnd.CloseDate);
        }

        private void packDataPeriod(
          DailyRevenueVSBudget.reportInfo pReportInfo,
          DailyRevenueVSBudget.DailyRevenueDetails pDailyRevenueDetails)
        {
            this.mRow = 3;
            this.mCol = pReportInfo.Col;
            decimal num1 = new decimal();
            decimal num2 = new decimal();
            decimal num3 = new decimal();
            decimal num4 = new decimal();
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[0]));
            ++this.mRow;
            decimal decimal1 = Utils.SQLObjectGetDecimal(pReportInfo.Data[1]);
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)decimal1);
            ++this.mRow;
            decimal decimal2 = Utils.SQLObjectGetDecimal(pReportInfo.Data[2]);
            decimal decimal3 = Utils.SQLObjectGetDecimal(pReportInfo.Data[3]);
            switch (this.mCol)
            {
                case 2:
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, (object)(decimal2 / (decimal)pReportInfo.DaysInMonth));
                    ++this.mRow;
                    ++this.mRow;
                    break;
                case 3:
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, (object)decimal2);
                    ++this.mRow;
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, (object)(decimal1 - decimal2));
                    ++this.mRow;
                    break;
                case 4:
                    decimal num5 = decimal2 * new decimal(12);
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, (object)num5);
                    ++this.mRow;
                    this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(this.mRow, this.mCol, (object)(decimal1 - num5));
                    ++this.mRow;
                    break;
            }
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[4]));
            ++this.mRow;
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
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLObjectGetDecimal(pReportInfo.Data[10]));
            ++this.mRow;
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[11]));
            ++this.mRow;
            if (pReportInfo.HasConference && Devices.MayExecuteApp(128))
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[12]));
                ++this.mRow;
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLGetObjectZeroId(pReportInfo.Data[13]));
                ++this.mRow;
            }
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
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)Utils.SQLObjectGetDecimal(pReportInfo.Data[18]));
            ++this.mRow;
            this.mRow = pReportInfo.AfterOtherAccomRow;
            num1 = decimal1 + pReportInfo.TotalOtherAccom;
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)num1);
            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
            ++this.mRow;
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
                num2 = Utils.SQLObjectGetDecimal(pReportInfo.Data[25]);
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)num2);
                this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                ++this.mRow;
            }
            if (pReportInfo.HasConference)
            {
                ++this.mRow;
                decimal decimal4 = Utils.SQLObjectGetDecimal(pReportInfo.Data[26]);
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)decimal4);
                ++this.mRow;
                switch (this.mCol)
                {
                    case 2:
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)(decimal3 / (decimal)pReportInfo.DaysInMonth));
                        ++this.mRow;
                        ++this.mRow;
                        break;
                    case 3:
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)decimal3);
                        ++this.mRow;
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)(decimal4 - decimal3));
                        ++this.mRow;
                        break;
                    case 4:
                        decimal num5 = decimal3 * new decimal(12);
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)num5);
                        ++this.mRow;
                        this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)(decimal4 - num5));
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
                num3 = Utils.SQLObjectGetDecimal(pReportInfo.Data[30]);
                this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)num3);
                this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
                ++this.mRow;
            }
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
            num4 = num1 + num2 + num3 + pReportInfo.TotalPOSProd + pReportInfo.TotalDebtor;
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)num4);
            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
            ++this.mRow;
            if (this.mCol == 2)
            {
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, (object)"Grand Total (Incl. levies)");
                this.mExcelView.setCellColor(this.mRow, 1, Color.FromArgb(207, 236, 236));
            }
            this.mExcelView.setCellFormat(this.mRow, this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, (object)(num4 + pReportInfo.TotalLevy));
            this.mExcelView.setCellColor(this.mRow, this.mCol, Color.FromArgb(207, 236, 236));
            ++this.mRow;
        }

        public List<DailyRevenueVSBudget.DayEndDetails> LoadDayEnds()
        {
            this.mDayEnds = new List<DailyRevenueVSBudget.DayEndDetails>();
            DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT SalesReconID,SalesReconDate,DayEndTotal,(SELECT SdUsers.Username FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdSalesRecon.CreatedUserID),CreatedDate FROM SdSalesRecon (NOLOCK) WHERE SalesReconID > 0 ORDER BY SalesReconID DESC", ""));
            if (dataSetTable.Rows.Count > 0)
            {
                foreach (DataRow row in (InternalDataCollectionBase)dataSetTable.Rows)
                {
                    int reconID = Utils.SQLObjectGetId(row[0]);
                    string str = reconID.ToString() + " - " + Utils.SQLObjectGetDateTime(row[1]).ToString("dd/MM/yyyy HH:mm:ss");
                    this.mDayEnds.Add(new DailyRevenueVSBudget.DayEndDetails()
                    {
                        CloseDate = Utils.SQLObjectGetDateTime(row[1]),
                        ReconID = reconID,
                        Description = str
                    });
                }
            }
            return this.mDayEnds;
        }

        public List<DailyRevenueVSBudget.DayEndDetails> LoadDayEnds(int pActiveDayEndID)
        {
            DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT SalesReconID,SalesReconDate,DayEndTotal,(SELECT SdUsers.Username FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdSalesRecon.CreatedUserID),CreatedDate FROM SdSalesRecon (NOLOCK) WHERE SalesReconID > 0 ORDER BY SalesReconID DESC", ""));
            if (dataSetTable.Rows.Count > 0)
            {
                this.mDayEnds = new List<DailyRevenueVSBudget.DayEndDetails>();
                foreach (DataRow row in (InternalDataCollectionBase)dataSetTable.Rows)
                {
                    int reconID = Utils.SQLObjectGetId(row[0]);
                    string str = reconID.ToString() + " - " + Utils.SQLObjectGetDateTime(row[1]).ToString("dd/MM/yyyy HH:mm:ss");
                    this.mDayEnds.Add(new DailyRevenueVSBudget.DayEndDetails()
                    {
                        CloseDate = Utils.SQLObjectGetDateTime(row[1]),
                        ReconID = reconID,
                        Description = str
                    });
                }
            }
            return this.mDayEnds;
        }

        private DailyRevenueVSBudget.DayEndDetails getSelectedDayEnd(int pActiveDayEndID)
        {
            if (GarletorCache.ListIsNullOrEmpty<DailyRevenueVSBudget.DayEndDetails>((IList<DailyRevenueVSBudget.DayEndDetails>)this.mDayEnds))
                return new DailyRevenueVSBudget.DayEndDetails();
            return this.mDayEnds.First<DailyRevenueVSBudget.DayEndDetails>((Func<DailyRevenueVSBudget.DayEndDetails, bool>)(D => D.ReconID == pActiveDayEndID));
        }

        private DailyRevenueVSBudget.DayEndDetails getPreviousDayEnd(
          int pActiveDayEndID,
          DailyRevenueVSBudget.TimeFrameEnum pTimeFrame)
        {
            if (GarletorCache.ListIsNullOrEmpty<DailyRevenueVSBudget.DayEndDetails>((IList<DailyRevenueVSBudget.DayEndDetails>)this.mDayEnds))
                return new DailyRevenueVSBudget.DayEndDetails();
            DailyRevenueVSBudget.DayEndDetails dayEndDetails1 = new DailyRevenueVSBudget.DayEndDetails();
            DailyRevenueVSBudget.DayEndDetails SelectedDayEnd = this.mDayEnds.First<DailyRevenueVSBudget.DayEndDetails>((Func<DailyRevenueVSBudget.DayEndDetails, bool>)(D => D.ReconID == pActiveDayEndID));
            switch (pTimeFrame)
            {
                case DailyRevenueVSBudget.TimeFrameEnum.Day:
                    dayEndDetails1 = this.mDayEnds.OrderByDescending<DailyRevenueVSBudget.DayEndDetails, int>((Func<DailyRevenueVSBudget.DayEndDetails, int>)(D => D.ReconID)).FirstOrDefault<DailyRevenueVSBudget.DayEndDetails>((Func<DailyRevenueVSBudget.DayEndDetails, bool>)(D => D.ReconID < SelectedDayEnd.ReconID));
                    break;
                case DailyRevenueVSBudget.TimeFrameEnum.Month:
                    dayEndDetails1 = this.mDayEnds.OrderByDescending<DailyRevenueVSBudget.DayEndDetails, int>((Func<DailyRevenueVSBudget.DayEndDetails, int>)(D => D.ReconID)).FirstOrDefault<DailyRevenueVSBudget.DayEndDetails>((Func<DailyRevenueVSBudget.DayEndDetails, bool>)(D =>
                    {
                        if (D.ReconID < SelectedDayEnd.ReconID && D.CloseDate.Month == SelectedDayEnd.CloseDate.Month)
                            return D.CloseDate.Day == 1;
                        return false;
                    }
                    ));
                    break;
                case DailyRevenueVSBudget.TimeFrameEnum.Year:
                    dayEndDetails1 = this.mDayEnds.OrderByDescending<DailyRevenueVSBudget.DayEndDetails, int>((Func<DailyRevenueVSBudget.DayEndDetails, int>)(D => D.ReconID)).FirstOrDefault<DailyRevenueVSBudget.DayEndDetails>((Func<DailyRevenueVSBudget.DayEndDetails, bool>)(D =>
                    {
                        if (D.ReconID < SelectedDayEnd.ReconID && D.CloseDate.Year == SelectedDayEnd.CloseDate.Year && D.CloseDate.Month == 1)
                            return D.CloseDate.Day == 1;
                        return false;
                    }
                    ));
                    break;
            }
            if (dayEndDetails1.ReconID <= 0)
                dayEndDetails1 = this.mDayEnds.OrderBy<DailyRevenueVSBudget.DayEndDetails, int>((Func<DailyRevenueVSBudget.DayEndDetails, int>)(D => D.ReconID)).FirstOrDefault<DailyRevenueVSBudget.DayEndDetails>((Func<DailyRevenueVSBudget.DayEndDetails, bool>)(D => D.ReconID < SelectedDayEnd.ReconID));
            return dayEndDetails1;
        }

        private List<DailyRevenueVSBudget.GlCodes> getAllGLCodes(int pActiveDayEndID)
        {
            List<DailyRevenueVSBudget.GlCodes> list1 = new List<DailyRevenueVSBudget.GlCodes>();
            try
            {
                list1 = this.getGlCodes(pActiveDayEndID, DailyRevenueVSBudget.TimeFrameEnum.Day).GroupBy<DailyRevenueVSBudget.GlCodes, string>((Func<DailyRevenueVSBudget.GlCodes, string>)(x => x.GlCode)).Select<IGrouping<string, DailyRevenueVSBudget.GlCodes>, DailyRevenueVSBudget.GlCodes>((Func<IGrouping<string, DailyRevenueVSBudget.GlCodes>, DailyRevenueVSBudget.GlCodes>)(x => x.First<DailyRevenueVSBudget.GlCodes>())).ToList<DailyRevenueVSBudget.GlCodes>();
                foreach (DailyRevenueVSBudget.GlCodes glCodes in this.getGlCodes(pActiveDayEndID, DailyRevenueVSBudget.TimeFrameEnum.Month))
                {
                    DailyRevenueVSBudget.GlCodes M = glCodes;
                    if (list1.FindIndex((Predicate<DailyRevenueVSBudget.GlCodes>)(G => G.GlCode == M.GlCode)) <= -1)
                        list1.Add(M);
                }
                foreach (DailyRevenueVSBudget.GlCodes glCodes in this.getGlCodes(pActiveDayEndID, DailyRevenueVSBudget.TimeFrameEnum.Year))
                {
                    DailyRevenueVSBudget.GlCodes Y = glCodes;
                    if (list1.FindIndex((Predicate<DailyRevenueVSBudget.GlCodes>)(G => G.GlCode == Y.GlCode)) <= -1)
                        list1.Add(Y);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("All GlCodes Error", ex);
            }
            return list1;
        }

        private List<DailyRevenueVSBudget.GlCodes> getGlCodes(
          int pActiveDayEndID,
          DailyRevenueVSBudget.TimeFrameEnum pTimeFrame)
        {
            DailyRevenueVSBudget.DayEndDetails selectedDayEnd = this.getSelectedDayEnd(pActiveDayEndID);
            DailyRevenueVSBudget.DayEndDetails previousDayEnd = this.getPreviousDayEnd(pActiveDayEndID, pTimeFrame);
            if (selectedDayEnd.ReconID <= 1)
                previousDayEnd.CloseDate = selectedDayEnd.CloseDate.AddDays(-1.0);
            List<DailyRevenueVSBudget.GlCodes> glCodesList = new List<DailyRevenueVSBudget.GlCodes>();
            try
            {
                string str = " AND T.ProductID IN  (SELECT G.ProductID FROM GarletorGLCodes WITH (NOLOCK) WHERE G.GLAccount IS NOT NULL ) ";
                string cmdText = "SELECT G.GLAccount, G.GLAccountDescription FROM SdTransactions AS T  LEFT JOIN GarletorGLCodes AS G ON G.ProductID=T.ProductID WHERE T.ProductID IS NOT NULL AND T.ProductID IN (SELECT ProductID FROM GarleTorProducts (NOLOCK) WHERE ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WHERE PT.ProductTypeType=" + 1.ToString() + ")) AND DateEffective >= @PreviousDayEndDate AND DateEffective <= @SelectedDayEndDate AND G.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + str + " GROUP BY G.GLAccount, G.GLAccountDescription  ORDER BY G.GLAccount ASC";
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
                foreach (DataRow row in (InternalDataCollectionBase)HelperClass.GetDataSetTable(HelperClass.GetDataSet2(cmdText, intParams)).Rows)
                {
                    DailyRevenueVSBudget.GlCodes glCodes3 = new DailyRevenueVSBudget.GlCodes();
                    glCodes3.GlCode = Utils.SQLObjectGetString(row[0]);
                    glCodes3.GLAccountDescription = Utils.SQLObjectGetString(row[1]);
                    glCodesList.Add(glCodes3);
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
            foreach (DBParam pParameter in pParameters)
            {
                DBParam dbParam = pParameter;
                stringBuilder.Append("DECLARE " + dbParam.Name);
                stringBuilder.Append(" AS " + dbParam.DBType.ToString());
                stringBuilder.Append(" SET " + dbParam.Name);
                stringBuilder.Append("=");
                switch (dbParam.DBType)
                {
                    case DbType.String:
                        stringBuilder.Append("'" + dbParam.Value?.ToString() + "'");
                        break;
                    case DbType.Time:
                        string str = ((DateTime)dbParam.Value).ToString("HH:mm:ss.fff", (IFormatProvider)CultureInfo.InvariantCulture);
                        stringBuilder.Append("'" + str + "'");
                        break;
                    case DbType.DateTime:
                        string dateString1 = ((DateTime)dbParam.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", (IFormatProvider)CultureInfo.InvariantCulture);
                        stringBuilder.Append("'" + dateString1 + "'");
                        break;
                    case DbType.Date:
                        string dateString2 = ((DateTime)dbParam.Value).ToString("yyyy-MM-dd");
                        stringBuilder.Append("=" + dateString2);
                        break;
                    default:
                        stringBuilder.Append(dbParam.Value);
                        break;
                }
                stringBuilder.AppendLine();
            }
            return stringBuilder.ToString();
        }

        private ClosedXML mExcelView;
        private List<DailyRevenueVSBudget.DayEndDetails> mDayEnds;
        private int mCol = 1;
        private int mRow = 1;

        public enum TimeFrameEnum
        {
            Day,
            Month,
            Year,
        }

        public struct DayEndDetails
        {
            public int ReconID;
            public DateTime CloseDate;
            public decimal DayEndTotal;
            public string CreatedBy;
            public DateTime CreatedDate;
            public string Description;
        }

        private struct reportInfo
        {
            public int Col;
            public int TotalsStart;
            public int AfterOtherAccomRow;
            public int DaysInMonth;
            public DataRow Data;
            public bool HasConference;
            public decimal TotalLevy;
            public decimal TotalDebtor;
            public decimal TotalPOSProd;
            public decimal TotalOtherAccom;
        }

        public struct GlCodes
        {
            public string GlCode;
            public string GLAccountDescription;
        }

        private struct MealCategory
        {
            public int MealCatID;
            public string GlCode;
            public decimal GlTotalCol2;
            public decimal GlTotalCol3;
            public decimal GlTotalCol4;
        }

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
