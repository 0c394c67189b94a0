/*
 * Builds tax-invoice JSON objects from the invoice tables for a range of export IDs and, when
 * asked, posts each one to the accounting web service. TaxInvoices first reads opening-balance
 * invoices (only when the range starts at export 1), then reads ordinary invoice lines. It groups
 * the line rows into one JObject per invoice, each with a "Lines" array, and adds them to the
 * caller's list. The posting step runs after both reads and after the database handler is
 * disposed. For each posted invoice it stores the returned ID through addLink, so the mapping
 * subqueries can find that invoice later. Any exception is logged and turns into a false result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SBase;

namespace BelraBex
{
	public partial class GarletorAccountingExports
	{
		#region Invoices

        /// <summary>
        /// Exports the invoices.
        /// </summary>
        /// <param name="pDoPost">A boolean indicating whether the invoices should be only built or posted.</param>
        /// <param name="pObjList">This reference object holds the invoices that are posted to Pastel.  It doesn't hold them all, but the lenght of the list is the count of invoices that have been posted.</param>
        /// <param name="pIsDetailedReport">True for a detailed report, false for a summary report.</param>
        /// <param name="pStartExportID">Export ID to start at (corresponds to a value in SdInvoices.Pastel_ExportID).</param>
        /// <param name="pExportID">Export ID to end at (corresponds to a value in SdInvoices.Pastel_ExportID).</param>
        /// <param name="pMessage">Holds the type of error message.</param>
        /// <param name="pAccountID">AccountID to post (if only one specific AccountID should be posted), default is -1.</param>
        public static bool TaxInvoices(bool pDoPost, ref List<JObject> pObjList, bool pIsDetailedReport, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            // Keeps the post flag in the class-level static mIsPost, so it outlives this call and
            // is shared by the whole class.
            mIsPost = pDoPost;
            pMessage = "";
            JObject jInvLine = new JObject();
            JObject jInvoice = new JObject();
            JObject jResponse = new JObject();
            // The caller's list is replaced, not appended to, so anything it held before the call
            // is dropped.
            pObjList = new List<JObject>();
            JArray jaInvLines = new JArray();
            string sSQL = "";
            // Collects an InvoiceID and export-ID pair for each invoice read, across both the
            // opening-balance pass and the invoice pass.
            List<InvDetail> invList = new List<InvDetail>();
            string sAccountsTable = GarletorCache.GetSharedTableName("SdAccounts");
            string sContactsTable = GarletorCache.GetSharedTableName("SdContacts");
            // Customer mapping: the first mapping row with a non-null Pastel_InternalID for the
            // invoice's account is used; if there is none, the mapping for the same reservation
            // and contact is used instead.
            string sMappings = "isnull((SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WHERE GarletorPastelMappings.Pastel_InternalID IS NOT NULL AND GarletorPastelMappings.AccountID = I.AccountID), (SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WHERE GarletorPastelMappings.ReservationID = I.ReservationID and GarletorPastelMappings.contactid = I.contactid))";
            // Same account-first, then reservation-and-contact fallback as sMappings, but it
            // returns the InternalGuid column.
            string sMappingsGuid = "isnull((SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WHERE GarletorPastelMappings.InternalGuid IS NOT NULL AND GarletorPastelMappings.AccountID = I.AccountID), (SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WHERE GarletorPastelMappings.ReservationID = I.ReservationID and GarletorPastelMappings.contactid = I.contactid))";
            // The invoice's own mapping row is filled by addLink after a successful post, so a
            // non-null value here marks an invoice the service already knows.
            string sMappingsInvoice = "(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WHERE GarletorPastelMappings.InvoiceID = I.InvoiceID)";
            string sMappingsGuidInvoice = "(SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WHERE GarletorPastelMappings.InvoiceID = I.InvoiceID)";
            IDatabase db;

            try
            {
            using (db = DatabaseHandler.GetDatabaseHandler())
            {
                #region Opening Balanes
                // Opening balances are built only when the export range starts at 1, and only from
                // invoices whose Pastel_ExportID equals InvoiceReport.OB.
                if (pStartExportID == 1)
                {
                    // Column order matters because the reader below uses ordinals: 0 InvoiceID, 2
                    // IssueDate, 3 Comments, 4 customer mapping ID, 5 invoice mapping ID, 6
                    // ReservationID, 7 debtor name, 8 ContactID, 9 AccountID, 10 Pastel_ExportID,
                    // 11 AccountNumber, 12 balance sum, 13 customer guid, 14 invoice guid.
                    sSQL = "SELECT I.InvoiceID,I.DateCreated,I.IssueDate,I.Comments,"+sMappings+","+sMappingsInvoice+",I.ReservationID,"
                        + "ISNULL((SELECT Name FROM " + sAccountsTable + " WHERE " + sAccountsTable + ".AccountID = I.AccountID),(SELECT(ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '')) FROM " + sContactsTable + " WHERE " + sContactsTable + ".ContactID = I.ContactID))"
                        + ",I.ContactID,I.AccountID,I.Pastel_ExportID"
                        + ",(SELECT AccountNumber FROM " + sAccountsTable + " WHERE " + sAccountsTable + ".AccountID=I.AccountID)"
                        + ",(SELECT SUM(SxInvoiceTransaction.Amount) FROM SxInvoiceTransaction WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false)
                        + " AND SxInvoiceTransaction.InvoiceID=I.InvoiceID AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false)
                        + " OR (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and SxInvoiceTransaction.DateCreated<=@Date AND SxInvoiceTransaction.TransactionID in "
                        + "(select TransactionID from SdTransactions where ((ExpenseTypeID is not null and DateEffective<=@Date) or (PaymentTypeID is not null and BankDate<=@Date))))))"
                        + ","+sMappingsGuid+","+sMappingsGuidInvoice+" "
                        + "FROM SdInvoices I WHERE " + getIDString("I", pStartExportID, pExportID) + exludeUploaded("InvoiceID", "I.InvoiceID")
                        + (pAccountID > 0 ? " AND I.AccountID=" + pAccountID.ToString() : "") + " AND I.Pastel_ExportID = "+((int)InvoiceReport.OB);

                    db.CreateCommand(sSQL);
                    db.SetCommandTimeout(0);
                    // @Date caps the balance sum. Allocated links count only if they were created
                    // on or before this closed accounting date. Their transaction must also be
                    // effective, for expenses, or banked, for payments, by that date. Unallocated
                    // links always count.
                    db.AddParameter("@Date", DbType.DateTime, GetClosedAccountingDate((int)InvoiceReport.OB, (int)Systems.PASTEL), ParameterDirection.Input);

                    using (var r = db.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            var intInvoiceID = db.SQLGetId(r, 0);

                            jInvoice = new JObject();

                            jInvoice["InvoiceID"] = intInvoiceID.ToString();

                            // Get the dates
                            jInvoice["DueDate"] = db.SQLGetDateTime(r, 2);
                            // Both the due date and the invoice date come from IssueDate;
                            // DateCreated (column 1) is selected but not read here.
                            jInvoice["Date"] = jInvoice["DueDate"];

                            // Get the references
                            jInvoice["Reference"] = trimName(jInvoice["InvoiceID"] + " / " + db.SQLGetString(r, 3));

                            // Get the debtor code
                            int intControlID = db.SQLGetId(r, 4);
                            var sMappingsGuidControlID = db.SQLGetGuid(r, 13);
                            string sDebtor = db.SQLGetString(r, 7);

                            // With PostSummary on, any invoice that has a contact is posted
                            // against the venue's guest control account instead of its own
                            // mapping.
                            if (GarletorCache.ActiveVenue.PostSummary && db.SQLGetId(r, 8) > 0)
                            {
                                intControlID = GarletorCache.ActiveVenue.PastelGuestControlID;

                                sMappingsGuidControlID = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                            }

                            // Invoices with no usable mapped customer ID fall back to the venue's
                            // cash-sale account. The guid is checked separately below, so the ID
                            // and the guid can come from different sources.
                            if (intControlID <= 0)
                            {
                                intControlID = GarletorCache.ActiveVenue.PastelCashSaleID;
                            }

                            if (GarletorCache.GuidIsNullOrEmpty(sMappingsGuidControlID))
                            {
                                sMappingsGuidControlID = GarletorCache.ActiveVenue.PastelCashSaleGuid;
                            }

                            if (String.IsNullOrEmpty(sDebtor))
                            {
                                sDebtor = "Cash Sales";
                            }

                            jInvoice["CustomerId"] = intControlID;
                            jInvoice["CustomerGuid"] = sMappingsGuidControlID;

                            var intID = db.SQLGetId(r, 5);

                            jInvoice["ID"] = intID > 0 ? intID : 0;
                            jInvoice["InternalGuid"] = db.SQLGetGuid(r, 14);
                            jInvoice["ResID"] = db.SQLGetId(r, 6).ToString();
                            jInvoice["Debtor"] = sDebtor;
                            jInvoice["AccID"] = db.SQLGetId(r, 9).ToString();
                            jInvoice["Pastel_ExportID"] = db.SQLGetId(r, 10).ToString();
                            jInvoice["AccountNumber"] = db.SQLGetString(r, 11);
                            jInvoice["Inclusive"] = true;

                            InvDetail ivd;

                            // The ID was stored as a string a few lines up; the JToken cast turns
                            // it back into an int for the InvDetail record.
                            ivd.InvoiceID = (int)jInvoice["InvoiceID"];
                            ivd.Pastel_ExportID = (int)jInvoice["Pastel_ExportID"];

                            invList.Add(ivd);

                            // Add blank lines
                            jInvoice["Lines"] = new JArray();
                            jaInvLines = new JArray();

                            // Each opening-balance invoice gets exactly one untaxed line. The
                            // line's total, inclusive and exclusive prices all equal the summed
                            // amount from column 12, so the tax and tax percentages stay 0.
                            jInvLine = new JObject();

                            jInvLine["LineType"] = Convert.ToInt32(InvoiceLineType.StandardLine);
                            jInvLine["Description"] = "Opening Balance";
                            jInvLine["Quantity"] = 1;
                            jInvLine["TaxTypeId"] = 0;
                            jInvLine["TaxTypeCode"] = "NONE";
                            jInvLine["SelectionId"] = GarletorCache.ActiveVenue.PastelCreateItemID;
	                        jInvLine["SelectionGuid"] = GarletorCache.ActiveVenue.PastelCreateItemGuid;
                            jInvLine["Total"] = db.SQLGetDecimal(r, 12);
                            jInvLine["UnitPriceInclusive"] = jInvLine["Total"];
                            jInvLine["UnitPriceExclusive"] = jInvLine["Total"];
                            jInvLine["Exclusive"] = jInvLine["UnitPriceExclusive"];
                            jInvLine["Tax"] = 0;
                            jInvLine["TaxPercentageNonDivided"] = 0;
                            jInvLine["TaxPercentage"] = 0;
                            jInvLine["IsCharge"] = true;
                            jInvLine["Code"] = "Undefined";
                            jInvLine["pIsAccom"] = false;
                            jInvLine["TaxID"] = -1;

                            jaInvLines.Add(jInvLine);

                            jInvoice["Lines"] = jaInvLines;

	                        pObjList.Add(jInvoice);
                        }
                    }
                }
                #endregion

                #region Invoices
                // Main line query. Ordinals 0 to 11 match the opening-balance query. Then come 12
                // GL description, 13 quantity, 14 TaxTypeID and 15 the item mapping ID. In
                // detailed mode each row is one transaction link. In summary mode the rows are
                // grouped, and the quantity is summed.
                sSQL = "SELECT I.InvoiceID,I.DateCreated,I.IssueDate,I.Comments,"+sMappings+","+sMappingsInvoice+",I.ReservationID,"
                        + "ISNULL((SELECT Name FROM " + sAccountsTable + " WHERE " + sAccountsTable + ".AccountID = I.AccountID),(SELECT(ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '')) FROM " + sContactsTable + " WHERE " + sContactsTable + ".ContactID = I.ContactID))"
                        + ",I.ContactID,I.AccountID,I.Pastel_ExportID"
                        + ",(SELECT AccountNumber FROM " + sAccountsTable + " WHERE " + sAccountsTable + ".AccountID=I.AccountID)"
                        + ",G.GLAccountDescription"
                        + "," + (pIsDetailedReport ? "T.Quantity" : "SUM(T.Quantity)") + ",T.TaxTypeID";
                #region Get Mapping
                // Item mapping: it picks an open mapping (CloseID null) for any expense type,
                // product or levy that shares this row's GL account in GarletorGLCodes.
                sSQL += ",(SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WHERE ((GarletorPastelMappings.ExpenseTypeID IN (SELECT G2.ExpenseTypeID FROM GarletorGLCodes G2 WITH (NOLOCK) WHERE G.GLAccount=G2.GLAccount))"
                            + "OR (GarletorPastelMappings.ProductID IN (SELECT G2.ProductID FROM GarletorGLCodes G2 WITH (NOLOCK) WHERE G.GLAccount=G2.GLAccount))"
                            + "OR (GarletorPastelMappings.LevyID IN (SELECT G2.LevyID FROM GarletorGLCodes G2 WITH (NOLOCK) WHERE G.GLAccount=G2.GLAccount))) AND GarletorPastelMappings.CloseID IS NULL)";
                #endregion
                // Summary with PostSummary: columns 16 to 20 become averaged unit prices and
                // summed totals. For example, rows of 200 for qty 2 and 100 for qty 1 give 300/3 =
                // 100 inclusive per unit.
                if (!pIsDetailedReport && GarletorCache.ActiveVenue.PostSummary)
                {
                    sSQL += ",(sum(T.Amount)/sum(T.Quantity)),sum(T.Amount)"
                        + ",((sum(T.Amount)-sum(Tax1))/sum(T.Quantity)),(sum(T.Amount)-sum(T.Tax1)),sum(T.Tax1)";
                }
                else
                {
                    // Otherwise the exclusive unit price is UnitPrice minus tax per unit. For
                    // example, UnitPrice 115, Quantity 2 and Tax1 30 give 115 − 15 = 100. A
                    // quantity of 0 turns the division into NULL, so the whole Tax1 is subtracted.
                    sSQL += ",T.UnitPrice," + (pIsDetailedReport ? "(T.UnitPrice*T.Quantity)" : "sum(T.UnitPrice*T.Quantity)")
                        + ",(T.UnitPrice-ISNULL(" + (pIsDetailedReport ? "T.Tax1/NULLIF(T.Quantity,0)" : "sum(T.Tax1)/NULLIF(sum(T.Quantity),0)") + ",T.Tax1))," + (pIsDetailedReport ? "((T.UnitPrice*T.Quantity)-T.Tax1),T.Tax1" : "(sum(T.UnitPrice*T.Quantity)-sum(T.Tax1)),sum(T.Tax1)");
                }

                // Columns 21 to 23 hold the linked amount and split it by the tax rate. For
                // example, an amount of 115 at Tax1Perc 15 gives tax 115×15/115 = 15 and exclusive
                // 100. These feed allocated lines.
                if (!pIsDetailedReport)
                {
                    sSQL += ",sum(X.Amount),(sum(X.Amount)-(sum(X.Amount)*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))),(sum(X.Amount)*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))";
                }
                else
                {
                    sSQL += ",X.Amount,(X.Amount-(X.Amount*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))),(X.Amount*(cast(T.Tax1Perc as decimal(12,2))/(100+cast(T.Tax1Perc as decimal(12,2)))))";
                }

                // Column 24 is Tax1Perc and 25 is the GL account. Column 26 is true only when the
                // first product on this GL code has a product type whose ProductTypeType is not
                // EXPENSE. A GL code with no product maps to −1 and yields false. Column 27 is the
                // tax ID and 28 is X.IsAllocated.
                sSQL += ",T.Tax1Perc,G.GLAccount,ISNULL(CASE WHEN ISNULL((SELECT TOP 1 GarletorGLCodes.ProductID FROM GarletorGLCodes WHERE GarletorGLCodes.GLAccount = G.GLAccount), -1) IN "
                    + "(SELECT GarletorProducts.ProductID FROM GarletorProducts WHERE GarletorProducts.ProductTypeID NOT IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes WHERE GarletorProductTypes.ProductTypeType = "
                    + ((int)ProductTypeTypes.EXPENSE).ToString() + ")) THEN " + DatabaseHandler.SQLBoolean(true) + " ELSE " + DatabaseHandler.SQLBoolean(false) + " END, " + DatabaseHandler.SQLBoolean(false) + "),T.Tax1_TaxID"
                    + ",X.IsAllocated";
                // The detailed-only columns 29 to 39 are inserted here. Because of that, every
                // ordinal after them shifts by 11 between detailed and summary mode.
                if (pIsDetailedReport)
                {
                    sSQL += ",X.DateCreated,T.DateCreated,T.DateEffective,T.Comments,T.ProductID,ISNULL((SELECT " + sAccountsTable + ".Name FROM " + sAccountsTable + " WHERE " + sAccountsTable + ".AccountID = T.AccountID), "
                        + "(SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM " + sContactsTable + " WHERE " + sContactsTable + ".ContactID = T.ContactID))"
                        + ",T.ExpenseTypeID,T.PaymentTypeID,T.TransactionID,T.BankDate,T.LevyID";
                }
                // These trailing columns are the GL mapping guid (40 or 29), the tax mapping code
                // (41 or 30) and the customer guid (42 or 31); ReturnedDate follows as 43 or 32.
                sSQL += ",(SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WHERE GarletorPastelMappings.GLAccount=G.GLAccount AND GarletorPastelMappings.CloseID IS NULL),(SELECT TOP 1 GarletorPastelMappings.InternalCode FROM GarletorPastelMappings WHERE GarletorPastelMappings.TaxID=T.Tax1_TaxID)"
                        +","+sMappingsGuid;

                sSQL += ",T.ReturnedDate";

                // gl2 finds a GL code that matches the transaction's product and the revenue group
                // of its POS terminal. POSTerminalIDs is used when set, otherwise TerminalID is
                // used.
                string gl2 = "(SELECT TOP 1 G2.GLAccount FROM " + GarletorCache.GetSharedTableName("GarletorGlCodes") + " G2 (NOLOCK) WHERE (T.ProductID IS NOT NULL AND G2.ProductID = T.ProductID AND ((T.POSTerminalIDs IS NOT NULL OR T.TerminalID IS NOT NULL) AND G2.POSRevenueID=((CASE WHEN T.POSTerminalIDs IS NULL THEN (SELECT RevGroup FROM SdPOSTerminals PTS WHERE PTS.TerminalNo = T.TerminalID) ELSE (SELECT RevGroup FROM SdPOSTerminals PTS WHERE PTS.TerminalNo = T.POSTerminalIDs) END)))))";
                // In the join, a GL code with a POSRevenueID applies only when gl2 finds a code
                // and that code's POSRevenueID equals the terminal's revenue group. A GL code
                // without one applies only when gl2 finds nothing. Levy transactions join on
                // LevyID alone.
                sSQL += " FROM SdInvoices I INNER JOIN SxInvoiceTransaction X ON X.InvoiceID=I.InvoiceID INNER JOIN SdTransactions T ON T.TransactionID=X.TransactionID LEFT OUTER JOIN GarletorGLCodes G ON "
                    + "(((T.ProductID > 0 AND T.ProductID=G.ProductID) OR (T.ExpenseTypeID > 0 AND T.ExpenseTypeID=G.ExpenseTypeID)) AND ((G.POSRevenueID IS NOT NULL AND " + gl2
                    + " IS NOT NULL AND G.POSRevenueID=((CASE WHEN T.POSTerminalIDs IS NULL THEN (SELECT RevGroup FROM SdPOSTerminals PTS WHERE PTS.TerminalNo = T.TerminalID) ELSE (SELECT RevGroup FROM SdPOSTerminals PTS WHERE PTS.TerminalNo = T.POSTerminalIDs) END))) OR (G.POSRevenueID IS NULL AND " + gl2
                    + " IS NULL))) OR T.LevyID=G.LevyID WHERE " + getIDString("I", pStartExportID, pExportID) + exludeUploaded("InvoiceID", "I.InvoiceID")
                    + (pAccountID > 0 ? " AND I.AccountID=" + pAccountID.ToString() : "")
                    + " AND I.Pastel_ExportID>1 AND ((T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL)"
                    + " OR ((T.ExpenseTypeID IS NOT NULL) AND T.ExpenseTypeID IN ("
                    + "SELECT GarletorExpenseTypes.ExpenseTypeID FROM GarletorExpenseTypes WHERE GarletorExpenseTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + ") AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.REFUND_UNDERPAYMENT).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.EXPENSE_OPENING_BALANCE).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.OPENING_BALANCE).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.CLOSING_BALANCE).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.REFUND_EXPENSES).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.REFUND_DEPOSIT).ToString() + " AND X.IsAllocated = " + DatabaseHandler.SQLBoolean(false)
                    + ") OR ((T.ExpenseTypeID IS NOT NULL) AND T.ExpenseTypeID IN "
                    + "(SELECT GarletorExpenseTypes.ExpenseTypeID FROM GarletorExpenseTypes WHERE GarletorExpenseTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(false) + ") AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.REFUND_UNDERPAYMENT).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.EXPENSE_OPENING_BALANCE).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.OPENING_BALANCE).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.CLOSING_BALANCE).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.REFUND_EXPENSES).ToString() + " AND T.ExpenseTypeID<>" + ((int)ExpenseTypes.REFUND_DEPOSIT).ToString() + " AND X.IsAllocated = "
                        + DatabaseHandler.SQLBoolean(true) + " AND X.Pastel_ExportID = I.Pastel_ExportID)) AND T.Cancel_TransactionID IS NULL"
                    + " AND X.IsCancelled = " + DatabaseHandler.SQLBoolean(false);

                // Summary grouping. Without PostSummary, UnitPrice and Tax1 are grouped too, so
                // different prices stay on separate lines. X.Amount and X.IsAllocated are also
                // grouped, so allocated and unallocated amounts never merge.
                if (!pIsDetailedReport)
                {
                    sSQL += " GROUP BY I.InvoiceID,I.DateCreated,I.IssueDate,I.Comments,I.AccountID,I.ReservationID,I.ContactID,I.Pastel_ExportID,G.GLAccount,G.GLAccountDescription,T.Tax1_TaxID";
                    if (!GarletorCache.ActiveVenue.PostSummary)
                    {
                        sSQL += ",T.UnitPrice,T.Tax1";
                    }
                    sSQL += ",T.Tax1Perc,T.TaxTypeID,X.Amount,X.IsAllocated,T.ReturnedDate";
                }

                // The ordering by InvoiceID is what lets the loop below group consecutive rows
                // into one invoice object.
                sSQL += " ORDER BY I.InvoiceID";

                // −1 marks "no invoice started yet", so the first row starts an invoice without
                // flushing an empty one.
                int intLastInvoiceID = -1;

                db.CreateCommand(sSQL);
                db.SetCommandTimeout(0);

                using (var r = db.ExecuteReader())
                {
                    while (r.Read())
                    {
                        var intInvoiceID = db.SQLGetId(r, 0);

                        // When the invoice ID changes, the lines gathered so far are attached to
                        // the previous invoice and it is added to the list. After that, the header
                        // for the new invoice is built from this row.
                        if (intLastInvoiceID != intInvoiceID)
                        {
                            if (intLastInvoiceID > 0)
                            {
                                jInvoice["Lines"] = jaInvLines;

	                            pObjList.Add(jInvoice);
                            }

                            intLastInvoiceID = intInvoiceID;

                            jaInvLines = new JArray();

                            jInvoice = new JObject();

                            jInvoice["InvoiceID"] = intInvoiceID.ToString();

                            // Get the dates
                            jInvoice["DueDate"] = db.SQLGetDateTime(r, 2);
                            jInvoice["Date"] = jInvoice["DueDate"];

                            // Get the references
                            jInvoice["Reference"] = trimName(jInvoice["InvoiceID"] + " / " + db.SQLGetString(r, 3));

                            // Get the debtor code
                            int intControlID = db.SQLGetId(r, 4);
                            // Column 31 in summary mode becomes 42 in detailed mode because of the
                            // 11 detailed-only columns.
                            var sMappingsGuidControlID = db.SQLGetGuid(r, pIsDetailedReport ? 42 : 31);
                            string sDebtor = db.SQLGetString(r, 7);

                            // Same customer fallbacks as the opening-balance pass: the guest
                            // control account under PostSummary when a contact exists, then cash
                            // sale for a missing ID or guid, and then the debtor name "Cash
                            // Sales".
                            if (GarletorCache.ActiveVenue.PostSummary && db.SQLGetId(r, 8) > 0)
                            {
                                intControlID = GarletorCache.ActiveVenue.PastelGuestControlID;

                                sMappingsGuidControlID = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                            }

                            if (intControlID <= 0)
                            {
                                intControlID = GarletorCache.ActiveVenue.PastelCashSaleID;
                            }

                            if (GarletorCache.GuidIsNullOrEmpty(sMappingsGuidControlID))
                            {
                                sMappingsGuidControlID = GarletorCache.ActiveVenue.PastelCashSaleGuid;
                            }

                            if (String.IsNullOrEmpty(sDebtor))
                            {
                                sDebtor = "Cash Sales";
                            }

                            jInvoice["CustomerId"] = intControlID;
                            jInvoice["CustomerGuid"] = sMappingsGuidControlID;

                            var intID = db.SQLGetId(r, 5);

                            jInvoice["ID"] = intID > 0 ? intID : 0;
                            jInvoice["ResID"] = db.SQLGetId(r, 6).ToString();
                            jInvoice["Debtor"] = sDebtor;
                            jInvoice["ContactID"] = db.SQLGetId(r, 8).ToString();
                            jInvoice["AccID"] = db.SQLGetId(r, 9).ToString();
                            jInvoice["Pastel_ExportID"] = db.SQLGetId(r, 10).ToString();
                            jInvoice["AccountNumber"] = db.SQLGetString(r, 11);
                            jInvoice["Inclusive"] = true;

                            InvDetail ivd;

                            ivd.InvoiceID = (int)jInvoice["InvoiceID"];
                            ivd.Pastel_ExportID = (int)jInvoice["Pastel_ExportID"];

                            invList.Add(ivd);

                            jInvoice["Lines"] = new JArray();
                        }

                        // An allocated link stands for only part of a transaction. Its line uses
                        // the link amount with quantity 1 instead of the transaction's unit price
                        // and quantity.
                        var bIsAllocated = r.GetBoolean(28);

                        jInvLine = new JObject();

                        jInvLine["LineType"] = Convert.ToInt32(InvoiceLineType.StandardLine);
                        jInvLine["Description"] = db.SQLGetString(r, 12);
                        if (String.IsNullOrEmpty((string)jInvLine["Description"]))
                        {
                            jInvLine["Description"] = "Undefined";
                        }

                        if (bIsAllocated)
                        {
                            jInvLine["Quantity"] = 1;
                        }
                        else
                        {
                            if (pIsDetailedReport)
                            {
                                // In detailed mode the raw quantity column is read as a 16-bit
                                // integer, and NULL becomes 0; summary mode reads the summed value
                                // through SQLGetId.
                                jInvLine["Quantity"] = r.IsDBNull(13) ? 0 : r.GetInt16(13);
                            }
                            else
                            {
                                jInvLine["Quantity"] = db.SQLGetId(r, 13);
                            }
                        }

                        var intTaxTypeID = db.SQLGetId(r, 14);

                        jInvLine["SelectionId"] = db.SQLGetId(r, 15);
                        jInvLine["SelectionGuid"] = db.SQLGetGuid(r, pIsDetailedReport ? 40 : 29);

                        // Allocated lines take their inclusive, exclusive and tax values from the
                        // link-amount split (21 to 23); other lines use the transaction-based
                        // columns 16 to 20.
                        if (bIsAllocated)
                        {
                            jInvLine["UnitPriceInclusive"] = db.SQLGetDecimal(r, 21);
                            jInvLine["Total"] = jInvLine["UnitPriceInclusive"];
                            jInvLine["UnitPriceExclusive"] = db.SQLGetDecimal(r, 22);
                            jInvLine["Exclusive"] = jInvLine["UnitPriceExclusive"];
                            jInvLine["Tax"] = db.SQLGetDecimal(r, 23);
                        }
                        else
                        {
                            jInvLine["UnitPriceInclusive"] = db.SQLGetDecimal(r, 16);
                            jInvLine["Total"] = db.SQLGetDecimal(r, 17);
                            jInvLine["UnitPriceExclusive"] = db.SQLGetDecimal(r, 18);
                            jInvLine["Exclusive"] = db.SQLGetDecimal(r, 19);
                            jInvLine["Tax"] = db.SQLGetDecimal(r, 20);
                        }
                        jInvLine["TaxPercentageNonDivided"] = Convert.ToDouble(r.IsDBNull(24) ? 0 : r.GetDouble(24));
                        // Converts the percentage to a fraction, so 15 becomes 0.15. The undivided
                        // value is also passed to getTaxTypeID together with the row's TaxTypeID.
                        jInvLine["TaxPercentage"] = Convert.ToDouble(jInvLine["TaxPercentageNonDivided"])/100;
                        jInvLine["TaxTypeId"] = getTaxTypeID(intTaxTypeID, Convert.ToDouble(jInvLine["TaxPercentageNonDivided"]));
                        jInvLine["TaxTypeCode"] = db.SQLGetString(r, pIsDetailedReport ? 41 : 30);
                        jInvLine["Code"] = db.SQLGetString(r, 25);
                        jInvLine["IsCharge"] = true;
                        jInvLine["pIsAccom"] = Convert.ToBoolean(db.SQLGetId(r, 26));
                        jInvLine["TaxID"] = db.SQLGetId(r, 27);

                        if (String.IsNullOrEmpty((string)jInvLine["Code"]))
                        {
                            jInvLine["Code"] = "Undefined";
                        }

                        if (pIsDetailedReport)
                        {

                            // An allocated line is dated by when its link was created; other lines
                            // use the transaction's creation date.
                            if (bIsAllocated)
                            {
                                jInvLine["Created"] = db.SQLGetDateTime(r, 29);
                            }
                            else
                            {
                                jInvLine["Created"] = db.SQLGetDateTime(r, 30);
                            }
                            jInvLine["Effective"] = db.SQLGetDateTime(r, 31);
                            jInvLine["Comments"] = db.SQLGetString(r, 32);
                            jInvLine["ProductID"] = db.SQLGetId(r, 33);
                            jInvLine["AllocatedTo"] = db.SQLGetString(r, 34);
                            jInvLine["ExpenseTypeID"] = db.SQLGetId(r, 35).ToString();
                            jInvLine["PaymentTypeID"] = db.SQLGetId(r, 36).ToString();
                            jInvLine["TransactionID"] = db.SQLGetId(r, 37).ToString();
                            jInvLine["BankDate"] = db.SQLGetDateTime(r, 38);
                            jInvLine["LevyID"] = db.SQLGetId(r, 39).ToString();
                            jInvLine["ReturnedDate"] = db.SQLGetDateTime(r, 43);
                        }

                        jaInvLines.Add(jInvLine);
                    }

                    // The last invoice is never flushed inside the loop, so it is added here once
                    // the reader is exhausted.
                    if (intLastInvoiceID>0)
                    {
                        jInvoice["Lines"] = jaInvLines;

	                    pObjList.Add(jInvoice);
                    }
                }
                #endregion
            }

                #region Transact
                // Posting runs only when asked and when the venue has an accounting system
                // configured. It uses every invoice in the list, including the opening balances.
                if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != (int)Systems.NONE)
                {
                    foreach (var jInvoiceToPost in pObjList)
                    {
                        // Invoices whose Lines array is empty are skipped. Each opening-balance
                        // invoice always has one line.
                        if (((JArray)jInvoiceToPost["Lines"]).Count > 0)
                        {
                            var sResp = "";

                            // The invoice goes through fixSageQTYBug before it is sent. On failure
                            // the response text becomes pMessage and the method stops. Invoices
                            // already posted in this loop keep the links that were written for
                            // them.
                            if (!getWebResponse("TaxInvoice/Save", fixSageQTYBug(jInvoiceToPost), ref sResp, pExportID))
                            {
                                pMessage = sResp;

                                return false;
                            }

                            // The service reply must contain a numeric "ID". It is stored against
                            // the InvoiceID, which later fills the invoice mapping columns in
                            // these queries.
                            jResponse = JObject.Parse(sResp);

	                        var structObject = initStruct();
	                        structObject.UpdateFieldName = "Pastel_InternalID";
	                        structObject.Pastel_InternalID = (int) jResponse["ID"];
	                        structObject.InvoiceID = (int) jInvoiceToPost["InvoiceID"];

							if (!addLink(structObject))
                            {
                                pMessage = "Could not map object";

                                return false;
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, from SQL, from parsing or from a cast, is logged and turns into
                // false. pMessage stays empty in that case, and pObjList keeps whatever had been
                // built.
                Utils.WriteLog(ex, Utils.LogType.Error);

                return false;
            }

            return true;
		}
		#endregion
    }
}
