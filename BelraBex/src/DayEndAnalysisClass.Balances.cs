/*
 * Gives DayEndAnalysisClass the row types of its printable summary and thin helpers that total
 * transactions and supplier invoices. Each balance helper fills a BalanceStruct through newBalance
 * and sets its section's flag. It then hands the struct to the matching GarletorAccountingExports
 * helper, which sums the transactions of the gl code and tax that pass the section's rule and
 * returns whether any did. The supplier invoice helpers filter and sum the GRV invoices directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelraBex.Structs;
using Enums;

namespace BelraBex
{
	public partial class DayEndAnalysisClass
	{
		#region Rows
		//one row of the printable summary, its amounts formatted
		public class AccountingSummaryExportRow
		{
			public string Debtor;
			public string GLCode;
			public string GLDescription;
			public string Folio;
			public string EffectiveDate;
			public string BankDate;
			public string CaptureDate;
			public string ExclTax;
			public string Tax;
			public string InclTax;
			public string TaxPercentage;
			public string TotalCredit;
			public bool FontBold;
			public TagStruct Tag;
		}

		//what a row stands for
		public struct TagStruct
		{
			public string GLCode;
			public string SupplierName;
			public double TaxPercentage;
			public int TaxID;
			public bool ExcludeOthers;
			public bool IsExpense;
			public bool IsSalesSection;
			public bool IsReturned;
			public bool IsExpenseSection;
			public bool IsCreditNote;
			public bool IsDeposit;
			public bool IsPayment;
			public bool IsInvoiced;
			public bool IsPaymentMade;
		}
		#endregion

		#region Formats and rules
		//the venue's gl code of the suppliers
		static string mSuppliersGLCode
		{
			get
			{
				// Read through GarletorCache, so the first use loads the venue row and later uses
				// reuse it.
				return GarletorCache.ActiveVenue.SuppliersGLCode;
			}
		}

		static string formatStringForDayEnd(decimal pValue)
		{
			// Two decimals with a dot whatever the culture: 1234.5 gives "1234.50".
			return pValue.ToString("0.00", CultureInfo.InvariantCulture);
		}

		static bool isDateMinValue(DateTime pDate)
		{
			// MinValue marks a date that was never set, such as the returned date of a sale that
			// was not returned.
			return GarletorAccountingExports.isDateMinValue(pDate);
		}

		static bool isSales(AccountingTransStruct pTran, int pReconID, ReportAccountingType pAccountingType)
		{
			return GarletorAccountingExports.isSales(pTran, pAccountingType, pReconID);
		}

		static bool isExpense(AccountingTransStruct pTran, AccountingExportStruct pData, ReportAccountingType pAccountingType, int pReconID)
		{
			return GarletorAccountingExports.isExpense(pTran, pAccountingType, pReconID);
		}
		#endregion

		#region Balances
		//the balance of the gl code and tax over the summary's transactions; the posting lines' helpers sum it
		static BalanceStruct newBalance(string pGLCode, KeyValuePair<int, double> pTax, AccountingExportStruct pData, ReportAccountingType pAccountingType, int pReconID)
		{
			// CloseDate comes from the balances so the payment helpers can split received payments
			// from deposits; every section flag starts false.
			return new BalanceStruct
			{
				Transactions = pData.Transactions,
				GLCode = pGLCode,
				Tax = pTax,
				ReconID = pReconID,
				AccountingType = pAccountingType,
				CloseDate = pData.Balances.CloseDate
			};
		}

		static bool getSalesBalances(string pGLCode, KeyValuePair<int, double> pTax, out decimal pTotal, out decimal pTaxAmount, AccountingExportStruct pData, ReportAccountingType pAccountingType, int pReconID, bool pIsReturns)
		{
			BalanceStruct lBalance = newBalance(pGLCode, pTax, pData, pAccountingType, pReconID);
			lBalance.IsReturns = pIsReturns;
			// IsReturns true keeps only sales with a returned date set; false keeps only those
			// without one. With no match it returns false and both totals are 0.
			return GarletorAccountingExports.getSalesBalances(lBalance, out pTotal, out pTaxAmount);
		}

		static bool getExpenseBalances(string pGLCode, KeyValuePair<int, double> pTax, out decimal pTotal, out decimal pTaxAmount, AccountingExportStruct pData, ReportAccountingType pAccountingType, int pReconID)
		{
			return GarletorAccountingExports.getExpenseBalances(newBalance(pGLCode, pTax, pData, pAccountingType, pReconID), out pTotal, out pTaxAmount);
		}

		//levies, credit notes or others
		static bool getBalances(string pGLCode, KeyValuePair<int, double> pTax, out decimal pTotal, out decimal pTaxAmount, bool pIsExpenseType, bool pExcludeOthers, bool pIsLevies, AccountingExportStruct pData, ReportAccountingType pAccountingType, int pReconID, bool pIsCreditNotes)
		{
			BalanceStruct lBalance = newBalance(pGLCode, pTax, pData, pAccountingType, pReconID);
			lBalance.IsExpenseType = pIsExpenseType;
			lBalance.ExcludeOthers = pExcludeOthers;
			lBalance.IsLevies = pIsLevies;
			lBalance.IsCreditNotes = pIsCreditNotes;
			// The helper checks IsLevies before IsCreditNotes and falls back to others when both
			// are false. Outside close-and-post, only the given recon's transactions and reversals
			// count, and the matched transaction ids are dropped.
			return GarletorAccountingExports.getBalances(lBalance, out pTotal, out pTaxAmount, out List<int> lTransIds);
		}

		//deposits, summed over all taxes by the posting lines' helper
		static bool getBalances(string pGLCode, AccountingExportStruct pData, ReportAccountingType pAccountingType, int pReconID, out decimal pTotal, bool pIsDeposit, bool pAllTaxes)
		{
			// The zero tax pair is never compared, as the helper sums over all taxes; pIsDeposit
			// true keeps payments dated after the close date, false keeps those on or before it.
			BalanceStruct lBalance = newBalance(pGLCode, new KeyValuePair<int, double>(0, 0), pData, pAccountingType, pReconID);
			lBalance.IsDeposit = pIsDeposit;
			return GarletorAccountingExports.getBalances(lBalance, out pTotal, out List<int> lTransIds);
		}

		//payments received up to the close date, or payments made
		static bool getPaymentBalances(string pGLCode, KeyValuePair<int, double> pTax, out decimal pTotal, out decimal pTaxAmount, bool pPaymentsMade, bool pAllTaxes, bool pInvoiced, AccountingExportStruct pData, ReportAccountingType pAccountingType, int pReconID)
		{
			BalanceStruct lBalance = newBalance(pGLCode, pTax, pData, pAccountingType, pReconID);
			lBalance.PaymentsMade = pPaymentsMade;
			lBalance.AllTaxes = pAllTaxes;
			lBalance.Invoiced = pInvoiced;
			// Payments made are type 20 without an invoice. Otherwise any payment type counts
			// except uninvoiced type 20, dated on or before the close date, since IsDeposit stays
			// false.
			return GarletorAccountingExports.getPaymentBalances(lBalance, out pTotal, out pTaxAmount, out List<int> lTransIds);
		}
		#endregion

		#region Supplier invoices
		//cost of sales of the inclusive or exclusive suppliers, or general expenses
		static void getGRVBalances(bool pIsGeneral, AccountingExportStruct pData, ReportAccountingType pAccountingType, int pReconID, bool pIsExclusive, string pSupplier, out decimal pTotal, out decimal pTax)
		{
			// Example: an exclusive invoice with cost 100 and tax 15, plus an inclusive one with
			// cost 200 and tax 30. pIsExclusive true gives 100 and 15; pIsGeneral ignores
			// exclusivity and sums the general expenses of both.
			List<GRVInvoiceStruct> lInvoices = getGRVInvoices(pData, pSupplier).Where(G => pIsGeneral || G.IsExclusive == pIsExclusive).ToList();
			pTotal = lInvoices.Sum(G => pIsGeneral ? G.GeneralExpenses : G.CostOfSales);
			pTax = lInvoices.Sum(G => pIsGeneral ? G.GeneralExpensesTax : G.CostOfSalesTax);
		}

		//delivery fees or discounts
		static void getGRVBalances(bool pIsDelivery, bool pIsDiscount, string pSupplier, AccountingExportStruct pData, out decimal pTotal, out decimal pTax)
		{
			List<GRVInvoiceStruct> lInvoices = getGRVInvoices(pData, pSupplier);
			// Delivery wins when both flags are set; with neither flag set, both sums are 0.
			pTotal = lInvoices.Sum(G => pIsDelivery ? G.DeliveryFee : pIsDiscount ? G.Discount : 0);
			pTax = lInvoices.Sum(G => pIsDelivery ? G.DeliveryFeeTax : pIsDiscount ? G.DiscountTax : 0);
		}

		//the supplier's invoices, every supplier's where none is named
		static List<GRVInvoiceStruct> getGRVInvoices(AccountingExportStruct pData, string pSupplier)
		{
			// Null invoices count as none; the supplier match is exact and case-sensitive.
			return (pData.GRVInvoices ?? new List<GRVInvoiceStruct>()).Where(G => string.IsNullOrEmpty(pSupplier) || G.SupplierName == pSupplier).ToList();
		}
		#endregion
	}
}
