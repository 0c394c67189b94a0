/*
 * Checks two views of one day-end's accounting data under the DayEnd and CloseAndPost report
 * types: the printed summary from DayEndAnalysisClass and the posting lines from
 * GarletorAccountingExports.DoSummaryTotals. The helpers build day-end 7 transactions in memory.
 * Each summary row is flattened to one string, and each posting line to its GL code, amounts,
 * flags and transaction IDs, so every test compares plain string arrays. Only the product types
 * are held in the database. Venue settings that a test changes are restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraBex;
using BelraBex.Structs;
using Enums;
using SPMS2CRS;
using Xunit;
using static Enums.ReportAccountingType;

namespace Garletor.Tests
{
    //the day-end accounting summary and the summary posting lines over the same data, day-end 7 closed on 1 December
    public class DayEndSummaryTests
    {
        //product 1 is accommodation, product 2 (expense type) is not
        public DayEndSummaryTests()
        {
            TestDatabase.Reset(
                "INSERT INTO GarletorProductTypes(ProductTypeID,Name,ProductTypeType) VALUES (1,'Rooms',1),(2,'Bar',2)",
                "INSERT INTO GarletorProducts(ProductID,Name,ProductTypeID) VALUES (1,'Suite',1),(2,'Beer',2)");
        }

        #region Data
        //a sale of day-end 7, its tax worked out of the amount
        static AccountingTransStruct sale(int pID, string pGLCode, decimal pAmount, double pPercentage = 15, int pTaxID = 1)
        {
            // Tax is taken out of the inclusive amount and rounded to cents: 115 at 15% gives 115
            // × 15 / 115 = 15.00, and 11.50 gives 1.50.
            return new AccountingTransStruct { TransactionID = pID, ReconID = 7, GLCode = pGLCode, TaxID = pTaxID, TaxPercentage = pPercentage, Amount = pAmount,
                TaxAmount = Math.Round(pAmount * (decimal)pPercentage / (100 + (decimal)pPercentage), 2) };
        }

        //a payment of day-end 7 effective on that day of December, without tax
        static AccountingTransStruct payment(int pID, string pGLCode, decimal pAmount, int pPaymentTypeID, int pDay)
        {
            // EffectiveDate is noon of the given day, so day 1 falls before the 23:59:59 close set
            // by data and day 3 falls after it; this is what separates other payments from
            // deposits.
            return new AccountingTransStruct { TransactionID = pID, ReconID = 7, GLCode = pGLCode, PaymentTypeID = pPaymentTypeID, Amount = pAmount, EffectiveDate = new DateTime(2026, 12, pDay, 12, 0, 0) };
        }

        static AccountingExportStruct data(params AccountingTransStruct[] pTransactions)
        {
            // The balances appear as the 100.00 and 250.50 labels, and every row carries the
            // debtor Cash.
            return new AccountingExportStruct { Transactions = pTransactions.ToList(), Balances = new AccountingBalancesStruct { OpeningBalance = 100, ClosingBalance = 250.5m, CloseDate = new DateTime(2026, 12, 1, 23, 59, 59), Debtor = "Cash" } };
        }

        //each row as its non-empty cells, bold rows marked with *
        static string[] summary(AccountingExportStruct pData, ReportAccountingType pType)
        {
            // Empty cells are dropped, so a blank bold spacer row becomes just "*", and a payment
            // row shows only debtor, GL code and credit.
            return DayEndAnalysisClass.AccountingSummaryExportPrintReport(pData, 7, pType).Rows
                .Select(R => (R.FontBold ? "*" : "") + string.Join(" ", new[] { R.Debtor, R.GLCode, R.InclTax, R.Tax, R.TaxPercentage, R.TotalCredit }.Where(C => !string.IsNullOrEmpty(C)))).ToArray();
        }

        //the rows under a section's heading
        static string[] section(string[] pRows, string pHeading)
        {
            // The heading must equal a whole row, so "*Other" does not match "*Other Payments";
            // rows are taken up to the next bold row, which is the section's total or the next
            // heading.
            return pRows.SkipWhile(R => R != pHeading).Skip(1).TakeWhile(R => !R.StartsWith("*")).ToArray();
        }

        static string[] lines(AccountingExportStruct pData, ReportAccountingType pType)
        {
            // Invariant formatting keeps the decimal point the same on every machine culture; each
            // set flag adds a suffix in the fixed order R, CN, P, D, M, and the transaction IDs
            // follow in brackets, empty for sales lines.
            return GarletorAccountingExports.DoSummaryTotals(pData, pType, 7).Select(L => FormattableString.Invariant($"{L.GLCode} {L.Amount:0.00} {L.TaxAmount:0.00}")
                + (L.IsReturns ? " R" : "") + (L.IsCreditNote ? " CN" : "") + (L.IsPayment ? " P" : "") + (L.IsDepositPayment ? " D" : "") + (L.IsPaymentMade ? " M" : "")
                + " [" + string.Join(",", L.TransIds) + "]").ToArray();
        }

        static AccountingExportStruct dayData()
        {
            // One transaction of each kind: a non-accommodation sale, an accommodation sale, a
            // return, a levy, an expense, a credit note, an other payment on day 1, a deposit on
            // day 3 and a type 20 payment.
            return data(sale(1, "4000", 115) with { ProductID = 2 }, sale(2, "1000", 230) with { ProductID = 1 }, sale(3, "4000", -23) with { ReturnedDate = new DateTime(2026, 12, 1) },
                sale(4, "1200", 11.5m) with { LevyID = 1 }, sale(5, "5000", 23) with { ExpenseTypeID = 40 }, sale(6, "1000 (Credit Note)", 46) with { ExpenseTypeID = 24, CreditNoteID = 1 },
                payment(7, "8400", 200, 3, 1), payment(8, "8410", 100, 4, 3), payment(9, "8500", 50, 20, 1));
        }
        #endregion

        #region Summary and posting lines
        [Fact]
        public void AccountingSummaryExportPrintReport_PrintsTheDayEnd()
        {
            AccountingSummaryExportModel lSummary = DayEndAnalysisClass.AccountingSummaryExportPrintReport(dayData(), 7, DayEnd);

            Assert.Equal(new[] { "100.00", "250.50", "01 Dec 2026", "7" }, new[] { lSummary.Labels.OpenBalanceLabel, lSummary.Labels.CloseBalanceLabel, lSummary.Labels.CloseDateLabel, lSummary.Labels.CloseNoLabel });
            // Sales 230 + 115 plus the 11.50 levy give 356.50, with tax 46.50. The -23 return
            // leaves net sales of 333.50. The 23 expense and the -46 credit note total -23, so
            // revenue is 310.50 with tax 40.50. Payments total 100 + 200 = 300. The accommodation
            // sale is listed before the other sale.
            Assert.Equal(new[] { "*Sales", "Cash 1000 230.00 30.00 15.00", "Cash 4000 115.00 15.00 15.00", "*Levies", "Cash 1200 11.50 1.50 15.00", "*Total 356.50 46.50 0.00", "*",
                "*Returns", "Cash 4000 -23.00 -3.00 15.00", "*Returns Total -23.00 -3.00 0.00", "*", "*Net Sales 333.50 43.50 0.00", "*",
                "*Expenses", "Cash 5000 23.00 3.00 15.00", "*C/N", "Cash 1000 (Credit Note) -46.00 -6.00 15.00", "*Total -23.00 -3.00", "*", "*Total Revenue 310.50 40.50", "*",
                "*Payments", "*Deposits", "Cash 8410 100.00", "*Total 100.00", "*", "*Other Payments", "Cash 8400 200.00", "*Total 200.00", "*", "*Total Payments 300.00", "*",
                "*Payments Made", "Cash 8500 50.00 0.00 0.00", "*", "*" }, summary(dayData(), DayEnd));
        }

        [Fact]
        public void DoSummaryTotals_GivesTheDayEndsLines()
        {
            // Unlike the summary, the lines keep sales in transaction order and carry the credit
            // note as a positive amount. They negate payments and list deposits before other
            // payments and payments made.
            Assert.Equal(new[] { "4000 115.00 15.00 []", "1000 230.00 30.00 []", "1200 11.50 1.50 []", "4000 -23.00 -3.00 R []", "5000 23.00 3.00 []", "1000 (Credit Note) 46.00 6.00 CN [6]",
                "8410 -100.00 0.00 P D [8]", "8400 -200.00 0.00 P [7]", "8500 -50.00 0.00 P M [9]" }, lines(dayData(), DayEnd));
        }

        /// <summary>
        /// DoSummaryTotals is expected to let the exception out, not to return the lines built
        /// before the transaction with no GL code.
        /// </summary>
        [Fact]
        public void DoSummaryTotals_AFailureIsThrown_NotAPartialList()
        {
            //a transaction without a gl code
            Assert.Throws<NullReferenceException>(() => lines(data(sale(1, "1000", 115), sale(2, null, 23)), CloseAndPost));
        }
        #endregion

        #region Sales, levies, returns
        [Fact]
        public void OutsideCloseAndPost_OnlyTheDayEndsAndReversedTransactionsCount()
        {
            // Sale 2 and payment 5 belong to day-end 6, and sale 3 is a day-end 6 reversal.
            AccountingExportStruct lData = data(sale(1, "1000", 115), sale(2, "1000", 230) with { ReconID = 6 }, sale(3, "1000", 46) with { ReconID = 6, IsReversal = true },
                payment(4, "8400", 100, 3, 1), payment(5, "8400", 50, 3, 1) with { ReconID = 6 });

            // DayEnd counts 115 + 46 = 161 with tax 15 + 6 = 21, leaving out the day-end 6 sale
            // that is not a reversal.
            Assert.Equal(new[] { "Cash 1000 161.00 21.00 15.00" }, section(summary(lData, DayEnd), "*Sales"));
            Assert.Equal(new[] { "Cash 8400 100.00" }, section(summary(lData, DayEnd), "*Other Payments"));
            // CloseAndPost takes all three sales, 115 + 230 + 46 = 391, and both payments.
            Assert.Equal(new[] { "Cash 1000 391.00 51.00 15.00" }, section(summary(lData, CloseAndPost), "*Sales"));
            Assert.Equal(new[] { "Cash 8400 150.00" }, section(summary(lData, CloseAndPost), "*Other Payments"));
            Assert.Equal(new[] { "1000 161.00 21.00 []", "8400 -100.00 0.00 P [4]" }, lines(lData, DayEnd));
            // Under CloseAndPost the payment lines stay positive and each payment keeps its own
            // line; DayEnd negates the one payment it keeps.
            Assert.Equal(new[] { "1000 391.00 51.00 []", "8400 100.00 0.00 P [4]", "8400 50.00 0.00 P [5]" }, lines(lData, CloseAndPost));
        }

        [Fact]
        public void SalesAndReturns_SplitByReturnedDate_AccommodationFirst()
        {
            // Product 1 is the accommodation type, so its 4000 sale heads the Sales section
            // although it comes second; the returned date moves sale 3 to Returns even though it
            // shares GL code 4000.
            AccountingExportStruct lData = data(sale(1, "1000", 115) with { ProductID = 2 }, sale(2, "4000", 230) with { ProductID = 1 }, sale(3, "4000", -23) with { ProductID = 1, ReturnedDate = new DateTime(2026, 12, 1) });
            string[] lRows = summary(lData, DayEnd);

            Assert.Equal(new[] { "Cash 4000 230.00 30.00 15.00", "Cash 1000 115.00 15.00 15.00" }, section(lRows, "*Sales"));
            Assert.Equal(new[] { "Cash 4000 -23.00 -3.00 15.00" }, section(lRows, "*Returns"));
            // The lines keep transaction order and give the return its own R line.
            Assert.Equal(new[] { "1000 115.00 15.00 []", "4000 230.00 30.00 []", "4000 -23.00 -3.00 R []" }, lines(lData, DayEnd));
        }

        [Fact]
        public void Sales_SplitByTaxIDAndPercentage()
        {
            // Sales 1 and 4 share GL code, tax ID and percentage; sale 2 differs in percentage and
            // sale 3 in tax ID.
            AccountingExportStruct lData = data(sale(1, "1000", 115), sale(2, "1000", 114, 14), sale(3, "1000", 100, 0, 2), sale(4, "1000", 230));

            // 115 + 230 merge into 345 with tax 45; the other two sales stay apart, the zero-rated
            // one with 0.00 tax.
            Assert.Equal(new[] { "Cash 1000 345.00 45.00 15.00", "Cash 1000 114.00 14.00 14.00", "Cash 1000 100.00 0.00 0.00" }, section(summary(lData, DayEnd), "*Sales"));
            Assert.Equal(new[] { "1000 345.00 45.00 []", "1000 114.00 14.00 []", "1000 100.00 0.00 []" }, lines(lData, DayEnd));
        }

        [Fact]
        public void Levies_HaveTheirOwnSection()
        {
            AccountingExportStruct lData = data(sale(1, "1000", 115), sale(2, "1200", 11.5m) with { LevyID = 1 }, sale(3, "1200", 23) with { LevyID = 1 });
            string[] lRows = summary(lData, CloseAndPost);

            Assert.Equal(new[] { "Cash 1000 115.00 15.00 15.00" }, section(lRows, "*Sales"));
            // Both levies merge under 1200: 11.50 + 23 = 34.50, with tax 1.50 + 3 = 4.50; the
            // total of 149.50 adds the 115 sale.
            Assert.Equal(new[] { "Cash 1200 34.50 4.50 15.00" }, section(lRows, "*Levies"));
            Assert.Contains("*Total 149.50 19.50 0.00", lRows);
            Assert.Equal(new[] { "1000 115.00 15.00 []", "1200 34.50 4.50 []" }, lines(lData, CloseAndPost));
        }
        #endregion

        #region Expenses, credit notes, others
        [Fact]
        public void Expenses_PaymentTypesNegatedOutsideCloseAndPost_OthersOnlyInCloseAndPost()
        {
            // The type 40 and type 17 expenses set ExcludeFromOthers; the third expense, type 40
            // without the flag, is the one whose placement changes.
            AccountingExportStruct lData = data(sale(1, "5000", 23) with { ExpenseTypeID = 40, ExcludeFromOthers = true }, sale(2, "5100", 46) with { ExpenseTypeID = 17, ExcludeFromOthers = true },
                sale(3, "5200", 11.5m) with { ExpenseTypeID = 40 });

            Assert.Equal(new[] { "Cash 5000 23.00 3.00 15.00", "Cash 5100 46.00 6.00 15.00", "Cash 5200 11.50 1.50 15.00" }, section(summary(lData, DayEnd), "*Expenses"));
            // CloseAndPost drops the unflagged 5200 expense from the Expenses section.
            Assert.Equal(new[] { "Cash 5000 23.00 3.00 15.00", "Cash 5100 46.00 6.00 15.00" }, section(summary(lData, CloseAndPost), "*Expenses"));
            // The type 17 expense comes out negated with the P flag; the type 40 expenses stay
            // positive.
            Assert.Equal(new[] { "5000 23.00 3.00 []", "5100 -46.00 -6.00 P []", "5200 11.50 1.50 []" }, lines(lData, DayEnd));
        }

        [Fact]
        public void CreditNotes_OnlyOutsideCloseAndPost_ThenAmongOthers()
        {
            AccountingExportStruct lData = data(sale(1, "1000", 115), sale(2, "1000 (Credit Note)", 46) with { ExpenseTypeID = 24, CreditNoteID = 1 });

            // The summary shows the credit note negated, -46 with -6 tax.
            Assert.Equal(new[] { "Cash 1000 (Credit Note) -46.00 -6.00 15.00" }, section(summary(lData, DayEnd), "*C/N"));
            Assert.DoesNotContain("*C/N", summary(lData, CloseAndPost));
            Assert.Equal("1000 (Credit Note) 46.00 6.00 CN [2]", lines(lData, DayEnd)[1]);
            // Index 1 is the credit note line, after the sale; it is positive under DayEnd and
            // negative under CloseAndPost.
            Assert.Equal("1000 (Credit Note) -46.00 -6.00 CN [2]", lines(lData, CloseAndPost)[1]);
        }

        [Fact]
        public void OthersAndGrandTotal_OnlyInCloseAndPost()
        {
            // Sale 2 is a type 40 expense without ExcludeFromOthers, and sale 4 is one with it.
            AccountingExportStruct lData = data(sale(1, "1000", 230), sale(2, "7000", 115) with { ExpenseTypeID = 40 }, payment(3, "8400", 100, 3, 1),
                sale(4, "7000", 23) with { ExpenseTypeID = 40, ExcludeFromOthers = true });
            string[] lRows = summary(lData, CloseAndPost);

            // Only the unflagged expense appears under Other.
            Assert.Equal(new[] { "Cash 7000 115.00 15.00 15.00" }, section(lRows, "*Other"));
            // 468.00 is the sum of all four amounts: 230 + 115 + 100 + 23.
            Assert.Contains("*Grand Total 468.00", lRows);
            Assert.DoesNotContain(summary(lData, DayEnd), R => R == "*Other" || R.StartsWith("*Grand Total"));
            // The line for the other expense comes last, after the payment.
            Assert.Equal(new[] { "1000 230.00 30.00 []", "7000 23.00 3.00 []", "8400 100.00 0.00 P [3]", "7000 115.00 15.00 []" }, lines(lData, CloseAndPost));
        }

        [Fact]
        public void AdjustNegativeAmount_NegatesInCloseAndPost_AndPaymentsMadeAlways()
        {
            // Sales 3 and 4 are expenses of types 17 and 40; the last assertion checks them.
            AccountingExportStruct lData = data(sale(1, "1000", 115) with { AdjustNegativeAmount = true }, payment(2, "8500", 50, 20, 1) with { AdjustNegativeAmount = true },
                sale(3, "7000", 23) with { ExpenseTypeID = 17 }, sale(4, "7100", 11.5m) with { ExpenseTypeID = 40 });

            // AdjustNegativeAmount turns the sale into -115 with -15 tax, but only under
            // CloseAndPost.
            Assert.Equal(new[] { "Cash 1000 -115.00 -15.00 15.00" }, section(summary(lData, CloseAndPost), "*Sales"));
            Assert.Equal(new[] { "Cash 1000 115.00 15.00 15.00" }, section(summary(lData, DayEnd), "*Sales"));
            // The type 20 payment shows -50 even under DayEnd, where it would otherwise show
            // 50.00, as in the full day-end test.
            Assert.Equal(new[] { "Cash 8500 -50.00 0.00 0.00" }, section(summary(lData, DayEnd), "*Payments Made"));
            // Skipping the sale and payment lines leaves the type 17 expense, negated with P and
            // its ID, and the type 40 expense, positive.
            Assert.Equal(new[] { "7000 -23.00 -3.00 P [3]", "7100 11.50 1.50 []" }, lines(lData, CloseAndPost).Skip(2));
        }
        #endregion

        #region Payments
        [Fact]
        public void Payments_DepositsAfterTheCloseDate_OtherPaymentsUpToIt()
        {
            // Payments 2 and 3 are effective after the close and payment 1 before it; payments 1
            // and 2 share GL code 8400.
            AccountingExportStruct lData = data(payment(1, "8400", 200, 3, 1), payment(2, "8400", 300, 3, 3), payment(3, "8410", 100, 4, 3));
            string[] lRows = summary(lData, DayEnd);

            // The split follows the effective date, not the GL code or the payment type, so 8400
            // appears in both sections; the total of 600 is 300 + 100 + 200.
            Assert.Equal(new[] { "Cash 8400 300.00", "Cash 8410 100.00" }, section(lRows, "*Deposits"));
            Assert.Equal(new[] { "Cash 8400 200.00" }, section(lRows, "*Other Payments"));
            Assert.Contains("*Total Payments 600.00", lRows);
            Assert.Equal(new[] { "8400 -300.00 0.00 P D [2]", "8410 -100.00 0.00 P D [3]", "8400 -200.00 0.00 P [1]" }, lines(lData, DayEnd));
        }

        [Fact]
        public void PaymentsMade_AreType20WithoutInvoice()
        {
            // Both payments are type 20; only the second has an invoice.
            AccountingExportStruct lData = data(payment(1, "8500", 50, 20, 1), payment(2, "8500", 80, 20, 1) with { InvoiceID = 5 });

            Assert.Equal(new[] { "Cash 8500 50.00 0.00 0.00" }, section(summary(lData, CloseAndPost), "*Payments Made"));
            // The invoiced payment moves to Other Payments, yet both posting lines still carry M,
            // with the invoiced one first.
            Assert.Equal(new[] { "Cash 8500 80.00" }, section(summary(lData, CloseAndPost), "*Other Payments"));
            Assert.Equal(new[] { "8500 80.00 0.00 P M [2]", "8500 50.00 0.00 P M [1]" }, lines(lData, CloseAndPost));
        }

        [Fact]
        public void PostPaymentsSummary_OneLinePerGLCode()
        {
            // Two GL codes with two payments each; payments 3 and 4 fall after the close.
            AccountingExportStruct lData = data(payment(1, "8400", 200, 3, 1), payment(2, "8400", 300, 3, 1), payment(3, "8410", 100, 4, 3), payment(4, "8410", 50, 4, 3));
            // ActiveVenue is shared by every test, so the flag is saved here and restored in
            // finally.
            bool lPostPaymentsSummary = GarletorCache.ActiveVenue.PostPaymentsSummary;
            try
            {
                GarletorCache.ActiveVenue.PostPaymentsSummary = false;
                Assert.Equal(new[] { "8410 100.00 0.00 P D [3]", "8410 50.00 0.00 P D [4]", "8400 200.00 0.00 P [1]", "8400 300.00 0.00 P [2]" }, lines(lData, CloseAndPost));
                GarletorCache.ActiveVenue.PostPaymentsSummary = true;
                // With the flag set, lines merge per GL code: 100 + 50 = 150 with IDs 3 and 4, and
                // 200 + 300 = 500 with IDs 1 and 2; deposits still come first.
                Assert.Equal(new[] { "8410 150.00 0.00 P D [3,4]", "8400 500.00 0.00 P [1,2]" }, lines(lData, CloseAndPost));
            }
            finally
            {
                GarletorCache.ActiveVenue.PostPaymentsSummary = lPostPaymentsSummary;
            }
        }
        #endregion

        #region Supplier invoices
        [Fact]
        public void SupplierInvoices_RowsUnderTheSuppliersGLCode()
        {
            AccountingExportStruct lData = data();
            // With Transactions null, the summary is printed from GRVInvoices alone.
            lData.Transactions = null;
            // Fresh leaves IsExclusive false and Farm sets it.
            lData.GRVInvoices = new List<GRVInvoiceStruct>
            {
                new GRVInvoiceStruct { SupplierName = "Fresh", CostOfSales = 115, CostOfSalesTax = 15, DeliveryFee = 23, DeliveryFeeTax = 3, Discount = -11.5m, DiscountTax = -1.5m },
                new GRVInvoiceStruct { SupplierName = "Farm", IsExclusive = true, CostOfSales = 230, CostOfSalesTax = 30, GeneralExpenses = 46, GeneralExpensesTax = 6 }
            };
            string lSuppliersGLCode = GarletorCache.ActiveVenue.SuppliersGLCode;
            try
            {
                // The heading row shows this GL code with the total 372.50 = 115 + 200 + 46 + 23 -
                // 11.50.
                GarletorCache.ActiveVenue.SuppliersGLCode = "2000";
                // Farm's exclusive cost of sales shows as 230 less its 30 tax, that is 200 with
                // 0.00 tax. The rows are per category across both suppliers. SkipWhile keeps
                // everything from the heading onward, so no further rows may follow these.
                Assert.Equal(new[] { "*2000 372.50", "C.O.S. (Incl.) 15.00 115.00", "C.O.S. (Excl.) 0.00 200.00", "General Expenses 6.00 46.00", "Delivery Fee 3.00 23.00", "Discount -1.50 -11.50" },
                    summary(lData, DayEnd).SkipWhile(R => R != "*2000 372.50"));
            }
            finally
            {
                GarletorCache.ActiveVenue.SuppliersGLCode = lSuppliersGLCode;
            }
        }
        #endregion
    }
}
