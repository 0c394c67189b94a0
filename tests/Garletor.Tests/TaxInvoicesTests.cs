using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using BelraBex;
using Enums;
using Newtonsoft.Json.Linq;
using SageOneStandIn;
using Xunit;

namespace Garletor.Tests
{
    public class TaxInvoicesTests : IDisposable
    {
        /// <summary>
        /// The process-wide venue and the two settings it held on entry, restored in Dispose.
        /// </summary>
        readonly GarletorVenueInfo mVenue;
        readonly int mSystem, mCashSaleID;
        /// <summary>
        /// Null until the first post; the invoices the server receives are read back through its
        /// Invoices list.
        /// </summary>
        SageOneServer mServer;

        //an opening balance (1) and three invoices of export 2: an account's (10), a guest's with an allocated deposit (11), a walk-in's (12); one of export 3 (13)
        public TaxInvoicesTests()
        {
            // The mappings give account 1 customer 77 and its guid, product 1 selection 55,
            // expense type 5 selection 66, and tax ID 1 tax type 3 with code VAT15; product 2 has
            // no GL code row.
            TestDatabase.Reset(
                "INSERT INTO SdAccounts VALUES (1,'Acme Ltd','ACC001')",
                "INSERT INTO SdContacts VALUES (1,'Jane','Doe')",
                "INSERT INTO GarletorProductTypes(ProductTypeID,Name,ProductTypeType) VALUES (1,'Food',1)",
                "INSERT INTO GarletorProducts(ProductID,Name,ProductTypeID) VALUES (1,'Burger',1),(2,'Wine',1)",
                "INSERT INTO GarletorExpenseTypes VALUES (5,0)",
                "INSERT INTO GarletorGLCodes VALUES (1,'1000','Food sales',1,NULL,NULL,NULL),(1,'2000','Accommodation',NULL,5,NULL,NULL)",
                "INSERT INTO GarletorPastelMappings(Pastel_InternalID,InternalGuid,AccountID,ProductID,ExpenseTypeID,TaxID,InternalCode) VALUES (77,'11111111-1111-1111-1111-111111111111',1,NULL,NULL,NULL,NULL),(55,NULL,NULL,1,NULL,NULL,NULL),(66,NULL,NULL,NULL,5,NULL,NULL),(3,NULL,NULL,NULL,NULL,1,'VAT15')",
                "INSERT INTO GarletorAccountingCloses(Report,AccountingSystem,CloseDate) VALUES (1,1,'2026-11-30 00:00:00')",
                "INSERT INTO SdTransactions(TransactionID,ProductID,ExpenseTypeID,PaymentTypeID,Amount,Tax1,UnitPrice,Tax1Perc,Tax1_TaxID,TaxTypeID,Quantity,DateCreated,DateEffective,BankDate) VALUES "
                    + "(1,1,NULL,NULL,115,15,115,15,1,1,1,'2026-12-01 12:00:00','2026-12-01 12:00:00',NULL),(2,1,NULL,NULL,115,15,115,15,1,1,1,'2026-12-01 13:00:00','2026-12-01 13:00:00',NULL),"
                    + "(3,NULL,5,NULL,1150,150,1150,15,1,1,1,'2026-12-01 14:00:00','2026-12-01 14:00:00',NULL),(4,NULL,5,NULL,2300,300,2300,15,1,1,1,'2026-11-20 10:00:00','2026-11-20 10:00:00',NULL),"
                    + "(5,1,NULL,NULL,115,15,115,15,1,1,1,'2026-12-02 19:00:00','2026-12-02 19:00:00',NULL),(6,2,NULL,NULL,115,15,57.5,15,1,1,2,'2026-12-03 19:00:00','2026-12-03 19:00:00',NULL),"
                    + "(7,NULL,5,NULL,500,0,500,0,NULL,NULL,1,'2026-10-01 10:00:00','2026-10-01 10:00:00',NULL),"
                    + "(8,NULL,NULL,1,-200,0,-200,0,NULL,NULL,1,'2026-11-25 10:00:00',NULL,'2026-11-25 10:00:00'),(9,NULL,NULL,1,-100,0,-100,0,NULL,NULL,1,'2026-12-05 10:00:00',NULL,'2026-12-05 10:00:00')",
                "INSERT INTO SdInvoices VALUES (1,'2026-10-01 10:00:00','2026-10-01 00:00:00','Opening balance',1,NULL,NULL,1),(10,'2026-12-01 15:00:00','2026-12-01 00:00:00','Conference',1,NULL,NULL,2),"
                    + "(11,'2026-12-02 20:00:00','2026-12-02 00:00:00','Room 4',NULL,4,1,2),(12,'2026-12-03 20:00:00','2026-12-03 00:00:00','Walk-in',NULL,NULL,NULL,2),(13,'2026-12-04 20:00:00','2026-12-04 00:00:00','Next export',1,NULL,NULL,3)",
                "INSERT INTO SxInvoiceTransaction VALUES (1,7,500,0,0,'2026-10-01 10:00:00',1),(1,8,-200,0,1,'2026-11-25 10:00:00',1),(1,9,-100,0,1,'2026-12-05 10:00:00',1),"
                    + "(10,1,115,0,0,'2026-12-01 15:00:00',2),(10,2,115,0,0,'2026-12-01 15:00:00',2),(10,3,1150,0,0,'2026-12-01 15:00:00',2),"
                    + "(11,4,460,0,1,'2026-12-02 20:00:00',2),(11,4,230,0,1,'2026-12-02 20:00:00',3),(11,5,115,0,0,'2026-12-02 20:00:00',2),(12,6,115,0,0,'2026-12-03 20:00:00',2),(13,5,115,0,0,'2026-12-04 20:00:00',3)");
            //the venue is loaded once per process: set what the tests need, restored after
            mVenue = GarletorCache.ActiveVenue;
            mSystem = mVenue.AccountingSystem;
            mCashSaleID = mVenue.PastelCashSaleID;
            mVenue.AccountingSystem = (int)Systems.PASTEL;
            mVenue.PastelCashSaleID = 900;
        }

