/*
 * Checks the covers report end to end. Each test seeds the database with one user, two revenue
 * centres and a terminal in each, adds tabs with one sale apiece, runs Covers.CoversReport, and
 * compares the text rows after blank rows are dropped.
 */
using System;
using System.Linq;
using TorteBex.POS_And_Stock;
using TorteBex.ReportConverter;
using Xunit;

namespace Garletor.Tests
{
    public class CoversTests
    {
        static void seed(params string[] pTabs)
        {
            // Resets the database to the shared rows plus the given tab rows.
            TestDatabase.Reset(new[]
            {
                "INSERT INTO SdUsers VALUES (1,'ann','Ann','Smith')",
                "INSERT INTO GarletorPOSRevenueCentres VALUES (1,'Bar'),(2,'Restaurant')",
                "INSERT INTO SdPOSTerminals VALUES ('T1',1),('T2',2)"
            }.Concat(pTabs).ToArray());
        }

        //a tab with one sale of the amount (tax 15 %) on its terminal
        static string[] tab(int pID, string pDate, int pCovers, decimal pAmount, string pTerminal = "T1")
        {
            // Tax is the 15% share of a tax-inclusive amount. For example, 115 gives Tax1 = 15,
            // which leaves 100 excluding tax.
            return new[]
            {
                $"INSERT INTO SdPosTabs(PosTabID,Name,Open_POSTerminalID,DateCreated,Covers,UserID,IsDeleted) VALUES ({pID},'Table {pID}','{pTerminal}','{pDate}',{pCovers},1,0)",
                $"INSERT INTO SdTransactions(TransactionID,PosTabID,ProductID,Amount,Tax1,POSTerminalIDs,DateCreated) VALUES ({pID},{pID},1,{pAmount},{pAmount * 15 / 115},'{pTerminal}','{pDate}')"
            };
        }

        static string[][] rowsOf(Report pReport)
        {
            // Drops rows whose cells are all empty, so the indexes in the assertions count only
            // rows with text. ColumnHeaderRows still indexes the unfiltered rows.
            return pReport.Rows.Where(R => R.Any(C => C != "")).ToArray();
        }

        [Fact]
        public void CoversReport_ListsTabsWithDayTotalsAndGrandTotal()
        {
            //a day's tabs stay together, across revenue centres; the averages are sales over covers
            seed(tab(1, "2026-12-01 12:00:00", 2, 115).Concat(tab(2, "2026-12-01 13:00:00", 4, 57.5m)).Concat(tab(3, "2026-12-02 19:00:00", 3, 230)).Concat(tab(5, "2026-12-01 11:00:00", 2, 46, "T2"))
                .Concat(new[] { "INSERT INTO SdPosTabs(PosTabID,Name,Open_POSTerminalID,DateCreated,Covers,UserID,IsDeleted) VALUES (4,'Deleted','T1','2026-12-01 14:00:00',9,1,1)" }).ToArray());

            Report lReport = new Covers().CoversReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 2));

            string[][] lRows = rowsOf(lReport);
            Assert.Equal("Covers", lReport.Title);
            // Only the sheet's first row is a header.
            Assert.Equal(new[] { 0 }, lReport.ColumnHeaderRows);
            Assert.Equal(new[] { "Table 1", "T1", "Bar" }, lRows[1].Take(3));
            // The average is 115 / 2 = 57.50.
            Assert.Equal(new[] { "Ann Smith", "2", "115.00", "100.00", "0.00", "0.00", "57.50" }, lRows[1].Skip(4));
            // The T2 tab from 11:00 is listed after both T1 tabs of that day.
            Assert.Equal(new[] { "Table 5", "T2", "Restaurant" }, lRows[3].Take(3));
            // Deleted tab 4 and its 9 covers are left out, so the day shows 2+4+2 = 8 covers,
            // 218.50 in sales and 218.50 / 8 = 27.3125, printed as 27.31.
            Assert.Equal(new[] { "Totals :", "8", "218.50", "190.00", "0.00", "0.00", "27.31" }, lRows[4].Skip(4));
            Assert.Equal("Table 3", lRows[5][0]);
            Assert.Equal(new[] { "Totals :", "3", "230.00", "200.00", "0.00", "0.00", "76.67" }, lRows[6].Skip(4));
            // Both days together give 11 covers and 448.50 in sales, and 448.50 / 11 is printed as
            // 40.77.
            Assert.Equal(new[] { "Totals :", "11", "448.50", "390.00", "0.00", "0.00", "40.77" }, lRows[7].Skip(4));
            // The 8 rows are the header, three tabs and a total for the first day, one tab and a
            // total for the second day, and the grand total.
            Assert.Equal(8, lRows.Length);
        }

        [Fact]
        public void CoversReport_OneDayHasNoGrandTotal_AndNoCoversGiveNoAverage()
        {
            seed(tab(1, "2026-12-01 12:00:00", 0, 115).Concat(tab(2, "2026-12-01 13:00:00", 4, 50)).ToArray());

            string[][] lRows = rowsOf(new Covers().CoversReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 1)));

            // A tab with zero covers shows an average of 0.00.
            Assert.Equal("0.00", lRows[1][10]);
            Assert.Equal("12.50", lRows[2][10]);
            Assert.Equal(new[] { "Totals :", "4", "165.00" }, lRows[3].Skip(4).Take(3));
            // The day average divides 165 by 4, the covers of the other tab, because the first tab
            // adds none.
            Assert.Equal("41.25", lRows[3][10]);
            // The 4 rows are the header, two tabs and the day total; a single day gets no grand
            // total.
            Assert.Equal(4, lRows.Length);
        }
    }
}
