/*
 * Builds the accounting summary export for a day end or a close-and-post: header labels for the
 * opening and closing balances, close date and close number, plus an ordered list of display rows.
 * The rows are grouped into sections: sales, levies, returns, expenses, credit notes, deposits,
 * other payments and payments made, then others and a grand total for CloseAndPost only, then
 * supplier GRV totals. Each section scans every transaction and uses the first one per GL code as
 * a trigger to ask a balance helper for that GL code's amounts, once per tax pair. It collects the
 * rows in a scratch list, sorts them by GL code and appends them after a bold header. Running
 * decimal totals are carried from one section to the next, so the order in which they are reset
 * and added up matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SPMS2CRS;

namespace BelraBex
{
	public partial class DayEndAnalysisClass
	{
		/// <summary>
		/// Returns a model whose Labels come from ReportData.Balances and whose Rows follow the
		/// order of the Add calls below. pReconID is passed unchanged to every balance helper and
		/// compared with each transaction's ReconID. AccountingType controls which transactions
		/// count and which sections appear.
		/// </summary>
		public static AccountingSummaryExportModel AccountingSummaryExportPrintReport(Structs.AccountingExportStruct ReportData, int pReconID, Enums.ReportAccountingType AccountingType)
		{
			int I;
			// Output rows in print order. Every section appends to this list, so moving a block
			// changes the printed layout.
			List<AccountingSummaryExportRow> lReportData = new List<AccountingSummaryExportRow>();
			// Scratch reference for the row being built. Each row is created with new before it is
			// filled, so a row already added is never edited afterwards.
			AccountingSummaryExportRow lReportData0;

			AccountingSummaryExportLabel ReportLabel = new AccountingSummaryExportLabel();
			// Both balance labels go through formatStringForDayEnd, the same formatter used for
			// every amount column below.
			ReportLabel.OpenBalanceLabel = formatStringForDayEnd(ReportData.Balances.OpeningBalance);
			ReportLabel.CloseBalanceLabel = formatStringForDayEnd(ReportData.Balances.ClosingBalance);
			// The pattern gives a two-digit day, an abbreviated month name and a four-digit year.
			ReportLabel.CloseDateLabel = ReportData.Balances.CloseDate.ToString("dd MMM yyyy");
			int lNo = pReconID;

			// For a DayEnd with pReconID of -2, only the displayed close number becomes 0. The
			// helpers and the ReconID comparisons still receive -2.
			if (AccountingType == Enums.ReportAccountingType.DayEnd && lNo == -2)
				lNo = 0;

			ReportLabel.CloseNoLabel = lNo.ToString();

			// When there are neither transactions nor GRV invoices, everything below is skipped
			// and the model comes back with its labels and an empty row list.
			if ((ReportData.Transactions != null && ReportData.Transactions.Count > 0) || (ReportData.GRVInvoices != null && ReportData.GRVInvoices.Count > 0))
			{
				// The venue is read once here. The deposits section reads it again if this returns
				// null.
				GarletorVenueInfo thisVenue = GarletorCache.ActiveVenue;

				// Distinct (TaxID, TaxPercentage) pairs, matched on both values. For example, tax
				// ID 1 at 15 and tax ID 1 at 14 become two entries, and every per-GL-code section
				// loops over all of them.
				List<System.Collections.Generic.KeyValuePair<int, double>> lTax = new List<KeyValuePair<int, double>>();
				List<int> lInvoiceIDs = new List<int>();

				if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
				{
					for (I = 0; I < ReportData.Transactions.Count; I++)
					{
						if (!lTax.Any(K => K.Key == ReportData.Transactions[I].TaxID && K.Value == ReportData.Transactions[I].TaxPercentage))
							lTax.Add(new KeyValuePair<int, double>(ReportData.Transactions[I].TaxID, ReportData.Transactions[I].TaxPercentage));

						// Invoice IDs above zero are gathered without duplicates, and only for
						// CloseAndPost.
						if (AccountingType == Enums.ReportAccountingType.CloseAndPost)
						{
							if (ReportData.Transactions[I].InvoiceID > 0 && !lInvoiceIDs.Contains(ReportData.Transactions[I].InvoiceID))
								lInvoiceIDs.Add(ReportData.Transactions[I].InvoiceID);
						}
					}
				}

				// This only happens when Transactions is null or empty, because any transaction
				// adds a pair above. The (0, 0) pair lets each per-tax loop run once, for example
				// for a report that has GRV invoices only.
				if (lTax.Count <= 0)
					lTax.Add(new KeyValuePair<int, double>(0, 0));

				// Sales rows are split in two: lSalesData holds products with ProductID > 0 that
				// GarletorCache does not mark as non-accommodation, and lSalesDataNormalProducts
				// holds everything else. The first list is printed first.
				List<AccountingSummaryExportRow> lSalesData = new List<AccountingSummaryExportRow>();
				List<AccountingSummaryExportRow> lSalesDataNormalProducts = new List<AccountingSummaryExportRow>();
				// Grand revenue accumulators. Sales plus levies, then returns, then expenses plus
				// credit notes are added in turn, and Total Revenue is built from them.
				decimal SalesTotalExclTax = 0;
				decimal SalesTotalTax = 0;

				// Shared scratch tag reused for the blank spacer rows.
				TagStruct tag = new TagStruct();

				// GL codes already turned into rows in the current section. It is recreated before
				// each section, so a GL code can appear once per section. The first matching
				// transaction only triggers the helper call, because the helper receives the GL
				// code and tax pair rather than the transaction.
				List<string> lUserGLCodes = new List<string>();
				// Running section totals. Here they gather sales and then levies; later sections
				// reset them and reuse them.
				decimal HotelExclTax = 0;
				decimal HotelTax = 0;

				if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
				{
					for (int i = 0; i < ReportData.Transactions.Count; i++)
					{
						if (isSales(ReportData.Transactions[i], pReconID, AccountingType))
						{
							// A ReturnedDate at its minimum value marks a not-returned sale.
							// Returned sales are handled by the returns section further down. A GL
							// code is only marked as used when a not-returned transaction triggers
							// it, so a returned transaction earlier in the list does not block it.
							if (isDateMinValue(ReportData.Transactions[i].ReturnedDate) && !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
							{
								lUserGLCodes.Add(ReportData.Transactions[i].GLCode);

								for (int t = 0; t < lTax.Count; t++)
								{
									decimal exclAmount = 0;
									decimal tax = 0;

									// The final false asks for not-returned amounts; the returns
									// section passes true. When the helper returns false, no row
									// is made for that tax pair, so a GL code can produce anything
									// from zero rows up to one row per entry in lTax.
									if (getSalesBalances(ReportData.Transactions[i].GLCode, lTax[t], out exclAmount, out tax, ReportData, AccountingType, pReconID, false))
									{
										// For CloseAndPost, the AdjustNegativeAmount flag of the
										// triggering transaction flips the sign of the whole GL
										// code's amount and tax. This happens before the totals
										// below, so the totals match the printed rows.
										if (AccountingType == Enums.ReportAccountingType.CloseAndPost
												&& ReportData.Transactions[i].AdjustNegativeAmount)
										{
											exclAmount = exclAmount * -1;
											tax = tax * -1;
										}

										HotelExclTax = HotelExclTax + exclAmount;
										HotelTax = HotelTax + tax;

										lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
										lReportData0.Debtor = ReportData.Balances.Debtor;
										// The tag records the GL code, the tax pair and the
										// section flags that identify this row; the text columns
										// are filled separately below.
										lReportData0.Tag = new TagStruct()
										{
											TaxPercentage = lTax[t].Value,
											TaxID = lTax[t].Key,
											ExcludeOthers = true,
											IsExpense = ReportData.Transactions[i].ExpenseTypeID > 0,
											GLCode = ReportData.Transactions[i].GLCode,
											IsSalesSection = true
										};
										lReportData0.GLCode = ReportData.Transactions[i].GLCode;
										lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
										lReportData0.Folio = string.Empty;
										lReportData0.EffectiveDate = string.Empty;
										lReportData0.BankDate = string.Empty;
										lReportData0.CaptureDate = string.Empty;
										// The helper's exclAmount is shown as the tax-inclusive
										// figure, and the exclusive figure is derived from it. For
										// example, exclAmount 115 and tax 15 give ExclTax 100, Tax
										// 15 and InclTax 115.
										lReportData0.ExclTax = formatStringForDayEnd(exclAmount - tax);
										lReportData0.Tax = formatStringForDayEnd(tax);
										lReportData0.InclTax = formatStringForDayEnd(exclAmount);
										// The percentage is held as a double in lTax and converted
										// to decimal for formatting.
										lReportData0.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(lTax[t].Value));
										lReportData0.FontBold = false;

										// This chooses which of the two sales lists the row joins,
										// based on the triggering transaction's product.
										if (ReportData.Transactions[i].ProductID > 0 && !GarletorCache.IsNonAccommodation(ReportData.Transactions[i].ProductID))
											lSalesData.Add(lReportData0);
										else
											lSalesDataNormalProducts.Add(lReportData0);
									}
								}
							}
						}
					}
				}

				// The bold "Sales" header carries only a name and a tag with no amounts, and is
				// added only when at least one sales row exists.
				if (lSalesDataNormalProducts.Count > 0 || lSalesData.Count > 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Sales";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Sales"
					};
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);

					if (lSalesData.Count > 0)
					{
						// OrderBy is a stable sort, so rows sharing a GL code keep their tax-pair
						// order.
						lSalesData = lSalesData.OrderBy(R => R.GLCode).ToList();

						for (int i = 0; i < lSalesData.Count; i++)
						{
							lReportData.Add(lSalesData[i]);
						}
					}

					if (lSalesDataNormalProducts.Count > 0)
					{
						lSalesDataNormalProducts = lSalesDataNormalProducts.OrderBy(R => R.GLCode).ToList();

						for (int i = 0; i < lSalesDataNormalProducts.Count; i++)
						{
							lReportData.Add(lSalesDataNormalProducts[i]);
						}
					}
				}

				// Fresh lists for the levies section. HotelExclTax and HotelTax are not reset, so
				// levy amounts add onto the sales totals.
				lSalesData = new List<AccountingSummaryExportRow>();
				lUserGLCodes = new List<string>();
				if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
				{
					for (int i = 0; i < ReportData.Transactions.Count; i++)
					{
						// For CloseAndPost every transaction qualifies. Otherwise only
						// transactions from this recon (ReconID == pReconID) or reversals qualify.
						if (AccountingType == Enums.ReportAccountingType.CloseAndPost
								|| ReportData.Transactions[i].ReconID == pReconID
								|| ReportData.Transactions[i].IsReversal)
						{
							// Only not-returned transactions with no payment type (PaymentTypeID
							// <= 0) can be levies.
							if (isDateMinValue(ReportData.Transactions[i].ReturnedDate) && ReportData.Transactions[i].PaymentTypeID <= 0)
							{
								// Taken together with the next test, expense transactions
								// (ExpenseTypeID > 0) are always excluded here. The " (Credit
								// Note)" GL code suffix is only checked for CloseAndPost.
								if (AccountingType != Enums.ReportAccountingType.CloseAndPost
										|| (ReportData.Transactions[i].ExpenseTypeID <= 0 && !ReportData.Transactions[i].GLCode.EndsWith(" (Credit Note)")))
								{
									if (AccountingType == Enums.ReportAccountingType.CloseAndPost
											|| (ReportData.Transactions[i].ExpenseTypeID <= 0))
									{
										// Levy rows need LevyID > 0, and they are deduplicated by
										// GL code like the other sections.
										if (ReportData.Transactions[i].LevyID > 0 && !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
										{
											lUserGLCodes.Add(ReportData.Transactions[i].GLCode);

											for (int t = 0; t < lTax.Count; t++)
											{
												decimal exclAmount = 0;
												decimal tax = 0;

												// Because expenses were filtered out above, the
												// expense argument is false here. The trailing false
												// matches the sales and expense-type calls, not the
												// credit-note call.
												if (getBalances(ReportData.Transactions[i].GLCode, lTax[t], out exclAmount, out tax, (ReportData.Transactions[i].ExpenseTypeID > 0), true, true, ReportData, AccountingType, pReconID, false))
												{
													if (AccountingType == Enums.ReportAccountingType.CloseAndPost
															&& ReportData.Transactions[i].AdjustNegativeAmount)
													{
														exclAmount = exclAmount * -1;
														tax = tax * -1;
													}

													HotelExclTax = HotelExclTax + exclAmount;
													HotelTax = HotelTax + tax;

													lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
													lReportData0.Debtor = ReportData.Balances.Debtor;
													lReportData0.Tag = new TagStruct()
													{
														TaxPercentage = lTax[t].Value,
														TaxID = lTax[t].Key,
														GLCode = ReportData.Transactions[i].GLCode,
														ExcludeOthers = true,
														IsExpense = ReportData.Transactions[i].ExpenseTypeID > 0
													};
													lReportData0.GLCode = ReportData.Transactions[i].GLCode;
													lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
													lReportData0.Folio = string.Empty;
													lReportData0.EffectiveDate = string.Empty;
													lReportData0.BankDate = string.Empty;
													lReportData0.CaptureDate = string.Empty;
													lReportData0.ExclTax = formatStringForDayEnd(exclAmount - tax);
													lReportData0.Tax = formatStringForDayEnd(tax);
													lReportData0.InclTax = formatStringForDayEnd(exclAmount);
													lReportData0.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(lTax[t].Value));
													lReportData0.FontBold = false;

													// Levy rows all go to one list; there is no product
													// split as in sales.
													lSalesData.Add(lReportData0);
												}
											}
										}
									}
								}
							}
						}
					}
				}

				// Sales plus levies are added to the revenue accumulators once, after both
				// sections.
				SalesTotalExclTax = SalesTotalExclTax + HotelExclTax;
				SalesTotalTax = SalesTotalTax + HotelTax;

				if (lSalesData.Count > 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Levies";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Levies"
					};
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);

					lSalesData = lSalesData.OrderBy(R => R.GLCode).ToList();

					for (int i = 0; i < lSalesData.Count; i++)
					{
						lReportData.Add(lSalesData[i]);
					}
				}

				lSalesData = new List<AccountingSummaryExportRow>();
				// The "Total" row for sales plus levies is written only when their combined amount
				// is nonzero. If sales of 100 and levies of -100 cancel out, no total row or
				// spacer appears.
				if (HotelExclTax != 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Total";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Total Sales"
					};
					lReportData0.FontBold = true;
					lReportData0.GLCode = string.Empty;
					lReportData0.GLDescription = string.Empty;
					lReportData0.Folio = string.Empty;
					lReportData0.EffectiveDate = string.Empty;
					lReportData0.BankDate = string.Empty;
					lReportData0.CaptureDate = string.Empty;
					// The same derivation as the detail rows: the exclusive column is the
					// inclusive amount minus tax.
					lReportData0.ExclTax = formatStringForDayEnd(HotelExclTax - HotelTax);
					lReportData0.Tax = formatStringForDayEnd(HotelTax);
					lReportData0.InclTax = formatStringForDayEnd(HotelExclTax);
					lReportData0.TaxPercentage = string.Empty;
					// The sales total shows a zero credit column, while the returns and net rows
					// use HotelCredit.
					lReportData0.TotalCredit = formatStringForDayEnd(0);
					lReportData.Add(lReportData0);

					// Blank bold spacer row with an empty Debtor and an empty tag GL code. The
					// same pattern follows each section total.
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					tag = new TagStruct();
					lReportData0.Debtor = string.Empty;
					tag.GLCode = string.Empty;
					lReportData0.Tag = tag;
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);
				}

				lUserGLCodes = new List<string>();
				// Returns keep their own totals so that the sales totals survive for the Net Sales
				// row.
				decimal ReturnsExclTax = 0;
				decimal ReturnsTax = 0;
				decimal HotelCredit = 0;
				if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
				{
					for (int i = 0; i < ReportData.Transactions.Count; i++)
					{
						if (isSales(ReportData.Transactions[i], pReconID, AccountingType))
						{
							// The opposite ReturnedDate test from the sales section: only returned
							// transactions count.
							if (!isDateMinValue(ReportData.Transactions[i].ReturnedDate)
									&& !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
							{
								lUserGLCodes.Add(ReportData.Transactions[i].GLCode);

								for (int t = 0; t < lTax.Count; t++)
								{
									decimal exclAmount = 0;
									decimal tax = 0;

									// The trailing true asks getSalesBalances for returned
									// amounts.
									if (getSalesBalances(ReportData.Transactions[i].GLCode, lTax[t], out exclAmount, out tax, ReportData, AccountingType, pReconID, true))
									{
										if (AccountingType == Enums.ReportAccountingType.CloseAndPost
												&& ReportData.Transactions[i].AdjustNegativeAmount)
										{
											exclAmount = exclAmount * -1;
											tax = tax * -1;
										}

										ReturnsExclTax = ReturnsExclTax + exclAmount;
										ReturnsTax = ReturnsTax + tax;

										lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
										lReportData0.Debtor = ReportData.Balances.Debtor;
										lReportData0.Tag = new TagStruct()
										{
											TaxPercentage = lTax[t].Value,
											TaxID = lTax[t].Key,
											ExcludeOthers = true,
											IsExpense = ReportData.Transactions[i].ExpenseTypeID > 0,
											GLCode = ReportData.Transactions[i].GLCode,
											IsReturned = true
										};
										lReportData0.GLCode = ReportData.Transactions[i].GLCode;
										lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
										lReportData0.Folio = string.Empty;
										lReportData0.EffectiveDate = string.Empty;
										lReportData0.BankDate = string.Empty;
										lReportData0.CaptureDate = string.Empty;
										lReportData0.ExclTax = formatStringForDayEnd(exclAmount - tax);
										lReportData0.Tax = formatStringForDayEnd(tax);
										lReportData0.InclTax = formatStringForDayEnd(exclAmount);
										lReportData0.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(lTax[t].Value));
										lReportData0.FontBold = false;

										lSalesData.Add(lReportData0);
									}
								}
							}
						}
					}
				}

				// Returns are added, not subtracted. Any reduction of revenue must come through
				// the sign of the amounts the helper returns.
				SalesTotalExclTax = SalesTotalExclTax + ReturnsExclTax;
				SalesTotalTax = SalesTotalTax + ReturnsTax;

				if (lSalesData.Count > 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Returns";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Returns"
					};
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);

					lSalesData = lSalesData.OrderBy(R => R.GLCode).ToList();

					for (int i = 0; i < lSalesData.Count; i++)
					{
						lReportData.Add(lSalesData[i]);
					}
				}

				lSalesData = new List<AccountingSummaryExportRow>();
				// The returns total and its spacer appear only when the returns amount is nonzero.
				if (ReturnsExclTax != 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Returns Total";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Returns Total"
					};
					lReportData0.FontBold = true;
					lReportData0.GLCode = string.Empty;
					lReportData0.GLDescription = string.Empty;
					lReportData0.Folio = string.Empty;
					lReportData0.EffectiveDate = string.Empty;
					lReportData0.BankDate = string.Empty;
					lReportData0.CaptureDate = string.Empty;
					lReportData0.ExclTax = formatStringForDayEnd(ReturnsExclTax - ReturnsTax);
					lReportData0.Tax = formatStringForDayEnd(ReturnsTax);
					lReportData0.InclTax = formatStringForDayEnd(ReturnsExclTax);
					lReportData0.TaxPercentage = string.Empty;
					lReportData0.TotalCredit = formatStringForDayEnd(HotelCredit);
					lReportData.Add(lReportData0);

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					tag = new TagStruct();
					lReportData0.Debtor = string.Empty;
					tag.GLCode = string.Empty;
					lReportData0.Tag = tag;
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);
				}

				// Net Sales appears only when both the sales-plus-levies total and the returns
				// total are nonzero. For example, 1150 with tax 150, plus returns of -230 with tax
				// -30, gives InclTax 920, Tax 120 and ExclTax 800.
				if (HotelExclTax != 0 && ReturnsExclTax != 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Net Sales";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Net Sales"
					};
					lReportData0.FontBold = true;
					lReportData0.GLCode = string.Empty;
					lReportData0.GLDescription = string.Empty;
					lReportData0.Folio = string.Empty;
					lReportData0.EffectiveDate = string.Empty;
					lReportData0.BankDate = string.Empty;
					lReportData0.CaptureDate = string.Empty;
					lReportData0.ExclTax = formatStringForDayEnd((HotelExclTax - HotelTax) + (ReturnsExclTax - ReturnsTax));
					lReportData0.Tax = formatStringForDayEnd(HotelTax + ReturnsTax);
					lReportData0.InclTax = formatStringForDayEnd(HotelExclTax + ReturnsExclTax);
					lReportData0.TaxPercentage = string.Empty;
					lReportData0.TotalCredit = formatStringForDayEnd(HotelCredit);
					lReportData.Add(lReportData0);

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					tag = new TagStruct();
					lReportData0.Debtor = string.Empty;
					tag.GLCode = string.Empty;
					lReportData0.Tag = tag;
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);
				}

				lUserGLCodes = new List<string>();
				// Reset so that HotelExclTax and HotelTax now gather expenses and then credit
				// notes together.
				HotelExclTax = 0;
				HotelTax = 0;
				if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
				{
					for (int i = 0; i < ReportData.Transactions.Count; i++)
					{
						// Membership is decided by isExpense, which also receives the report data.
						// Each GL code is still used once.
						if (isExpense(ReportData.Transactions[i], ReportData, AccountingType, pReconID)
								&& !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
						{
							lUserGLCodes.Add(ReportData.Transactions[i].GLCode);

							for (int t = 0; t < lTax.Count; t++)
							{
								decimal exclAmount = 0;
								decimal tax = 0;

								// getExpenseBalances fills the amount and tax for the GL code and
								// tax pair, and returns false when no row should be made.
								if (getExpenseBalances(ReportData.Transactions[i].GLCode, lTax[t], out exclAmount, out tax, ReportData, AccountingType, pReconID))
								{
									if (AccountingType == Enums.ReportAccountingType.CloseAndPost
											&& ReportData.Transactions[i].AdjustNegativeAmount)
									{
										exclAmount = exclAmount * -1;
										tax = tax * -1;
									}

									HotelExclTax = HotelExclTax + exclAmount;
									HotelTax = HotelTax + tax;

									lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
									lReportData0.Debtor = ReportData.Balances.Debtor;
									lReportData0.Tag = new TagStruct()
									{
										GLCode = ReportData.Transactions[i].GLCode,
										ExcludeOthers = true,
										IsExpense = ReportData.Transactions[i].ExpenseTypeID > 0,
										IsExpenseSection = true,
										TaxPercentage = lTax[t].Value,
										TaxID = lTax[t].Key
									};
									lReportData0.GLCode = ReportData.Transactions[i].GLCode;
									lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
									lReportData0.Folio = string.Empty;
									lReportData0.EffectiveDate = string.Empty;
									lReportData0.BankDate = string.Empty;
									lReportData0.CaptureDate = string.Empty;
									lReportData0.ExclTax = formatStringForDayEnd(exclAmount - tax);
									lReportData0.Tax = formatStringForDayEnd(tax);
									lReportData0.InclTax = formatStringForDayEnd(exclAmount);
									lReportData0.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(lTax[t].Value));
									lReportData0.FontBold = false;

									lSalesData.Add(lReportData0);
								}
							}
						}
					}
				}

				// The list is sorted before the emptiness check; when it is empty the sort has no
				// effect.
				lSalesData = lSalesData.OrderBy(R => R.GLCode).ToList();

				if (lSalesData.Count > 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Expenses";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Expenses"
					};
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);

					for (int i = 0; i < lSalesData.Count; i++)
					{
						lReportData.Add(lSalesData[i]);
					}
				}

				lSalesData = new List<AccountingSummaryExportRow>();
				// Credit notes are listed only outside CloseAndPost.
				if (AccountingType != Enums.ReportAccountingType.CloseAndPost)
				{
					lUserGLCodes = new List<string>();
					Structs.AccountingLineItem creditNote = new Structs.AccountingLineItem();
					creditNote.TransIds = new List<int>();

					if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
					{
						for (int i = 0; i < ReportData.Transactions.Count; i++)
						{
							// Any transaction with CreditNoteID > 0 qualifies. Unlike the levies
							// section, there is no ReconID or reversal test here.
							if (ReportData.Transactions[i].CreditNoteID > 0 && !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
							{
								lUserGLCodes.Add(ReportData.Transactions[i].GLCode);

								for (int t = 0; t < lTax.Count; t++)
								{
									decimal exclAmount = 0;
									decimal tax = 0;

									// This call passes true for the expense argument and true as
									// the final argument, unlike the levies call.
									if (getBalances(ReportData.Transactions[i].GLCode, lTax[t], out exclAmount, out tax, true, true, false, ReportData, AccountingType, pReconID, true))
									{
										// This block only runs when AccountingType is not
										// CloseAndPost, so the else branch applies and every
										// credit-note amount and tax is negated. For example, 115
										// and 15 become -115 and -15.
										if (AccountingType == Enums.ReportAccountingType.CloseAndPost
												&& ReportData.Transactions[i].AdjustNegativeAmount)
										{
											exclAmount = exclAmount * -1;
											tax = tax * -1;
										}
										else if (AccountingType != Enums.ReportAccountingType.CloseAndPost)
										{
											exclAmount = exclAmount * -1;
											tax = tax * -1;
										}

										// Credit-note amounts are added to the same totals as
										// expenses, so they feed the "Total Expenses" row below.
										HotelExclTax = HotelExclTax + exclAmount;
										HotelTax = HotelTax + tax;

										lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
										lReportData0.Debtor = ReportData.Balances.Debtor;
										lReportData0.Tag = new TagStruct()
										{
											GLCode = ReportData.Transactions[i].GLCode,
											TaxPercentage = lTax[t].Value,
											TaxID = lTax[t].Key,
											IsCreditNote = true,
										};
										lReportData0.GLCode = ReportData.Transactions[i].GLCode;
										lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
										lReportData0.Folio = string.Empty;
										lReportData0.EffectiveDate = string.Empty;
										lReportData0.BankDate = string.Empty;
										lReportData0.CaptureDate = string.Empty;
										lReportData0.ExclTax = formatStringForDayEnd(exclAmount - tax);
										lReportData0.Tax = formatStringForDayEnd(tax);
										lReportData0.InclTax = formatStringForDayEnd(exclAmount);
										lReportData0.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(lTax[t].Value));
										lReportData0.FontBold = false;

										lSalesData.Add(lReportData0);
									}
								}
							}
						}
					}

					lSalesData = lSalesData.OrderBy(R => R.GLCode).ToList();

					if (lSalesData.Count > 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "C/N";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = "Credit Notes"
						};
						lReportData0.FontBold = true;
						lReportData.Add(lReportData0);

						for (int i = 0; i < lSalesData.Count; i++)
						{
							lReportData.Add(lSalesData[i]);
						}
					}
				}
				lSalesData = new List<AccountingSummaryExportRow>();

				// Expenses plus credit notes are added to revenue. After this, SalesTotal covers
				// sales, levies, returns, expenses and credit notes.
				SalesTotalExclTax = SalesTotalExclTax + HotelExclTax;
				SalesTotalTax = SalesTotalTax + HotelTax;

				// The expenses total uses the combined expense and credit-note figure. For
				// example, expenses of -200 and credit notes of -115 give InclTax -315.
				if (HotelExclTax != 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Total";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Total Expenses"
					};
					lReportData0.FontBold = true;
					lReportData0.GLCode = string.Empty;
					lReportData0.GLDescription = string.Empty;
					lReportData0.Folio = string.Empty;
					lReportData0.EffectiveDate = string.Empty;
					lReportData0.BankDate = string.Empty;
					lReportData0.CaptureDate = string.Empty;
					lReportData0.ExclTax = formatStringForDayEnd(HotelExclTax - HotelTax);
					lReportData0.Tax = formatStringForDayEnd(HotelTax);
					lReportData0.InclTax = formatStringForDayEnd(HotelExclTax);
					lReportData.Add(lReportData0);

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = string.Empty;
					tag = new TagStruct();
					lReportData0.FontBold = true;
					tag.GLCode = string.Empty;
					lReportData0.Tag = tag;
					lReportData.Add(lReportData0);
				}

				// Total Revenue is always written once this block runs, even when it is zero,
				// followed by a spacer.
				lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
				lReportData0.Debtor = "Total Revenue";
				lReportData0.Tag = new TagStruct()
				{
					GLCode = "Total Revenue"
				};
				lReportData0.FontBold = true;
				lReportData0.GLCode = string.Empty;
				lReportData0.GLDescription = string.Empty;
				lReportData0.Folio = string.Empty;
				lReportData0.EffectiveDate = string.Empty;
				lReportData0.BankDate = string.Empty;
				lReportData0.CaptureDate = string.Empty;
				lReportData0.ExclTax = formatStringForDayEnd(SalesTotalExclTax - SalesTotalTax);
				lReportData0.Tax = formatStringForDayEnd(SalesTotalTax);
				lReportData0.InclTax = formatStringForDayEnd(SalesTotalExclTax);
				lReportData.Add(lReportData0);

				decimal GrandTotal = 0;
				// The grand total starts from the tax-inclusive revenue. Payments, payments made
				// and others are added later.
				GrandTotal = GrandTotal + SalesTotalExclTax;

				lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
				lReportData0.Debtor = string.Empty;
				tag = new TagStruct();
				tag.GLCode = string.Empty;
				lReportData0.FontBold = true;
				lReportData0.Tag = tag;
				lReportData.Add(lReportData0);

				// Sum of deposits and other payments, used for the shared "Payments" header and
				// the "Total Payments" row.
				decimal lCashBalances = 0;
				lUserGLCodes = new List<string>();

				HotelExclTax = 0;
				HotelTax = 0;
				HotelCredit = 0;

				if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
				{
					for (int i = 0; i < ReportData.Transactions.Count; i++)
					{
						if (AccountingType == Enums.ReportAccountingType.CloseAndPost
								|| ReportData.Transactions[i].ReconID == pReconID
								|| ReportData.Transactions[i].IsReversal)
						{
							// Deposits are payments (PaymentTypeID > 0, other than 20) whose
							// EffectiveDate falls after the close date. Payments on or before the
							// close date go to other payments.
							if (ReportData.Transactions[i].PaymentTypeID > 0
									&& ReportData.Transactions[i].PaymentTypeID != 20
									&& ReportData.Transactions[i].EffectiveDate > ReportData.Balances.CloseDate
									&& !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
							{
								// Deposit rows use the venue's PastelDepositCode as their Debtor
								// text when it is set, and fall back to the balances' Debtor
								// otherwise.
								string lPaymentType = ReportData.Balances.Debtor;
								if (thisVenue == null)
									thisVenue = GarletorCache.ActiveVenue;

								if (thisVenue != null && !string.IsNullOrEmpty(thisVenue.PastelDepositCode))
									lPaymentType = thisVenue.PastelDepositCode;

								lUserGLCodes.Add(ReportData.Transactions[i].GLCode);
								decimal exclAmount = 0;


								// This getBalances overload fills a single amount with no tax
								// pair, so each GL code gives at most one row. The amount appears
								// only in TotalCredit, and the tax columns stay empty.
								if (getBalances(ReportData.Transactions[i].GLCode, ReportData, AccountingType, pReconID, out exclAmount, true, true))
								{
									if (AccountingType == Enums.ReportAccountingType.CloseAndPost
											&& ReportData.Transactions[i].AdjustNegativeAmount)
									{
										exclAmount = exclAmount * -1;
									}

									HotelExclTax = HotelExclTax + exclAmount;

									lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
									lReportData0.Debtor = lPaymentType;
									lReportData0.Tag = new TagStruct()
									{
										GLCode = ReportData.Transactions[i].GLCode,
										IsDeposit = true,
										IsPayment = true,
										TaxID = -1
									};
									lReportData0.GLCode = ReportData.Transactions[i].GLCode;
									lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
									lReportData0.Folio = string.Empty;
									lReportData0.EffectiveDate = string.Empty;
									lReportData0.BankDate = string.Empty;
									lReportData0.CaptureDate = string.Empty;
									lReportData0.ExclTax = string.Empty; ;
									lReportData0.Tax = string.Empty;
									lReportData0.InclTax = string.Empty;
									lReportData0.TaxPercentage = string.Empty;
									lReportData0.TotalCredit = formatStringForDayEnd(exclAmount);
									lReportData0.FontBold = false;

									lSalesData.Add(lReportData0);
								}
							}
						}
					}
				}

				// lCashBalances starts at zero, so after this line it equals the deposits total.
				lCashBalances = lCashBalances + HotelExclTax;
				// The "Payments" header is added once, either here or after other payments, by the
				// first check that sees a nonzero running cash total. If deposits net to zero,
				// their rows print first and the header appears just before other payments.
				bool lAddGroupRow = false;
				if (lCashBalances != 0 && !lAddGroupRow)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Payments";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Payments"
					};
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);
					lAddGroupRow = true;
				}

				lSalesData = lSalesData.OrderBy(R => R.GLCode).ToList();

				// Deposits get their own header, rows, total and spacer. The total shows only
				// TotalCredit.
				if (lSalesData.Count > 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Deposits";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Deposits Received"
					};
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);

					for (int i = 0; i < lSalesData.Count; i++)
					{
						lReportData.Add(lSalesData[i]);
					}

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Total";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Total Deposits"
					};
					lReportData0.FontBold = true;
					lReportData0.GLCode = string.Empty;
					lReportData0.GLDescription = string.Empty;
					lReportData0.Folio = string.Empty;
					lReportData0.EffectiveDate = string.Empty;
					lReportData0.BankDate = string.Empty;
					lReportData0.CaptureDate = string.Empty;
					lReportData0.ExclTax = string.Empty;
					lReportData0.Tax = string.Empty;
					lReportData0.InclTax = string.Empty;
					lReportData0.TaxPercentage = string.Empty;
					lReportData0.TotalCredit = formatStringForDayEnd(HotelExclTax);
					lReportData.Add(lReportData0);

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = string.Empty;
					tag = new TagStruct();
					lReportData0.FontBold = true;
					tag.GLCode = string.Empty;
					lReportData0.Tag = tag;
					lReportData.Add(lReportData0);
				}

				lSalesData = new List<AccountingSummaryExportRow>();
				lUserGLCodes = new List<string>();

				HotelExclTax = 0;
				HotelTax = 0;
				HotelCredit = 0;

				if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
				{
					for (int i = 0; i < ReportData.Transactions.Count; i++)
					{
						if (AccountingType == Enums.ReportAccountingType.CloseAndPost
								|| ReportData.Transactions[i].ReconID == pReconID
								|| ReportData.Transactions[i].IsReversal)
						{
							if (ReportData.Transactions[i].PaymentTypeID > 0)
							{
								// Payment type 20 is kept here only when it carries an invoice.
								// Payment type 20 without an invoice goes to payments made.
								if (ReportData.Transactions[i].PaymentTypeID != 20
										|| ReportData.Transactions[i].InvoiceID > 0)
								{
									// On or before the close date is the complement of the
									// deposits date test.
									if (ReportData.Transactions[i].EffectiveDate <= ReportData.Balances.CloseDate
											&& !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
									{
										lUserGLCodes.Add(ReportData.Transactions[i].GLCode);
										decimal exclAmount = 0;

										// A (0, 0) tax pair is passed, so there is one row per GL
										// code. The tax output is not used in this section.
										if (getPaymentBalances(ReportData.Transactions[i].GLCode, new KeyValuePair<int, double>(0, 0), out exclAmount, out decimal lExclTax, false, true, true, ReportData, AccountingType, pReconID))
										{
											if (AccountingType == Enums.ReportAccountingType.CloseAndPost
													&& ReportData.Transactions[i].AdjustNegativeAmount)
											{
												exclAmount = exclAmount * -1;
											}

											HotelExclTax = HotelExclTax + exclAmount;

											lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
											lReportData0.Debtor = ReportData.Balances.Debtor;
											lReportData0.Tag = new TagStruct()
											{
												GLCode = ReportData.Transactions[i].GLCode,
												IsDeposit = false,
												IsPayment = true,
												IsInvoiced = true,
												IsPaymentMade = false,
												TaxID = -1
											};
											lReportData0.GLCode = ReportData.Transactions[i].GLCode;
											lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
											lReportData0.Folio = string.Empty;
											lReportData0.EffectiveDate = string.Empty;
											lReportData0.BankDate = string.Empty;
											lReportData0.CaptureDate = string.Empty;
											lReportData0.ExclTax = string.Empty;
											lReportData0.Tax = string.Empty;
											lReportData0.InclTax = string.Empty;
											lReportData0.TaxPercentage = string.Empty;
											lReportData0.TotalCredit = formatStringForDayEnd(exclAmount);
											lReportData0.FontBold = false;

											lSalesData.Add(lReportData0);
										}
									}
								}
							}
						}
					}
				}

				// Adds other payments, making lCashBalances the deposits total plus the other
				// payments total.
				lCashBalances = lCashBalances + HotelExclTax;
				if (lCashBalances != 0 && !lAddGroupRow)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Payments";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Payments"
					};
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);
					lAddGroupRow = true;
				}

				if (lSalesData.Count > 0)
				{
					lSalesData = lSalesData.OrderBy(R => R.GLCode).ToList();
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Other Payments";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Other Payments Received"
					};
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);

					for (int i = 0; i < lSalesData.Count; i++)
					{
						lReportData.Add(lSalesData[i]);
					}

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Total";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Total Other Payments"
					};
					lReportData0.FontBold = true;
					lReportData0.GLCode = string.Empty;
					lReportData0.GLDescription = string.Empty;
					lReportData0.Folio = string.Empty;
					lReportData0.EffectiveDate = string.Empty;
					lReportData0.BankDate = string.Empty;
					lReportData0.CaptureDate = string.Empty;
					lReportData0.ExclTax = string.Empty;
					lReportData0.Tax = string.Empty;
					lReportData0.InclTax = string.Empty;
					lReportData0.TaxPercentage = string.Empty;
					lReportData0.TotalCredit = formatStringForDayEnd(HotelExclTax);
					lReportData.Add(lReportData0);

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = string.Empty;
					tag = new TagStruct();
					lReportData0.FontBold = true;
					tag.GLCode = string.Empty;
					lReportData0.Tag = tag;
					lReportData.Add(lReportData0);
				}

				lSalesData = new List<AccountingSummaryExportRow>();

				// Total Payments covers deposits plus other payments and is skipped when the two
				// cancel to zero.
				if (lCashBalances != 0)
				{
					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = "Total Payments";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Total Payments"
					};
					lReportData0.FontBold = true;
					lReportData0.GLCode = string.Empty;
					lReportData0.GLDescription = string.Empty;
					lReportData0.Folio = string.Empty;
					lReportData0.EffectiveDate = string.Empty;
					lReportData0.BankDate = string.Empty;
					lReportData0.CaptureDate = string.Empty;
					lReportData0.ExclTax = string.Empty;
					lReportData0.Tax = string.Empty;
					lReportData0.InclTax = string.Empty;
					lReportData0.TaxPercentage = string.Empty;
					lReportData0.TotalCredit = formatStringForDayEnd(lCashBalances);
					lReportData.Add(lReportData0);

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					tag = new TagStruct();
					lReportData0.Debtor = string.Empty;
					tag.GLCode = string.Empty;
					lReportData0.Tag = tag;
					lReportData0.FontBold = true;
					lReportData.Add(lReportData0);
				}
				// Payments are added to the grand total whether or not their total row was
				// written.
				GrandTotal = GrandTotal + lCashBalances;


				// CloseAndPost payments made: inside this branch the first inclusion test is
				// always true, so every transaction is considered.
				if (AccountingType == Enums.ReportAccountingType.CloseAndPost)
				{
					lUserGLCodes = new List<string>();

					HotelExclTax = 0;
					HotelTax = 0;

					if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
					{
						for (int i = 0; i < ReportData.Transactions.Count; i++)
						{
							if (AccountingType == Enums.ReportAccountingType.CloseAndPost
									|| ReportData.Transactions[i].ReconID == pReconID
									|| ReportData.Transactions[i].IsReversal)
							{
								// Payments made are payment type 20 with no invoice (InvoiceID <=
								// 0). This is the reverse of the invoice test in other payments.
								if (ReportData.Transactions[i].PaymentTypeID == 20
										&& ReportData.Transactions[i].InvoiceID <= 0
										&& !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
								{
									lUserGLCodes.Add(ReportData.Transactions[i].GLCode);
									decimal exclAmount = 0;

									if (getPaymentBalances(ReportData.Transactions[i].GLCode, new KeyValuePair<int, double>(0, 0), out exclAmount, out decimal tax, true, false, false, ReportData, AccountingType, pReconID))
									{
										// This sign flip depends only on AdjustNegativeAmount,
										// because the branch is already CloseAndPost.
										if (ReportData.Transactions[i].AdjustNegativeAmount)
											exclAmount = exclAmount * -1;

										HotelExclTax = HotelExclTax + exclAmount;

										lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
										lReportData0.Debtor = ReportData.Balances.Debtor;
										lReportData0.Tag = new TagStruct()
										{
											GLCode = ReportData.Transactions[i].GLCode,
											IsPayment = true,
											IsInvoiced = false,
											IsPaymentMade = true,
											TaxID = -1
										};
										lReportData0.GLCode = ReportData.Transactions[i].GLCode;
										lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
										lReportData0.Folio = string.Empty;
										lReportData0.EffectiveDate = string.Empty;
										lReportData0.BankDate = string.Empty;
										lReportData0.CaptureDate = string.Empty;
										// Unlike the other payment rows, payments made fill the
										// tax columns from the helper's tax and use a fixed zero
										// percentage.
										lReportData0.ExclTax = formatStringForDayEnd(exclAmount - tax);
										lReportData0.Tax = formatStringForDayEnd(tax);
										lReportData0.InclTax = formatStringForDayEnd(exclAmount);
										lReportData0.TaxPercentage = formatStringForDayEnd(0);
										lReportData0.FontBold = false;

										lSalesData.Add(lReportData0);
									}
								}
							}
						}
					}

					if (lSalesData.Count > 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "Payments Made";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = "Payments Made"
						};
						lReportData0.FontBold = true;
						lReportData.Add(lReportData0);

						lSalesData = lSalesData.OrderBy(R => R.GLCode).ToList();
						for (int i = 0; i < lSalesData.Count; i++)
						{
							lReportData.Add(lSalesData[i]);
						}

						lSalesData = new List<AccountingSummaryExportRow>();
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "Total";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = "Total Payments Made"
						};
						lReportData0.FontBold = true;
						lReportData0.GLCode = string.Empty;
						lReportData0.GLDescription = string.Empty;
						lReportData0.Folio = string.Empty;
						lReportData0.EffectiveDate = string.Empty;
						lReportData0.BankDate = string.Empty;
						lReportData0.CaptureDate = string.Empty;
						lReportData0.ExclTax = string.Empty;
						lReportData0.Tax = string.Empty;
						// The payments-made total shows only InclTax.
						lReportData0.InclTax = formatStringForDayEnd(HotelExclTax);
						lReportData.Add(lReportData0);

						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = string.Empty;
						tag = new TagStruct();
						tag.GLCode = string.Empty;
						lReportData0.FontBold = true;
						lReportData0.Tag = tag;
						lReportData.Add(lReportData0);

						// Payments made reach the grand total only when at least one row was
						// produced.
						GrandTotal = GrandTotal + HotelExclTax;
					}
				}
				else
				{
					// Outside CloseAndPost, payments made are limited to this recon or reversals.
					// They are not sorted, get no total row, and do not touch GrandTotal, which is
					// only printed for CloseAndPost.
					lUserGLCodes = new List<string>();

					HotelExclTax = 0;
					HotelTax = 0;

					if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
					{
						for (int i = 0; i < ReportData.Transactions.Count; i++)
						{
							if (ReportData.Transactions[i].ReconID == pReconID
									|| ReportData.Transactions[i].IsReversal)
							{
								if (ReportData.Transactions[i].PaymentTypeID == 20
										&& ReportData.Transactions[i].InvoiceID <= 0
										&& !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
								{
									lUserGLCodes.Add(ReportData.Transactions[i].GLCode);
									decimal exclAmount = 0;

									if (getPaymentBalances(ReportData.Transactions[i].GLCode, new KeyValuePair<int, double>(0, 0), out exclAmount, out decimal tax, true, false, false, ReportData, AccountingType, pReconID))
									{
										if (ReportData.Transactions[i].AdjustNegativeAmount)
											exclAmount = exclAmount * -1;

										HotelExclTax = HotelExclTax + exclAmount;

										lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
										lReportData0.Debtor = ReportData.Balances.Debtor;
										lReportData0.Tag = new TagStruct()
										{
											GLCode = ReportData.Transactions[i].GLCode,
											IsPayment = true,
											IsInvoiced = false,
											IsPaymentMade = true,
											TaxID = -1
										};
										lReportData0.GLCode = ReportData.Transactions[i].GLCode;
										lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
										lReportData0.Folio = string.Empty;
										lReportData0.EffectiveDate = string.Empty;
										lReportData0.BankDate = string.Empty;
										lReportData0.CaptureDate = string.Empty;
										lReportData0.ExclTax = formatStringForDayEnd(exclAmount - tax);
										lReportData0.Tax = formatStringForDayEnd(tax);
										lReportData0.InclTax = formatStringForDayEnd(exclAmount);
										lReportData0.TaxPercentage = formatStringForDayEnd(0);
										lReportData0.FontBold = false;

										lSalesData.Add(lReportData0);
									}
								}
							}
						}
					}

					if (lSalesData.Count > 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "Payments Made";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = "Payments Made"
						};
						lReportData0.FontBold = true;
						lReportData.Add(lReportData0);

						for (int i = 0; i < lSalesData.Count; i++)
						{
							lReportData.Add(lSalesData[i]);
						}

						lSalesData = new List<AccountingSummaryExportRow>();
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = string.Empty;
						tag = new TagStruct();
						tag.GLCode = string.Empty;
						lReportData0.FontBold = true;
						lReportData0.Tag = tag;
						lReportData.Add(lReportData0);
					}
				}

				// The "Other" section and the Grand Total row exist only for CloseAndPost.
				if (AccountingType == Enums.ReportAccountingType.CloseAndPost)
				{
					lUserGLCodes = new List<string>();
					HotelExclTax = 0;
					HotelTax = 0;

					if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
					{
						for (int i = 0; i < ReportData.Transactions.Count; i++)
						{
							if (AccountingType == Enums.ReportAccountingType.CloseAndPost
									|| ReportData.Transactions[i].ReconID == pReconID
									|| ReportData.Transactions[i].IsReversal)
							{
								// Others are expense transactions whose ExcludeFromOthers flag is
								// not set, deduplicated by GL code.
								if (ReportData.Transactions[i].ExpenseTypeID > 0
										&& !ReportData.Transactions[i].ExcludeFromOthers
										&& !lUserGLCodes.Contains(ReportData.Transactions[i].GLCode))
								{
									lUserGLCodes.Add(ReportData.Transactions[i].GLCode);

									for (int t = 0; t < lTax.Count; t++)
									{
										decimal exclAmount = 0;
										decimal tax = 0;

										// Both middle flags are false here, unlike the levies
										// call, and the tag below sets ExcludeOthers to false.
										if (getBalances(ReportData.Transactions[i].GLCode, lTax[t], out exclAmount, out tax, (ReportData.Transactions[i].ExpenseTypeID > 0), false, false, ReportData, AccountingType, pReconID, false))
										{
											if (AccountingType == Enums.ReportAccountingType.CloseAndPost
													&& ReportData.Transactions[i].AdjustNegativeAmount)
											{
												exclAmount = exclAmount * -1;
												tax = tax * -1;
											}

											HotelExclTax = HotelExclTax + exclAmount;
											HotelTax = HotelTax + tax;

											lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
											lReportData0.Debtor = ReportData.Balances.Debtor;
											lReportData0.Tag = new TagStruct()
											{
												GLCode = ReportData.Transactions[i].GLCode,
												ExcludeOthers = false,
												IsExpense = ReportData.Transactions[i].ExpenseTypeID > 0,
												TaxPercentage = lTax[t].Value,
												TaxID = lTax[t].Key
											};
											lReportData0.GLCode = ReportData.Transactions[i].GLCode;
											lReportData0.GLDescription = ReportData.Transactions[i].GLDescription;
											lReportData0.Folio = string.Empty;
											lReportData0.EffectiveDate = string.Empty;
											lReportData0.BankDate = string.Empty;
											lReportData0.CaptureDate = string.Empty;
											lReportData0.ExclTax = formatStringForDayEnd(exclAmount - tax);

											lReportData0.Tax = formatStringForDayEnd(tax);
											lReportData0.InclTax = formatStringForDayEnd(exclAmount);
											lReportData0.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(lTax[t].Value));
											lReportData0.FontBold = false;

											lSalesData.Add(lReportData0);
										}
									}
								}
							}
						}
					}

					if (lSalesData.Count > 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "Other";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = "Other"
						};
						lReportData0.FontBold = true;
						lReportData.Add(lReportData0);

						for (int i = 0; i < lSalesData.Count; i++)
						{
							lReportData.Add(lSalesData[i]);
						}

						lSalesData = new List<AccountingSummaryExportRow>();
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "Total Other";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = "Total Other"
						};
						lReportData0.FontBold = true;
						lReportData0.GLCode = string.Empty;
						lReportData0.GLDescription = string.Empty;
						lReportData0.Folio = string.Empty;
						lReportData0.EffectiveDate = string.Empty;
						lReportData0.BankDate = string.Empty;
						lReportData0.CaptureDate = string.Empty;
						lReportData0.ExclTax = formatStringForDayEnd(HotelExclTax - HotelTax);
						lReportData0.Tax = formatStringForDayEnd(HotelTax);
						lReportData0.InclTax = formatStringForDayEnd(HotelExclTax);
						lReportData.Add(lReportData0);

						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = string.Empty;
						tag = new TagStruct();
						lReportData0.FontBold = true;
						tag.GLCode = string.Empty;
						lReportData0.Tag = tag;
						lReportData.Add(lReportData0);
					}

					// Grand total = revenue + payments + payments made + others. For example, 1000
					// + 600 + (-150) + 50 = 1500.
					GrandTotal = GrandTotal + HotelExclTax;

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					lReportData0.Debtor = string.Empty;
					tag = new TagStruct();
					lReportData0.FontBold = true;
					tag.GLCode = string.Empty;
					lReportData0.Tag = tag;
					lReportData.Add(lReportData0);

					lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
					// Grand Total shows only the InclTax column.
					lReportData0.Debtor = "Grand Total";
					lReportData0.Tag = new TagStruct()
					{
						GLCode = "Grand Total"
					};
					lReportData0.FontBold = true;
					lReportData0.FontBold = true;
					lReportData0.GLCode = string.Empty;
					lReportData0.GLDescription = string.Empty;
					lReportData0.Folio = string.Empty;
					lReportData0.EffectiveDate = string.Empty;
					lReportData0.BankDate = string.Empty;
					lReportData0.CaptureDate = string.Empty;
					lReportData0.ExclTax = string.Empty;
					lReportData0.Tax = string.Empty;
					lReportData0.InclTax = formatStringForDayEnd(GrandTotal);
					lReportData.Add(lReportData0);
				}

				// This spacer is always added before the GRV section, for both report types.
				lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
				lReportData0.Debtor = string.Empty;
				tag = new TagStruct();
				lReportData0.FontBold = true;
				tag.GLCode = string.Empty;
				lReportData0.Tag = tag;
				lReportData.Add(lReportData0);

				decimal lCOSIncl = 0;
				decimal lCOSExcl = 0;
				decimal lCOSTax = 0;
				decimal lGeneralExpense = 0;
				decimal lGeneralTax = 0;
				decimal lDelivery = 0;
				decimal lDeliveryTax = 0;
				decimal lDiscount = 0;
				decimal lDiscountTax = 0;
				// Combined supplier amount; it is only printed when there are GRV invoices.
				decimal mTotalPayments = 0;


				// Five GRV queries, each filling an amount and tax pair. The first three use one
				// overload with a boolean and a flag; the last two use a second overload that
				// takes two booleans and no recon or type arguments.
				getGRVBalances(false, ReportData, AccountingType, pReconID, false, string.Empty, out lCOSIncl, out lCOSTax);
				getGRVBalances(false, ReportData, AccountingType, pReconID, true, string.Empty, out lCOSExcl, out decimal lCOSExclTax);
				getGRVBalances(true, ReportData, AccountingType, pReconID, false, string.Empty, out lGeneralExpense, out lGeneralTax);
				getGRVBalances(true, false, string.Empty, ReportData, out lDelivery, out lDeliveryTax);
				getGRVBalances(false, true, string.Empty, ReportData, out lDiscount, out lDiscountTax);

				// Only the excluded cost of sales has its tax removed. For example, 115 + (200 -
				// 0) + 50 + 10 + (-5) = 370 when the discount comes back as -5.
				mTotalPayments = lCOSIncl + (lCOSExcl - lCOSExclTax) + lGeneralExpense + lDelivery + lDiscount;

				// The balances above are computed regardless, but their rows appear only when the
				// GRV invoice list is non-empty.
				if (ReportData.GRVInvoices != null && ReportData.GRVInvoices.Count > 0)
				{
					if (mTotalPayments != 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						// The header row and every component row use mSuppliersGLCode as Debtor or
						// tag GL code, with an empty supplier name.
						lReportData0.Debtor = mSuppliersGLCode;
						lReportData0.Tag = new TagStruct()
						{
							GLCode = mSuppliersGLCode,
							SupplierName = string.Empty
						};
						lReportData0.FontBold = true;
						lReportData0.GLCode = string.Empty;
						lReportData0.GLDescription = string.Empty;
						lReportData0.Folio = string.Empty;
						lReportData0.EffectiveDate = string.Empty;
						lReportData0.BankDate = string.Empty;
						lReportData0.CaptureDate = string.Empty;
						lReportData0.ExclTax = string.Empty;
						lReportData0.Tax = string.Empty;
						lReportData0.InclTax = string.Empty;
						lReportData0.TaxPercentage = string.Empty;
						lReportData0.TotalCredit = formatStringForDayEnd(mTotalPayments);
						lReportData.Add(lReportData0);
					}

					// Each GRV component row is added only when its amount is nonzero. The amount
					// goes in TotalCredit and its tax in Tax.
					if (lCOSIncl != 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "C.O.S. (Incl.)";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = mSuppliersGLCode,
							SupplierName = string.Empty
						};
						lReportData0.FontBold = false;
						lReportData0.GLCode = string.Empty;
						lReportData0.GLDescription = string.Empty;
						lReportData0.Folio = string.Empty;
						lReportData0.EffectiveDate = string.Empty;
						lReportData0.BankDate = string.Empty;
						lReportData0.CaptureDate = string.Empty;
						lReportData0.ExclTax = string.Empty;
						lReportData0.Tax = formatStringForDayEnd(lCOSTax);
						lReportData0.InclTax = string.Empty;
						lReportData0.TaxPercentage = string.Empty;
						lReportData0.TotalCredit = formatStringForDayEnd(lCOSIncl);
						lReportData.Add(lReportData0);
					}
					if (lCOSExcl != 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "C.O.S. (Excl.)";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = mSuppliersGLCode,
							SupplierName = string.Empty
						};
						lReportData0.FontBold = false;
						lReportData0.GLCode = string.Empty;
						lReportData0.GLDescription = string.Empty;
						lReportData0.Folio = string.Empty;
						lReportData0.EffectiveDate = string.Empty;
						lReportData0.BankDate = string.Empty;
						lReportData0.CaptureDate = string.Empty;
						lReportData0.ExclTax = string.Empty;
						// The excluded cost-of-sales row shows a fixed "0.00" tax and its amount
						// net of lCOSExclTax.
						lReportData0.Tax = "0.00";
						lReportData0.InclTax = string.Empty;
						lReportData0.TaxPercentage = string.Empty;
						lReportData0.TotalCredit = formatStringForDayEnd(lCOSExcl - lCOSExclTax);
						lReportData.Add(lReportData0);
					}
					if (lGeneralExpense != 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "General Expenses";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = mSuppliersGLCode,
							SupplierName = string.Empty
						};
						lReportData0.GLCode = string.Empty;
						lReportData0.GLDescription = string.Empty;
						lReportData0.Folio = string.Empty;
						lReportData0.EffectiveDate = string.Empty;
						lReportData0.BankDate = string.Empty;
						lReportData0.CaptureDate = string.Empty;
						lReportData0.ExclTax = string.Empty;
						lReportData0.Tax = formatStringForDayEnd(lGeneralTax);
						lReportData0.InclTax = string.Empty;
						lReportData0.TaxPercentage = string.Empty;
						lReportData0.TotalCredit = formatStringForDayEnd(lGeneralExpense);
						lReportData0.FontBold = false;
						lReportData.Add(lReportData0);
					}
					if (lDelivery != 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "Delivery Fee";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = mSuppliersGLCode,
							SupplierName = string.Empty
						};
						lReportData0.GLCode = string.Empty;
						lReportData0.GLDescription = string.Empty;
						lReportData0.Folio = string.Empty;
						lReportData0.EffectiveDate = string.Empty;
						lReportData0.BankDate = string.Empty;
						lReportData0.CaptureDate = string.Empty;
						lReportData0.ExclTax = string.Empty;
						lReportData0.Tax = formatStringForDayEnd(lDeliveryTax);
						lReportData0.InclTax = string.Empty;
						lReportData0.TaxPercentage = string.Empty;
						lReportData0.TotalCredit = formatStringForDayEnd(lDelivery);
						lReportData0.FontBold = false;
						lReportData.Add(lReportData0);
					}
					if (lDiscount != 0)
					{
						lReportData0 = new BelraBex.DayEndAnalysisClass.AccountingSummaryExportRow();
						lReportData0.Debtor = "Discount";
						lReportData0.Tag = new TagStruct()
						{
							GLCode = mSuppliersGLCode,
							SupplierName = string.Empty
						};
						lReportData0.GLCode = string.Empty;
						lReportData0.GLDescription = string.Empty;
						lReportData0.Folio = string.Empty;
						lReportData0.EffectiveDate = string.Empty;
						lReportData0.BankDate = string.Empty;
						lReportData0.CaptureDate = string.Empty;
						lReportData0.ExclTax = string.Empty;
						lReportData0.Tax = formatStringForDayEnd(lDiscountTax);
						lReportData0.InclTax = string.Empty;
						lReportData0.TaxPercentage = string.Empty;
						lReportData0.TotalCredit = formatStringForDayEnd(lDiscount);
						lReportData0.FontBold = false;
						lReportData.Add(lReportData0);
					}
				}
			}

			// The model is built outside the large block, so a report with no data still returns
			// labels and an empty row list.
			AccountingSummaryExportModel lStatementData = new AccountingSummaryExportModel();
			lStatementData.Labels = ReportLabel;
			lStatementData.Rows = lReportData;
			return lStatementData;
		}
	}
}