        public void Dispose()
        {
            mVenue.AccountingSystem = mSystem;
            mVenue.PastelCashSaleID = mCashSaleID;
            mServer?.Stop();
        }

        static List<JObject> build(bool pDetailed, int pStartExportID, int pAccountID = -1)
        {
            List<JObject> lInvoices = null;
            // The false first argument builds without posting; the message is ignored, and the
            // call must report success.
            Assert.True(GarletorAccountingExports.TaxInvoices(false, ref lInvoices, pDetailed, pStartExportID, 2, out string lMessage, pAccountID));
            return lInvoices;
        }

        bool post(out List<JObject> pInvoices, out string pMessage, bool pDetailed = false)
        {
            if (mServer == null)
            {
                // The server address comes from the SageOneUrl app setting.
                mServer = new SageOneServer(ConfigurationManager.AppSettings["SageOneUrl"]).Start();
            }
            pInvoices = null;
            return GarletorAccountingExports.TaxInvoices(true, ref pInvoices, pDetailed, 1, 2, out pMessage);
        }

        static JObject invoice(List<JObject> pInvoices, string pInvoiceID)
        {
            return pInvoices.Single(I => (string)I["InvoiceID"] == pInvoiceID);
        }

        static string[] ids(IEnumerable<JObject> pInvoices)
        {
            return pInvoices.Select(I => (string)I["InvoiceID"]).ToArray();
        }

        //description, quantity, total, exclusive and tax of each line, sorted
        static string[] lines(JObject pInvoice)
        {
            // The lines are sorted as strings, so the check does not depend on the order the
            // invoice holds them in.
            return pInvoice["Lines"].Select(L => FormattableString.Invariant($"{L["Description"]} {L["Quantity"]} {(decimal)L["Total"]:0.00} {(decimal)L["Exclusive"]:0.00} {(decimal)L["Tax"]:0.00}")).OrderBy(L => L).ToArray();
        }

        //invoice:id of each link the posts recorded
        static string[] links()
        {
            // Mapping rows with an InvoiceID are the links that posting records, holding the
            // server's ID in Pastel_InternalID.
            return GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT InvoiceID, Pastel_InternalID FROM GarletorPastelMappings WHERE InvoiceID IS NOT NULL ORDER BY InvoiceID"))
                .Rows.Cast<DataRow>().Select(R => R[0] + ":" + R[1]).ToArray();
        }

