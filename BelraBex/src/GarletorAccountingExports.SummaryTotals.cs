/*
 * Builds the list of accounting export lines for one report by making a fixed series of passes
 * over `pReportData.Transactions`. Each pass selects rows by payment type, expense type, levy,
 * returned date, reconciliation id and reversal flags, and then takes one of two routes. It either
 * groups them by GL code and by each distinct tax pair, getting totals from the balance helpers,
 * or copies a single transaction's own amount. Two pieces of state are shared across passes: the
 * distinct tax pairs collected first, and a per-pass set of GL codes already handled. Sign
 * handling differs between `CloseAndPost` and the other accounting types. `isSales` and
 * `isExpense` hold the row filters used by the sales, returned stock and expense passes.
 */
using System;
using Enums;
using BelraBex.Structs;
using Utils = SBase.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace BelraBex
{
	public partial class GarletorAccountingExports
    {
        /// <summary>
        /// Appends lines in a fixed order: sales, levies, returned stock sales, expenses, credit
        /// notes (non-`CloseAndPost` only), deposits and part payments, payments after the close
        /// date, payments on or before it, `PaymentTypeID` 20 rows without an invoice, and finally
        /// other income (`CloseAndPost` only). Outside `CloseAndPost`, a row is normally taken only
        /// when its `ReconID` equals `pReconID` or it is a reversal. Under `CloseAndPost`, every
        /// row is a candidate. A null or empty `Transactions` list makes every pass skip, so the
        /// result is an empty list.
        /// </summary>
        public static List<AccountingLineItem> DoSummaryTotals(
            AccountingExportStruct pReportData,
            ReportAccountingType pAccountingType,
            int pReconID)
        {
            // Lines are appended in pass order and never reordered, so callers see all sales lines
            // before levy lines, and so on.
            var lvLines = new List<AccountingLineItem>();
            // Any exception from the passes or helpers is logged and then rethrown with `throw;`,
            // keeping the original stack. The caller gets no partial list.
            try
            {
                // Distinct `(TaxID, TaxPercentage)` pairs in first-seen order. Both parts are
                // compared, so rows `(1, 15)`, `(1, 15)`, `(1, 14)` and `(2, 0)` give three pairs.
                // Every grouped pass loops over these pairs, so one GL code can produce a separate
                // line for each tax pair.
                var lvTaxIDs = new List<KeyValuePair<int, double>>();
                var lvCloseIDs = new List<int>();

                #region Fill Tax IDs

                // The same null and empty guard is repeated before every pass, because
                // `Transactions` is read directly from the report each time.
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // Linear scan over the pairs found so far. The percentage is compared with
                        // exact double equality, so 15 and 15.0000001 count as different pairs.
                        if (!lvTaxIDs.Any(K =>
                            K.Key == pReportData.Transactions[i].TaxID &&
                            K.Value == pReportData.Transactions[i].TaxPercentage
                            ))
                        {
                            lvTaxIDs.Add(new KeyValuePair<int, double>(
                                pReportData.Transactions[i].TaxID,
                                pReportData.Transactions[i].TaxPercentage));
                        }

                        if (pAccountingType == ReportAccountingType.CloseAndPost &&
                            pReportData.Transactions[i].InvoiceID > 0 &&
                            !lvCloseIDs.Contains(pReportData.Transactions[i].InvoiceID))
                            lvCloseIDs.Add(pReportData.Transactions[i].InvoiceID);
                    }
                }

                // Adds a `(0, 0)` pair when nothing was collected, so `lvTaxIDs` is never empty
                // and the per-tax loops always have at least one pair to walk.
                if (lvTaxIDs.Count <= 0)
                {
                    lvTaxIDs.Add(new KeyValuePair<int, double>(0, 0));
                }

                #endregion

                #region Sales

                // GL codes already summarised in this pass. The first row carrying a code triggers
                // the totals for the whole list under that code, and later rows with the same code
                // are skipped. The list is recreated before each pass, so the same GL code can
                // appear again in another pass.
                List<string> lvProcessed = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // `isSales` applies the reconciliation gate and keeps only non-payment,
                        // non-levy rows with no qualifying expense type.
                        if (isSales(pReportData.Transactions[i], pAccountingType, pReconID))
                        {
                            // Only rows for which `isDateMinValue(ReturnedDate)` holds are counted
                            // here. The remaining sales rows are summarised separately in the
                            // returned stock pass below.
                            if (isDateMinValue(pReportData.Transactions[i].ReturnedDate) &&
                                !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                            {
                                // The GL code is marked before the tax loop, so all tax pairs for
                                // this code are produced now, and no later row with the same code
                                // repeats them.
                                lvProcessed.Add(pReportData.Transactions[i].GLCode);

                                // One helper call per tax pair. With pairs `[(1,15),(2,0)]`, a GL
                                // code is totalled twice: once for each pair.
                                for (int T = 0; T < lvTaxIDs.Count; T++)
                                {

                                    decimal lvTransTotal = 0;
                                    decimal lvTransTax = 0;

                                    // The helper gets the full transaction list plus the GL code
                                    // and tax pair, and returns the gross total and tax through
                                    // out parameters. `IsExpenseType` is taken from the first row
                                    // seen for this code.
                                    getSalesBalances(
                                        new BalanceStruct
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    IsExpenseType = (pReportData.Transactions[i].ExpenseTypeID > 0),
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = lvTaxIDs[T]
                                                },
                                        out lvTransTotal, out lvTransTax);

                                    // Zero totals are dropped. A GL code whose sales all carry
                                    // `(1,15)` produces a line for that pair only, not for
                                    // `(2,0)`.
                                    if (lvTransTotal != 0)
                                    {
                                        // `AmountExl` is the gross total less tax. For example, a
                                        // total of 115 with 15 tax gives 100. Summary sales lines
                                        // carry no transaction ids.
                                        lvLines.Add(
                                            new AccountingLineItem
                                            {
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                GLDescription = pReportData.Transactions[i].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                                IsRefund = false,
                                                IsReturns = false,
                                                IsCreditNote = false,
                                                TransIds = new List<int>(),
                                                Amount = lvTransTotal,
                                                AmountExl = lvTransTotal - lvTransTax,
                                                TaxAmount = lvTransTax,
                                                TaxPerc = lvTaxIDs[T].Value,
                                                TaxID = lvTaxIDs[T].Key
                                            });
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Levy,PaymentLevy,CreditNote,Other,Refund,Discount,Void,EFT,DebitOrder,ThirdParty,CashPaymentRefund,ExpensePayment
                // Levy pass: non-payment rows with a `LevyID`, grouped per GL code and tax pair
                // through `getBalances` with `IsLevies` set.
                lvProcessed = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {

                        // Reconciliation gate used by most passes: under `CloseAndPost` every row
                        // passes; otherwise only rows reconciled under `pReconID` or flagged as
                        // reversals pass.
                        if (pAccountingType == ReportAccountingType.CloseAndPost ||
                            pReportData.Transactions[i].ReconID == pReconID ||
                            pReportData.Transactions[i].IsReversal)
                        {

                            // Rows for which `isDateMinValue(ReturnedDate)` does not hold never
                            // produce levy lines.
                            if (isDateMinValue(pReportData.Transactions[i].ReturnedDate))
                            {
                                // Payment rows (`PaymentTypeID` above zero) are left to the
                                // payment passes further down.
                                if (pReportData.Transactions[i].PaymentTypeID <= 0)
                                {
                                    // Under `CloseAndPost`, rows with any positive `ExpenseTypeID`
                                    // other than 26 produce nothing in this pass.
                                    if (pAccountingType == ReportAccountingType.CloseAndPost &&
                                        pReportData.Transactions[i].ExpenseTypeID > 0 &&
                                        pReportData.Transactions[i].ExpenseTypeID != 26)
                                    {
                                        //do nothing
                                        //Expenses
                                    }
                                    else if (pAccountingType == ReportAccountingType.CloseAndPost &&
                                        pReportData.Transactions[i].GLCode.EndsWith(" (Credit Note)"))
                                    {
                                        //do nothing			
                                        //credit notes
                                    }
                                    else
                                    {
                                        // Accepts `ExpenseTypeID` 26 only under `CloseAndPost`. In
                                        // other modes, any positive `ExpenseTypeID` is rejected. A
                                        // row with 26 and a `LevyID` therefore yields a levy line
                                        // only when closing and posting.
                                        if ((pAccountingType == ReportAccountingType.CloseAndPost && ((pReportData.Transactions[i].ExpenseTypeID <= 0) ||
                                            pReportData.Transactions[i].ExpenseTypeID == 26)) ||
                                            (pAccountingType != ReportAccountingType.CloseAndPost && pReportData.Transactions[i].ExpenseTypeID <= 0))
                                        {
                                            //Levy Bit
                                            if (pReportData.Transactions[i].LevyID > 0 &&
                                                !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                                            {
                                                // Marks the GL code so other levy rows under the
                                                // same code are not totalled a second time.
                                                lvProcessed.Add(pReportData.Transactions[i].GLCode);

                                                for (int T = 0; T < lvTaxIDs.Count; T++)
                                                {

                                                    decimal lvTransTotal = 0;
                                                    decimal lvTransTax = 0;
                                                    List<int> lvList;

                                                    // `IsLevies` true and `IsCreditNotes` false steer
                                                    // `getBalances` to levy amounts. This overload
                                                    // returns total, tax and an id list through out
                                                    // parameters.
                                                    getBalances(
                                                        new BalanceStruct
                                                        {
                                                            Transactions = pReportData.Transactions,
                                                            GLCode = pReportData.Transactions[i].GLCode,
                                                            IsExpenseType = (pReportData.Transactions[i].ExpenseTypeID > 0),
                                                            ExcludeOthers = true,
                                                            ReconID = pReconID,
                                                            AccountingType = pAccountingType,
                                                            Tax = lvTaxIDs[T],
                                                            IsLevies = true,
                                                            IsCreditNotes = false
                                                        }
                                                        , out lvTransTotal, out lvTransTax, out lvList);

                                                    // Only non-zero levy totals become lines.
                                                    if (lvTransTotal != 0)
                                                    {
                                                        // `IsRefund` is copied from the first row seen for
                                                        // the GL code. `IsReturns` is not set here.
                                                        lvLines.Add(
                                                            new AccountingLineItem
                                                            {
                                                                GLCode = pReportData.Transactions[i].GLCode,
                                                                GLDescription = pReportData.Transactions[i].GLDescription,
                                                                Debtor = pReportData.Balances.Debtor,
                                                                IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                                                IsRefund = pReportData.Transactions[i].IsReFund,
                                                                IsCreditNote = false,
                                                                TransIds = new List<int>(),
                                                                Amount = lvTransTotal,
                                                                AmountExl = lvTransTotal - lvTransTax,
                                                                TaxAmount = lvTransTax,
                                                                TaxPerc = lvTaxIDs[T].Value,
                                                                TaxID = lvTaxIDs[T].Key
                                                            });
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Returned Stock Sales
                // Returned stock pass: the same sales filter as the first pass, but only for rows
                // where `isDateMinValue(ReturnedDate)` is false.
                lvProcessed = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        if (isSales(pReportData.Transactions[i], pAccountingType, pReconID))
                        {
                            // This is the exact complement of the sales pass condition, so each
                            // sales row feeds either the sales totals or the returns totals. A GL
                            // code may still get lines in both passes.
                            if (!isDateMinValue(pReportData.Transactions[i].ReturnedDate) &&
                                !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                            {
                                lvProcessed.Add(pReportData.Transactions[i].GLCode);

                                for (int T = 0; T < lvTaxIDs.Count; T++)
                                {

                                    decimal lvTransTotal = 0;
                                    decimal lvTransTax = 0;

                                    // `IsReturns` true asks `getSalesBalances` for the returned
                                    // portion under this GL code and tax pair.
                                    getSalesBalances(
                                        new BalanceStruct
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    IsExpenseType = (pReportData.Transactions[i].ExpenseTypeID > 0),
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = lvTaxIDs[T],
                                                    IsReturns = true
                                                },
                                        out lvTransTotal, out lvTransTax);

                                    // Non-zero return totals produce lines flagged `IsReturns`.
                                    if (lvTransTotal != 0)
                                    {
                                        lvLines.Add(
                                            new AccountingLineItem
                                            {
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                GLDescription = pReportData.Transactions[i].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                                IsRefund = false,
                                                IsReturns = true,
                                                IsCreditNote = false,
                                                TransIds = new List<int>(),
                                                Amount = lvTransTotal,
                                                AmountExl = lvTransTotal - lvTransTax,
                                                TaxAmount = lvTransTax,
                                                TaxPerc = lvTaxIDs[T].Value,
                                                TaxID = lvTaxIDs[T].Key
                                            });
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Expenses
                // Expense pass: rows accepted by `isExpense`, grouped per GL code and tax pair
                // through `getExpenseBalances`.
                lvProcessed = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // `isExpense` requires a positive `ExpenseTypeID` and no payment type, and
                        // rejects `ExpenseTypeID` 24 in every mode.
                        if (isExpense(pReportData.Transactions[i], pAccountingType, pReconID))
                        {
                            // `ExpenseTypeID` 13 rows and refund rows are excluded from grouping.
                            // They are emitted one per transaction in the deposits and part
                            // payments pass.
                            if (pReportData.Transactions[i].ExpenseTypeID != 13 &&
                                        !pReportData.Transactions[i].IsReFund &&
                                        !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                            {
                                lvProcessed.Add(pReportData.Transactions[i].GLCode);

                                for (int T = 0; T < lvTaxIDs.Count; T++)
                                {

                                    decimal lvTransTotal = 0;
                                    decimal lvTransTax = 0;
                                    // Totals for every transaction under this GL code and tax
                                    // pair, returned through the two out parameters.
                                    getExpenseBalances(
                                        new BalanceStruct
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[i].GLCode,
                                            IsExpenseType = (pReportData.Transactions[i].ExpenseTypeID > 0),
                                            ExcludeOthers = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            Tax = lvTaxIDs[T]
                                        }
                                        , out lvTransTotal, out lvTransTax);

                                    // Same test as `!= 0`: zero totals produce no line.
                                    if (lvTransTotal < 0 || lvTransTotal > 0)
                                    {
                                        // Outside `CloseAndPost`, rows with `ExpenseTypeID` 6, 17,
                                        // 18 or 19 have their total and tax negated. For example,
                                        // 50 with 6.52 tax becomes -50 and -6.52, giving an
                                        // `AmountExl` of -43.48.
                                        if (pAccountingType != ReportAccountingType.CloseAndPost)
                                        {
                                            if (pReportData.Transactions[i].ExpenseTypeID == 6 ||
                                                pReportData.Transactions[i].ExpenseTypeID == 19 ||
                                                pReportData.Transactions[i].ExpenseTypeID == 17 ||
                                                pReportData.Transactions[i].ExpenseTypeID == 18 ||
                                                pReportData.Transactions[i].IsReFund)
                                            {
                                                lvTransTotal = (-1) * lvTransTotal;
                                                lvTransTax = (-1) * lvTransTax;
                                            }
                                        }

                                        // The same four `ExpenseTypeID` values mark the line as a
                                        // payment, whatever the accounting type.
                                        bool lvIsPayment = (pReportData.Transactions[i].ExpenseTypeID == 6 ||
                                                pReportData.Transactions[i].ExpenseTypeID == 19 ||
                                                pReportData.Transactions[i].ExpenseTypeID == 17 ||
                                                pReportData.Transactions[i].ExpenseTypeID == 18);


                                        // `ExpenseTypeID` is carried onto the line so later
                                        // handling can tell these expense lines apart.
                                        lvLines.Add(
                                        new AccountingLineItem
                                        {
                                            GLCode = pReportData.Transactions[i].GLCode,
                                            GLDescription = pReportData.Transactions[i].GLDescription,
                                            Debtor = pReportData.Balances.Debtor,
                                            IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                            IsPayment = lvIsPayment,
                                            ExpenseTypeID = pReportData.Transactions[i].ExpenseTypeID,
                                            IsRefund = pReportData.Transactions[i].IsReFund,
                                            IsCreditNote = false,
                                            TransIds = new List<int>(),
                                            Amount = lvTransTotal,
                                            AmountExl = lvTransTotal - lvTransTax,
                                            TaxAmount = lvTransTax,
                                            TaxPerc = lvTaxIDs[T].Value,
                                            TaxID = lvTaxIDs[T].Key
                                        });

                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Credit Note

                // Credit notes are only emitted here outside `CloseAndPost`. When closing and
                // posting, they come out of the other income pass at the end.
                if (pAccountingType != ReportAccountingType.CloseAndPost)
                {
                    lvProcessed = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < pReportData.Transactions.Count; i++)
                        {
                            // `CloseAndPost` is already excluded by the enclosing test, so a row
                            // passes only by matching `pReconID` or being a reversal.
                            if (pAccountingType == ReportAccountingType.CloseAndPost ||
                                pReportData.Transactions[i].ReconID == pReconID ||
                                pReportData.Transactions[i].IsReversal)
                            {
                                // Only `ExpenseTypeID` 24 rows, grouped per GL code.
                                if (pReportData.Transactions[i].ExpenseTypeID == 24 &&
                                            !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                                {
                                    lvProcessed.Add(pReportData.Transactions[i].GLCode);

                                    for (int T = 0; T < lvTaxIDs.Count; T++)
                                    {
                                        decimal lvTransTotal = 0;
                                        decimal lvTransTax = 0;


                                        List<int> lvList;
                                        // The struct is kept in a variable because the same filter
                                        // is passed to `getCreditNoteTransactions` after the total
                                        // is known.
                                        var lvBalanceStruct = new BalanceStruct
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[i].GLCode,
                                            IsExpenseType = true,
                                            ExcludeOthers = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            Tax = lvTaxIDs[T],
                                            IsLevies = false,
                                            IsCreditNotes = true
                                        };
                                        // `IsCreditNotes` true and `IsLevies` false select credit
                                        // note amounts for this GL code and tax pair.
                                        getBalances(lvBalanceStruct, out lvTransTotal, out lvTransTax, out lvList);
                                        if (lvTransTotal != 0)
                                        {
                                            // Credit note lines set `IsCreditNote` and clear the
                                            // write-off and refund flags, regardless of the source
                                            // row.
                                            var lvNew =
                                                new AccountingLineItem
                                                {
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    GLDescription =
                                                        pReportData.Transactions[i].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor,
                                                    IsWriteOff = false,
                                                    IsRefund = false,
                                                    IsCreditNote = true,
                                                    TransIds = new List<int>(),
                                                    Amount = lvTransTotal,
                                                    AmountExl = lvTransTotal - lvTransTax,
                                                    TaxAmount = lvTransTax,
                                                    TaxPerc = lvTaxIDs[T].Value,
                                                    TaxID = lvTaxIDs[T].Key
                                                };
                                            // The ids come from `getCreditNoteTransactions`, which
                                            // receives the same struct used for the total and the
                                            // line just built. They are added to the line's fresh
                                            // empty list before it is stored.
                                            lvNew.TransIds.AddRange(getCreditNoteTransactions(lvBalanceStruct, lvNew));
                                            lvLines.Add(lvNew);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Deposits and Part Payments
                // Deposits and part payments: one line per qualifying transaction. Amounts come
                // from the row itself rather than from a helper.
                lvProcessed = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        if (pAccountingType == ReportAccountingType.CloseAndPost ||
                            pReportData.Transactions[i].ReconID == pReconID ||
                            pReportData.Transactions[i].IsReversal)
                        {
                            // Only rows with a positive `ExpenseTypeID` are considered.
                            if (pReportData.Transactions[i].ExpenseTypeID > 0)
                            {
                                // Same payment set as the expense pass: `ExpenseTypeID` 6, 17, 18
                                // or 19.
                                bool lvIsPayment = (pReportData.Transactions[i].ExpenseTypeID == 6 ||
                                                    pReportData.Transactions[i].ExpenseTypeID == 19 ||
                                                    pReportData.Transactions[i].ExpenseTypeID == 17 ||
                                                    pReportData.Transactions[i].ExpenseTypeID == 18);

                                // Takes `ExpenseTypeID` 13 rows and refund rows, but never 24 or
                                // the payment set. These are the rows the expense pass skipped.
                                if (pReportData.Transactions[i].ExpenseTypeID != 24 &&
                                            !lvIsPayment &&
                                            (pReportData.Transactions[i].ExpenseTypeID == 13 ||
                                                pReportData.Transactions[i].IsReFund))
                                {
                                    // Gross amount and tax are read straight from the transaction.
                                    // The tax pair on the line also comes from the row, not from
                                    // `lvTaxIDs`.
                                    decimal lvTransTotal = pReportData.Transactions[i].Amount;
                                    decimal lvTransTax = pReportData.Transactions[i].TaxAmount;

                                    // Rows with a zero amount produce no line.
                                    if (lvTransTotal != 0)
                                    {
                                        // The payment set is already excluded, so outside
                                        // `CloseAndPost` only refund rows are negated. A
                                        // non-refund `ExpenseTypeID` 13 row keeps its sign.
                                        if (pAccountingType != ReportAccountingType.CloseAndPost)
                                        {
                                            if (pReportData.Transactions[i].ExpenseTypeID == 6 ||
                                                pReportData.Transactions[i].ExpenseTypeID == 19 ||
                                                pReportData.Transactions[i].ExpenseTypeID == 17 ||
                                                pReportData.Transactions[i].ExpenseTypeID == 18 ||
                                                pReportData.Transactions[i].IsReFund)
                                            {
                                                lvTransTotal = (-1) * lvTransTotal;
                                                lvTransTax = (-1) * lvTransTax;
                                            }
                                        }

                                        // `IsRefund` stays false for `ExpenseTypeID` 13 even when
                                        // the row is a refund. `IsDepositPayment` is true when
                                        // `EffectiveDate` falls after `Balances.CloseDate`.
                                        // `TransIds` holds just this transaction's id.
                                        lvLines.Add(
                                                new AccountingLineItem
                                                {
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    GLDescription = pReportData.Transactions[i].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor,
                                                    IsWriteOff = pReportData.Transactions[i].ExpenseTypeID == 14,
                                                    IsPayment = false,
                                                    IsRefund = (pReportData.Transactions[i].ExpenseTypeID != 13) && pReportData.Transactions[i].IsReFund,
                                                    IsCreditNote = false,
                                                    IsDepositPayment = pReportData.Transactions[i].EffectiveDate > pReportData.Balances.CloseDate,
                                                    TransIds = new List<int>(new int[] { pReportData.Transactions[i].TransactionID }),
                                                    Amount = lvTransTotal,
                                                    AmountExl = lvTransTotal - lvTransTax,
                                                    TaxAmount = lvTransTax,
                                                    TaxPerc = pReportData.Transactions[i].TaxPercentage,
                                                    TaxID = pReportData.Transactions[i].TaxID,
                                                    EffectiveDate = pReportData.Transactions[i].EffectiveDate,
                                                    DateCreated = pReportData.Transactions[i].CreatedDate
                                                });
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Payments After Posting dates
                // Payment rows dated after the close date, either summarised per GL code or
                // emitted one per transaction, depending on the venue's `PostPaymentsSummary`
                // setting.
                lvProcessed = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {

                        if (pAccountingType == ReportAccountingType.CloseAndPost ||
                            pReportData.Transactions[i].ReconID == pReconID ||
                            pReportData.Transactions[i].IsReversal)
                        {

                            // Only rows with a payment type reach the payment passes.
                            if (pReportData.Transactions[i].PaymentTypeID > 0)
                            {
                                // Skips `PaymentTypeID` 20 rows without an invoice (`InvoiceID <=
                                // 0`). Those are handled in the mass load pass below.
                                if (pReportData.Transactions[i].PaymentTypeID != 20 ||
                                    pReportData.Transactions[i].InvoiceID > 0)
                                {

                                    // The test is strictly after the close date. The next pass
                                    // uses `<=`, so each qualifying payment lands in exactly one
                                    // of the two passes.
                                    if (pReportData.Transactions[i].EffectiveDate > pReportData.Balances.CloseDate)
                                    {
                                        // With `PostPaymentsSummary` on, only the first row per GL
                                        // code is handled. With it off, the test is always true
                                        // and every row yields its own line. GL codes are still
                                        // recorded, but are only consulted in summary mode.
                                        if (!GarletorCache.ActiveVenue.PostPaymentsSummary ||
                                            !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                                        {
                                            lvProcessed.Add(pReportData.Transactions[i].GLCode);

                                            decimal lvTransTotal = 0;
                                            List<int> lvList = new List<int>();
                                            if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                            {
                                                // The two-output `getBalances` overload gives a
                                                // total and the ids it covered. `IsDeposit` and
                                                // `CloseDate` are set, no tax pair is passed, and no
                                                // tax comes back.
                                                getBalances(
                                                    new BalanceStruct
                                                    {
                                                        Transactions = pReportData.Transactions,
                                                        GLCode = pReportData.Transactions[i].GLCode,
                                                        IsDeposit = true,
                                                        ReconID = pReconID,
                                                        AccountingType = pAccountingType,
                                                        CloseDate = pReportData.Balances.CloseDate,
                                                        IsLevies = false
                                                    }
                                                    , out lvTransTotal, out lvList);
                                            }
                                            else
                                            {
                                                // Per-transaction mode uses this row's amount and
                                                // its id alone.
                                                lvTransTotal = pReportData.Transactions[i].Amount;
                                                lvList.Add(pReportData.Transactions[i].TransactionID);
                                            }

                                            // Zero amounts produce no line.
                                            if (lvTransTotal != 0)
                                            {
                                                // Outside `CloseAndPost` the amount is negated. For
                                                // example, a 200 payment becomes -200.
                                                if (pAccountingType != ReportAccountingType.CloseAndPost)
                                                {
                                                    lvTransTotal = (-1) * lvTransTotal;
                                                }

                                                // Lines here carry only the gross `Amount`, with no
                                                // tax fields. `IsPaymentMade` is set for
                                                // `PaymentTypeID` 20, which reaches this pass only
                                                // when it has an invoice.
                                                lvLines.Add(
                                                        new AccountingLineItem
                                                        {
                                                            GLCode = pReportData.Transactions[i].GLCode,
                                                            GLDescription = pReportData.Transactions[i].GLDescription,
                                                            Debtor = pReportData.Balances.Debtor,
                                                            IsWriteOff = false,
                                                            IsRefund = false,
                                                            IsCreditNote = false,
                                                            TransIds = lvList,
                                                            Amount = lvTransTotal,
                                                            IsDepositPayment = true,
                                                            IsPaymentMade = pReportData.Transactions[i].PaymentTypeID == 20,
                                                            IsPayment = true
                                                        });
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Payments Before Post dates
                // Payment rows dated on or before the close date. They are grouped the same way as
                // the previous pass, but through `getPaymentBalances`.
                lvProcessed = new List<string>();
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {

                        if (pAccountingType == ReportAccountingType.CloseAndPost ||
                            pReportData.Transactions[i].ReconID == pReconID ||
                            pReportData.Transactions[i].IsReversal)
                        {

                            if (pReportData.Transactions[i].PaymentTypeID > 0)
                            {
                                if (pReportData.Transactions[i].PaymentTypeID != 20 ||
                                    pReportData.Transactions[i].InvoiceID > 0)
                                {
                                    // On or before `Balances.CloseDate`: the complement of the
                                    // previous pass's date test.
                                    if (pReportData.Transactions[i].EffectiveDate <= pReportData.Balances.CloseDate)
                                    {

                                        // The same summary and per-transaction switch as the
                                        // previous pass.
                                        if (!GarletorCache.ActiveVenue.PostPaymentsSummary ||
                                            !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                                        {
                                            lvProcessed.Add(pReportData.Transactions[i].GLCode);

                                            decimal lvTransTotal = 0;
                                            decimal lvTransTax = 0;
                                            List<int> lvList = new List<int>();

                                            if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                            {
                                                // `AllTaxes` true makes this a single call per GL
                                                // code, not one per tax pair. `PaymentsMade` and
                                                // `Invoiced` are both false.
                                                getPaymentBalances(
                                                    new BalanceStruct
                                                    {
                                                        Transactions = pReportData.Transactions,
                                                        GLCode = pReportData.Transactions[i].GLCode,
                                                        IsDeposit = false,
                                                        ReconID = pReconID,
                                                        AccountingType = pAccountingType,
                                                        CloseDate = pReportData.Balances.CloseDate,
                                                        PaymentsMade = false,
                                                        AllTaxes = true,
                                                        Invoiced = false
                                                    }
                                                    , out lvTransTotal, out lvTransTax, out lvList);
                                            }
                                            else
                                            {
                                                // Per-transaction mode copies this row's amount, tax
                                                // and id.
                                                lvTransTotal = pReportData.Transactions[i].Amount;
                                                lvTransTax = pReportData.Transactions[i].TaxAmount;
                                                lvList.Add(pReportData.Transactions[i].TransactionID);
                                            }

                                            // Only non-zero totals are posted.
                                            if (lvTransTotal != 0)
                                            {
                                                // Outside `CloseAndPost` only `Amount` is negated.
                                                // No tax field is written to these lines.
                                                if (pAccountingType != ReportAccountingType.CloseAndPost)
                                                {
                                                    lvTransTotal = (-1) * lvTransTotal;
                                                }

                                                // Unlike the previous pass, `IsDepositPayment` is
                                                // not set here.
                                                lvLines.Add(
                                                        new AccountingLineItem
                                                        {
                                                            GLCode = pReportData.Transactions[i].GLCode,
                                                            GLDescription = pReportData.Transactions[i].GLDescription,
                                                            Debtor = pReportData.Balances.Debtor,
                                                            IsWriteOff = false,
                                                            IsRefund = false,
                                                            IsCreditNote = false,
                                                            TransIds = lvList,
                                                            Amount = lvTransTotal,
                                                            IsPaymentMade = pReportData.Transactions[i].PaymentTypeID == 20,
                                                            IsPayment = true
                                                        });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region Mass load all Payments
                // Mass load pass for `PaymentTypeID` 20 rows without an invoice. The
                // `CloseAndPost` branch takes every such row regardless of `ReconID`; the other
                // branch applies the reconciliation gate.
                if (pAccountingType == ReportAccountingType.CloseAndPost)
                {
                    lvProcessed = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < pReportData.Transactions.Count; i++)
                        {
                            // Selects exactly the rows that the two dated payment passes skipped.
                            if ((pReportData.Transactions[i].PaymentTypeID == 20 && pReportData.Transactions[i].InvoiceID <= 0)
                                )
                            {
                                // The GL code grouping applies only in summary mode. Otherwise
                                // each row is handled on its own.
                                if (!GarletorCache.ActiveVenue.PostPaymentsSummary ||
                                    !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                                {
                                    lvProcessed.Add(pReportData.Transactions[i].GLCode);

                                    // Each tax pair is tried, so summary mode can produce one line
                                    // per pair for a single GL code.
                                    for (int T = 0; T < lvTaxIDs.Count; T++)
                                    {

                                        decimal lvTransTotal = 0;
                                        decimal lvTransTax = 0;
                                        List<int> lvList = new List<int>();

                                        if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            // `PaymentsMade` true with a specific tax pair
                                            // (`AllTaxes` false) totals the payments under this GL
                                            // code for that pair only.
                                            getPaymentBalances(
                                                new BalanceStruct
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    IsExpenseType = false,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    CloseDate = pReportData.Balances.CloseDate,
                                                    Tax = lvTaxIDs[T],
                                                    PaymentsMade = true,
                                                    AllTaxes = false,
                                                    Invoiced = false
                                                }
                                                , out lvTransTotal, out lvTransTax, out lvList);
                                        }
                                        else
                                        {
                                            // In per-transaction mode only the pair matching the
                                            // row's own `TaxID` and `TaxPercentage` continues. A
                                            // row with `(2,0)`, checked against `[(1,15),(2,0)]`,
                                            // skips the first pair and builds its line on the
                                            // second.
                                            if (lvTaxIDs[T].Key != pReportData.Transactions[i].TaxID)
                                                continue;
                                            if (lvTaxIDs[T].Value != pReportData.Transactions[i].TaxPercentage)
                                                continue;

                                            lvTransTotal = pReportData.Transactions[i].Amount;
                                            lvTransTax = pReportData.Transactions[i].TaxAmount;
                                            lvList.Add(pReportData.Transactions[i].TransactionID);
                                        }

                                        // Under `CloseAndPost` the sign of amount and tax is kept
                                        // as returned.
                                        if (lvTransTotal != 0)
                                        {
                                            lvLines.Add(
                                                    new AccountingLineItem
                                                    {
                                                        GLCode = pReportData.Transactions[i].GLCode,
                                                        GLDescription = pReportData.Transactions[i].GLDescription,
                                                        Debtor = pReportData.Balances.Debtor,
                                                        IsWriteOff = false,
                                                        IsRefund = false,
                                                        IsCreditNote = false,
                                                        TransIds = lvList,
                                                        Amount = lvTransTotal,
                                                        AmountExl = lvTransTotal - lvTransTax,
                                                        TaxAmount = lvTransTax,
                                                        TaxPerc = lvTaxIDs[T].Value,
                                                        TaxID = lvTaxIDs[T].Key,
                                                        IsPaymentMade = true,
                                                        IsPayment = true
                                                    });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Non-`CloseAndPost` version of the same pass. It differs only in the
                    // reconciliation gate and in negating the results.
                    lvProcessed = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < pReportData.Transactions.Count; i++)
                        {
                            // Needs a `pReconID` match or a reversal, in addition to
                            // `PaymentTypeID` 20 with no invoice.
                            if ((pReportData.Transactions[i].ReconID == pReconID ||
                                pReportData.Transactions[i].IsReversal) &&
                                pReportData.Transactions[i].PaymentTypeID == 20 &&
                                pReportData.Transactions[i].InvoiceID <= 0)
                            {
                                // Same switch between summary and per-transaction mode as the
                                // `CloseAndPost` branch.
                                if (!GarletorCache.ActiveVenue.PostPaymentsSummary ||
                                    !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                                {
                                    lvProcessed.Add(pReportData.Transactions[i].GLCode);

                                    for (int T = 0; T < lvTaxIDs.Count; T++)
                                    {

                                        decimal lvTransTotal = 0;
                                        decimal lvTransTax = 0;
                                        List<int> lvList = new List<int>();

                                        // The balance request is identical to the `CloseAndPost`
                                        // branch, apart from the accounting type passed through.
                                        if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            getPaymentBalances(
                                                new BalanceStruct
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[i].GLCode,
                                                    IsExpenseType = false,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    CloseDate = pReportData.Balances.CloseDate,
                                                    Tax = lvTaxIDs[T],
                                                    PaymentsMade = true,
                                                    AllTaxes = false,
                                                    Invoiced = false
                                                }
                                                , out lvTransTotal, out lvTransTax, out lvList);
                                        }
                                        else
                                        {
                                            // Per-transaction mode again keeps only the tax pair
                                            // that matches the row.
                                            if (lvTaxIDs[T].Key != pReportData.Transactions[i].TaxID)
                                                continue;
                                            if (lvTaxIDs[T].Value != pReportData.Transactions[i].TaxPercentage)
                                                continue;

                                            lvTransTotal = pReportData.Transactions[i].Amount;
                                            lvTransTax = pReportData.Transactions[i].TaxAmount;
                                            lvList.Add(pReportData.Transactions[i].TransactionID);
                                        }

                                        // Zero totals are dropped before negation.
                                        if (lvTransTotal != 0)
                                        {
                                            // Both amount and tax are negated here. For example,
                                            // 115 with 15 tax becomes -115 and -15, giving an
                                            // `AmountExl` of -100.
                                            lvTransTotal = (-1) * lvTransTotal;
                                            lvTransTax = (-1) * lvTransTax;

                                            lvLines.Add(
                                                    new AccountingLineItem
                                                    {
                                                        GLCode = pReportData.Transactions[i].GLCode,
                                                        GLDescription = pReportData.Transactions[i].GLDescription,
                                                        Debtor = pReportData.Balances.Debtor,
                                                        IsWriteOff = false,
                                                        IsRefund = false,
                                                        IsCreditNote = false,
                                                        TransIds = lvList,
                                                        Amount = lvTransTotal,
                                                        AmountExl = lvTransTotal - lvTransTax,
                                                        TaxAmount = lvTransTax,
                                                        TaxPerc = lvTaxIDs[T].Value,
                                                        TaxID = lvTaxIDs[T].Key,
                                                        IsPaymentMade = true,
                                                        IsPayment = true
                                                    });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region OtherIncome,Jounrnals,DebtorAlloc
                // Other income pass: `CloseAndPost` only. Under `CloseAndPost` it also carries the
                // credit note lines that the earlier credit note pass skips.
                if (pAccountingType == ReportAccountingType.CloseAndPost)
                {
                    lvProcessed = new List<string>();
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < pReportData.Transactions.Count; i++)
                        {
                            // Inside this block the first test is always true, so every row passes
                            // the gate.
                            if (pAccountingType == ReportAccountingType.CloseAndPost ||
                                pReportData.Transactions[i].ReconID == pReconID ||
                                pReportData.Transactions[i].IsReversal)
                            {
                                // Needs a positive `ExpenseTypeID` other than 13, and
                                // `ExcludeFromOthers` false. The row must also be a non-refund, or
                                // be type 24, or have a GL code ending in " (Credit Note)". Under
                                // `CloseAndPost`, `isExpense` demands `ExcludeFromOthers` true, so
                                // the two passes split rows on that flag.
                                if (pReportData.Transactions[i].ExpenseTypeID > 0 &&
                                    !pReportData.Transactions[i].ExcludeFromOthers &&
                                    pReportData.Transactions[i].ExpenseTypeID != 13 &&
                                    (!pReportData.Transactions[i].IsReFund ||
                                    pReportData.Transactions[i].ExpenseTypeID == 24 ||
                                    pReportData.Transactions[i].GLCode.EndsWith(" (Credit Note)")
                                    ) &&
                                    !lvProcessed.Contains(pReportData.Transactions[i].GLCode))
                                {

                                    // Rows are treated as payments when they are refunds, when
                                    // their `ExpenseTypeID` is 6, 17, 18 or 19, or when
                                    // `GarletorCache.IsRefund` accepts their `ExpenseTypeID`.
                                    bool lvIsPayment = (pReportData.Transactions[i].IsReFund ||
                                        pReportData.Transactions[i].ExpenseTypeID == 17 ||
                                        pReportData.Transactions[i].ExpenseTypeID == 19 ||
                                        pReportData.Transactions[i].ExpenseTypeID == 18 ||
                                        pReportData.Transactions[i].ExpenseTypeID == 18 ||
                                        pReportData.Transactions[i].ExpenseTypeID == 6 ||
                                        GarletorCache.IsRefund(pReportData.Transactions[i].ExpenseTypeID));

                                    // The GL code is marked only when its rows are totalled
                                    // together. Payment rows outside summary mode leave it
                                    // unmarked, so each later row with that code still gets its
                                    // own line.
                                    if (!lvIsPayment || GarletorCache.ActiveVenue.PostPaymentsSummary)
                                    {
                                        lvProcessed.Add(pReportData.Transactions[i].GLCode);
                                    }

                                    // One attempt per tax pair, for both the grouped and the
                                    // per-transaction routes.
                                    for (int T = 0; T < lvTaxIDs.Count; T++)
                                    {

                                        decimal lvTransTotal = 0;
                                        decimal lvTransTax = 0;
                                        List<int> lvList = new List<int>();
                                        // A default struct keeps `lvSt` assigned for the credit
                                        // note id lookup even when the per-transaction route skips
                                        // building a real filter.
                                        BalanceStruct lvSt = new BalanceStruct();

                                        if (!lvIsPayment || GarletorCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            // `ExcludeOthers` is false here, unlike the earlier
                                            // grouped passes that set it to true.
                                            lvSt = new BalanceStruct
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                IsExpenseType = (pReportData.Transactions[i].ExpenseTypeID > 0),
                                                ExcludeOthers = false,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = lvTaxIDs[T],
                                                IsCreditNotes = false
                                            };
                                            // Total, tax and covered ids for this GL code and tax
                                            // pair.
                                            getBalances(lvSt, out lvTransTotal, out lvTransTax, out lvList);

                                        }
                                        else
                                        {
                                            // The per-transaction route only emits the line for
                                            // the tax pair that matches the row's own tax.
                                            if (lvTaxIDs[T].Key != pReportData.Transactions[i].TaxID)
                                                continue;
                                            if (lvTaxIDs[T].Value != pReportData.Transactions[i].TaxPercentage)
                                                continue;

                                            // The row's own amount, tax and id are used.
                                            lvTransTotal = pReportData.Transactions[i].Amount;
                                            lvTransTax = pReportData.Transactions[i].TaxAmount;
                                            lvList.Add(pReportData.Transactions[i].TransactionID);
                                        }

                                        // Zero totals are dropped.
                                        if (lvTransTotal != 0)
                                        {
                                            // `IsCreditNote` is set for `ExpenseTypeID` 24 or for
                                            // a GL code containing the " (Credit Note)" text.
                                            // `ExpenseTypeID` is carried over, and `TransIds`
                                            // starts empty.
                                            AccountingLineItem lvAdd = new AccountingLineItem
                                            {
                                                GLCode = pReportData.Transactions[i].GLCode,
                                                GLDescription = pReportData.Transactions[i].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = false,
                                                IsRefund = pReportData.Transactions[i].IsReFund,
                                                IsCreditNote = (pReportData.Transactions[i].ExpenseTypeID == 24 ||
                                                                pReportData.Transactions[i].GLCode.Contains(" (Credit Note)")),
                                                TransIds = new List<int>(),
                                                Amount = lvTransTotal,
                                                AmountExl = lvTransTotal - lvTransTax,
                                                TaxAmount = lvTransTax,
                                                TaxPerc = lvTaxIDs[T].Value,
                                                ExpenseTypeID = pReportData.Transactions[i].ExpenseTypeID,
                                                TaxID = lvTaxIDs[T].Key,
                                                IsAllocation = false
                                            };

                                            // `IsPayment` is assigned after construction; the next
                                            // step uses it to choose which ids the line carries.
                                            lvAdd.IsPayment = lvIsPayment;
                                            // Credit notes are tested first, so a refund that is
                                            // also a credit note gets its ids from
                                            // `getCreditNoteTransactions`, not from `lvList`.
                                            if (lvAdd.IsCreditNote)
                                            {
                                                lvAdd.TransIds.AddRange(
                                                    getCreditNoteTransactions(lvSt, lvAdd
                                                    )
                                                );
                                            }
                                            else
                                            if (lvAdd.IsPayment)
                                            {
                                                // Payment lines take over the id list from the
                                                // balance call or from the single row. Other lines
                                                // keep their empty list.
                                                lvAdd.TransIds = lvList;
                                            }
                                            // The sign is decided by `adjustAmountNegative`
                                            // instead of inline, and its returned line is the one
                                            // that gets stored.
                                            lvAdd = adjustAmountNegative(pAccountingType, lvAdd);
                                            lvLines.Add(lvAdd);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

            }
            catch (Exception ex)
            {
                // Logs through `SBase.Utils` before rethrowing.
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw;
            }

            // Returns all lines from every pass, possibly none.
            return lvLines;
        }

        /// <summary>
        /// Sales filter shared by the sales and returned stock passes. `pExportID` is compared with
        /// the row's `ReconID`. A non-payment, non-levy row with `ExpenseTypeID` 0 passes in both
        /// modes. A row with `ExpenseTypeID` 26 passes only under `CloseAndPost`.
        /// </summary>
        internal static bool isSales(
            AccountingTransStruct pTran,
            ReportAccountingType pAccountingType, int pExportID)
        {
            // Outside `CloseAndPost`, rows from other reconciliations are rejected unless they are
            // reversals.
            if (pAccountingType != ReportAccountingType.CloseAndPost &&
                pTran.ReconID != pExportID &&
                !pTran.IsReversal)
                return false;
            // Any row with a payment type is not a sale.
            if (pTran.PaymentTypeID > 0)
                return false;
            // When closing and posting, expense types other than 26 are rejected, and so are GL
            // codes ending in " (Credit Note)".
            if (pAccountingType == ReportAccountingType.CloseAndPost)
            {
                if ((pTran.ExpenseTypeID > 0 &&
                    pTran.ExpenseTypeID != 26) ||
                    pTran.GLCode.EndsWith(" (Credit Note)"))
                    return false;
            }
            // In other modes any positive `ExpenseTypeID`, including 26, rejects the row.
            if (pAccountingType != ReportAccountingType.CloseAndPost &&
                pTran.ExpenseTypeID > 0)
                return false;
            // Levy rows are reported by the levy pass instead.
            if (pTran.LevyID > 0)
                return false;

            // Everything not rejected above counts as a sale.
            return true;
        }

        /// <summary>
        /// Expense filter for the expense pass. A row needs a positive `ExpenseTypeID` and no
        /// payment type. Under `CloseAndPost` it must also have `ExcludeFromOthers` set, not be a
        /// refund, and not be type 6 or 26.
        /// </summary>
        internal static bool isExpense(
            AccountingTransStruct pTran,
            ReportAccountingType pAccountingType, int pExportID)
        {
            // The same reconciliation gate as `isSales`.
            if (pAccountingType != ReportAccountingType.CloseAndPost &&
                pTran.ReconID != pExportID &&
                !pTran.IsReversal)
                return false;
            // Rows without an expense type, or with a payment type, are never expenses.
            if ((
                    pTran.ExpenseTypeID <= 0) ||
                pTran.PaymentTypeID > 0)
                return false;

            // These `CloseAndPost` exclusions send the rejected rows to the other income pass or
            // the credit note handling instead. A row with `ExcludeFromOthers` false is rejected
            // here.
            if (pAccountingType == ReportAccountingType.CloseAndPost)
            {
                if (pTran.GLCode.EndsWith(" (Credit Note)") ||
                pTran.ExpenseTypeID == 26 ||
                !pTran.ExcludeFromOthers ||
                pTran.IsReFund ||
                pTran.ExpenseTypeID == 6)
                    return false;
            }
            // `ExpenseTypeID` 24 is rejected in every mode. Those rows are reported as credit
            // notes.
            if (pTran.ExpenseTypeID == 24)
                return false;

            // Rows surviving every check are grouped as expenses.
            return true;
        }
    }
}
