/*
 * Tests the day-end list and the revenue-versus-budget report against seeded day-end rows. Each
 * row closes at 23:00 on the day of the month equal to its ID. Each test seeds before it reads,
 * and every print asks for the report with IncludeComp set.
 */
using System;
using System.Linq;
using TorteBex.ReportConverter;
using TorteBex.Revenue;
using Xunit;

namespace Garletor.Tests
{
    public class DailyRevenueTests
    {
        static void seed(params int[] pReconIDs)
        {
            // The ID becomes a single date digit, so only IDs 1 to 9 give a valid close date;
            // every row has a day-end total of 100 and user 1.
            TestDatabase.Reset(pReconIDs.Select(ID => $"INSERT INTO SdSalesRecon(SalesReconID,SalesReconDate,DayEndTotal,CreatedUserID) VALUES ({ID},'2026-12-0{ID} 23:00:00',100,1)").ToArray());
        }

        static Report print(int pReconID)
        {
            return new DailyRevenueVSBudget().printRevenueVSBudget(new DailyRevenueVSBudget.DailyRevenueDetails { ReconID = pReconID, IncludeComp = true });
        }

        [Fact]
        public void LoadDayEnds_ListsNewestFirstWithDescriptions()
        {
            seed(1, 3, 2);

            var lDayEnds = new DailyRevenueVSBudget().LoadDayEnds();

            // The rows are seeded out of order as 1, 3, 2 but listed 3, 2, 1; each description is
            // the ID, a dash, then the close date and time.
            Assert.Equal(new[] { "3 - 03/12/2026 23:00:00", "2 - 02/12/2026 23:00:00", "1 - 01/12/2026 23:00:00" }, lDayEnds.Select(D => D.Description));
            Assert.Equal(new DateTime(2026, 12, 3, 23, 0, 0), lDayEnds[0].CloseDate);
            // Passing 3 gives the same IDs as the parameterless call when exactly three day-ends
            // exist.
            Assert.Equal(lDayEnds.Select(D => D.ReconID), new DailyRevenueVSBudget().LoadDayEnds(3).Select(D => D.ReconID));
        }

        [Fact]
        public void PrintRevenueVSBudget_UnlicensedReportHoldsHeaderAndTitle()
        {
            seed(1, 2);

            Report lReport = print(2);

            Assert.Equal("Daily Revenue vs Budget by Revenue Centre - Day-end # 2", lReport.Title);
            Assert.Equal(2, lReport.Descriptions.Count);
            Assert.Equal(new DateTime(2026, 12, 2, 23, 0, 0), lReport.StartDate);
            // The report holds only the header row, and that row is also the only column-header
            // row, at index 0.
            Assert.Equal(new[] { new[] { "", "TODAY", "MONTH TO DATE", "YEAR TO DATE" } }, lReport.Rows);
            Assert.Equal(new[] { 0 }, lReport.ColumnHeaderRows);
        }

        [Fact]
        public void PrintRevenueVSBudget_FirstReportsAndOthersNeedAPreviousDayEnd()
        {
            seed(1, 4);
            // Day-end 1 prints even though no earlier row exists.
            Assert.Equal("Daily Revenue vs Budget by Revenue Centre - Day-end # 1", print(1).Title);

            seed(3, 4);
            // With only rows 3 and 4, day-end 3 has no earlier day-end and yields null, while 4
            // prints; an ID with no row throws InvalidOperationException.
            Assert.Null(print(3));
            Assert.NotNull(print(4));
            Assert.Throws<InvalidOperationException>(() => print(5));
        }
    }
}