        [Fact]
        public void TaxInvoices_BuildsAnInvoicePerInvoiceRow()
        {
            List<JObject> lInvoices = build(false, 1);

            // Invoice 13 belongs to export 3, past the range end of 2.
            Assert.Equal(new[] { "1", "10", "11", "12" }, ids(lInvoices));
            JObject lInvoice = invoice(lInvoices, "10");
            Assert.Equal("10 / Conference", (string)lInvoice["Reference"]);
            Assert.Equal(new DateTime(2026, 12, 1), (DateTime)lInvoice["Date"]);
            Assert.Equal(77, (int)lInvoice["CustomerId"]);
            Assert.Equal(new Guid("11111111-1111-1111-1111-111111111111"), (Guid)lInvoice["CustomerGuid"]);
            Assert.Equal("Acme Ltd", (string)lInvoice["Debtor"]);
            // Transactions 1 and 2, both product 1, merge into one Food sales line of quantity 2,
            // where 230 = 200 + 30 tax; the expense type 5 charge maps to Accommodation, where
            // 1150 = 1000 + 150.
            Assert.Equal(new[] { "Accommodation 1 1150.00 1000.00 150.00", "Food sales 2 230.00 200.00 30.00" }, lines(lInvoice));
            JToken lLine = lInvoice["Lines"].Single(L => (string)L["Code"] == "1000");
            Assert.Equal(new[] { 55, 3 }, new[] { (int)lLine["SelectionId"], (int)lLine["TaxTypeId"] });
            Assert.Equal("VAT15", (string)lLine["TaxTypeCode"]);
            // The merged line keeps each sale's unit price of 115, not the 230 total.
            Assert.Equal(115m, (decimal)lLine["UnitPriceInclusive"]);
        }

        [Fact]
        public void TaxInvoices_PostsEachInvoiceToSageOne()
        {
            // Adds a zero-quantity expense line of 57.50 to invoice 10.
            TestDatabase.Execute("INSERT INTO SdTransactions(TransactionID,ExpenseTypeID,Amount,Tax1,UnitPrice,Tax1Perc,Tax1_TaxID,TaxTypeID,Quantity) VALUES (10,5,57.5,7.5,57.5,15,1,1,0)",
                "INSERT INTO SxInvoiceTransaction VALUES (10,10,57.5,0,0,'2026-12-01 15:00:00',2)");

            Assert.True(post(out List<JObject> lInvoices, out string lMessage, true));

            Assert.Equal(new[] { "1", "10", "11", "12" }, ids(mServer.Invoices));
            // Invoices 11 and 12 have no account, so they go to cash sale customer 900.
            Assert.Equal(new[] { 77, 77, 900, 900 }, mServer.Invoices.Select(I => (int)I["CustomerId"]));
            Assert.Equal(lInvoices.Select(I => I["Lines"].Count()), mServer.Invoices.Select(I => I["Lines"].Count()));
            //a line of no quantity is built as it is and sent as one of its amounts
            JToken lBuilt = invoice(lInvoices, "10")["Lines"].Single(L => (string)L["TransactionID"] == "10");
            JToken lSent = invoice(mServer.Invoices, "10")["Lines"].Single(L => (string)L["TransactionID"] == "10");
            Assert.Equal(new[] { 0m, 57.5m }, new[] { (decimal)lBuilt["Quantity"], (decimal)lBuilt["UnitPriceInclusive"] });
            Assert.Equal(new[] { 1m, 0m, 0m }, new[] { (decimal)lSent["Quantity"], (decimal)lSent["UnitPriceInclusive"], (decimal)lSent["Total"] });
        }

        /// <summary>
        /// 300.00 is the 500 charge less the 200 payment; the 100 payment dated after the close is
        /// not included.
        /// </summary>
        [Fact]
        public void TaxInvoices_OpeningBalancesOnlyWhenTheRangeStartsAt1()
        {
            //the unallocated charge and the payment allocated before the accounting close
            Assert.Equal(new[] { "Opening Balance 1 300.00 300.00 0.00" }, lines(invoice(build(false, 1), "1")));
            // Starting at export 2 drops the opening-balance invoice 1.
            Assert.Equal(new[] { "10", "11", "12" }, ids(build(false, 2)));
        }

        [Fact]
        public void TaxInvoices_SummaryGroupsLinesThatDetailedKeeps()
        {
            JObject lDetailed = invoice(build(true, 2), "10");

            // Detailed keeps one line per transaction, so the two Food sales stay apart, each with
            // its TransactionID; the summary merges them into 2 lines.
            Assert.Equal(new[] { "Accommodation 1 1150.00 1000.00 150.00", "Food sales 1 115.00 100.00 15.00", "Food sales 1 115.00 100.00 15.00" }, lines(lDetailed));
            Assert.Equal(new[] { "1", "2", "3" }, lDetailed["Lines"].Select(L => (string)L["TransactionID"]).OrderBy(T => T));
            Assert.Equal(2, invoice(build(false, 2), "10")["Lines"].Count());
        }

        /// <summary>
        /// Of transaction 4's 2300, the export 2 allocation of 460 is used: 460 × 15 / 115 = 60
        /// tax, leaving 400 exclusive.
        /// </summary>
        [Fact]
        public void TaxInvoices_AllocatedLinesTakeTheAllocatedAmountOfTheirExport()
        {
            //the deposit of 2300 is allocated 460 on this export, 230 on another; the burger is unallocated
            Assert.Equal(new[] { "Accommodation 1 460.00 400.00 60.00", "Food sales 1 115.00 100.00 15.00" }, lines(invoice(build(false, 2), "11")));
        }

        [Fact]
        public void TaxInvoices_FallBackToTheCashSaleCustomer_CashSales_AndUndefined()
        {
            List<JObject> lInvoices = build(false, 2);

            Assert.Equal(new[] { 900, 900 }, new[] { (int)invoice(lInvoices, "11")["CustomerId"], (int)invoice(lInvoices, "12")["CustomerId"] });
            // Invoice 11 names contact 1 as its debtor although its customer is the cash sale one;
            // invoice 12 has neither an account nor a contact.
            Assert.Equal("Jane Doe", (string)invoice(lInvoices, "11")["Debtor"]);
            Assert.Equal("Cash Sales", (string)invoice(lInvoices, "12")["Debtor"]);
            // The single line is transaction 6, two wines at 57.50: (115 - 15) / 2 = 50 exclusive
            // per unit.
            JToken lLine = invoice(lInvoices, "12")["Lines"].Single();
            // Product 2 has no GL code row, so both the description and the code fall back to
            // Undefined.
            Assert.Equal(new[] { "Undefined", "Undefined" }, new[] { (string)lLine["Description"], (string)lLine["Code"] });
            //two at 57.50 with 15.00 tax in all
            Assert.Equal(50m, (decimal)lLine["UnitPriceExclusive"]);
        }

        [Fact]
        public void TaxInvoices_AccountFilter()
        {
            // Account 1 owns invoices 1, 10 and 13; invoice 13 lies past export 2.
            Assert.Equal(new[] { "1", "10" }, ids(build(false, 1, 1)));
        }

        [Fact]
        public void TaxInvoices_PostRecordsTheLinks_AndASecondPostLeavesThemOut()
        {
            Assert.True(post(out List<JObject> lInvoices, out string lMessage));

            // The server numbers the invoices 1 to 4 in posting order, and each number is stored
            // against its invoice.
            Assert.Equal(new[] { "1:1", "10:2", "11:3", "12:4" }, links());
            // Once linked, a built invoice carries the server ID.
            Assert.Equal(2, (int)invoice(build(false, 1), "10")["ID"]);
            Assert.True(post(out lInvoices, out lMessage));
            // Linked invoices are not built again, so the second post sends nothing and the server
            // still holds four.
            Assert.Empty(lInvoices);
            Assert.Equal(4, mServer.Invoices.Count);
        }

        [Fact]
        public void TaxInvoices_RejectedPostReturnsFalseWithTheMessage()
        {
            // With no cash sale customer, the invoices without an account have no customer.
            mVenue.PastelCashSaleID = -1;

            Assert.False(post(out List<JObject> lInvoices, out string lMessage));

            Assert.Equal("The invoice's customer is required.", lMessage);
            // Invoices 1 and 10, under account 1's customer, keep their links; neither of the
            // other invoices is linked.
            Assert.Equal(new[] { "1:1", "10:2" }, links());
        }

        [Fact]
        public void TaxInvoices_NothingIsPostedWithoutAnAccountingSystem()
        {
            mVenue.AccountingSystem = (int)Systems.NONE;

            // The call still succeeds and builds all four invoices, but sends none and records no
            // links.
            Assert.True(post(out List<JObject> lInvoices, out string lMessage));

            Assert.Equal(4, lInvoices.Count);
            Assert.Empty(mServer.Invoices);
            Assert.Empty(links());
        }
    }
}
