using System;
using System.Collections.Generic;
using BelraBex.Structs;
using Enums;

namespace BelraBex
{
	public partial class GarletorAccountingExports
	{
		#region Rules
		/// <summary>
		/// MinValue marks a date never set, so a returned date of MinValue means not returned.
		/// </summary>
		internal static bool isDateMinValue(DateTime pDate)
		{
			return pDate == DateTime.MinValue;
		}

		//outside close-and-post only the day-end's own and reversed transactions count
		static bool isInRecon(AccountingTransStruct pTran, BalanceStruct pBalance)
		{
			return pBalance.AccountingType == ReportAccountingType.CloseAndPost || pTran.ReconID == pBalance.ReconID || pTran.IsReversal;
		}

		//a levy passes the sales rule but for its levy
		static bool isLevy(AccountingTransStruct pTran, BalanceStruct pBalance)
		{
			// a returned levy never counts. LevyID is cleared because isSales rejects any LevyID
			// above zero.
			if (pTran.LevyID <= 0 || !isDateMinValue(pTran.ReturnedDate))
				return false;
			pTran.LevyID = 0;
			return isSales(pTran, pBalance.AccountingType, pBalance.ReconID);
		}
		#endregion

		#region Balances
		//sums amount (tax included) and tax over the transactions of the gl code, and of the tax unless all taxes, that pass the rule
		static bool sumBalances(BalanceStruct pBalance, Func<AccountingTransStruct, bool> pRule, out decimal pTotal, out decimal pTax, out List<int> pTransIds)
		{
			pTotal = 0;
			pTax = 0;
			pTransIds = new List<int>();
			// null transactions sum to nothing and give false.
			foreach (AccountingTransStruct lTran in pBalance.Transactions ?? new List<AccountingTransStruct>())
			{
				// the tax pair must match on id and exact percentage, so (1, 15) and (1, 14.99)
				// are summed apart.
				if (lTran.GLCode == pBalance.GLCode && (pBalance.AllTaxes || (lTran.TaxID == pBalance.Tax.Key && lTran.TaxPercentage == pBalance.Tax.Value)) && pRule(lTran))
				{
					pTotal += lTran.Amount;
					pTax += lTran.TaxAmount;
					pTransIds.Add(lTran.TransactionID);
				}
			}
			// this is false only when nothing passed; matches that net to zero still give true, so
			// callers test the total.
			return pTransIds.Count > 0;
		}

		//sales, or returns (returned date set)
		internal static bool getSalesBalances(BalanceStruct pBalance, out decimal pTotal, out decimal pTax)
		{
			// IsReturns flips the date test, so a set returned date counts only for returns.
			return sumBalances(pBalance, T => isSales(T, pBalance.AccountingType, pBalance.ReconID) && isDateMinValue(T.ReturnedDate) != pBalance.IsReturns, out pTotal, out pTax, out List<int> lTransIds);
		}

		internal static bool getExpenseBalances(BalanceStruct pBalance, out decimal pTotal, out decimal pTax)
		{
			return sumBalances(pBalance, T => isExpense(T, pBalance.AccountingType, pBalance.ReconID), out pTotal, out pTax, out List<int> lTransIds);
		}

		//levies, credit notes or else others (expense types not excluded from them)
		internal static bool getBalances(BalanceStruct pBalance, out decimal pTotal, out decimal pTax, out List<int> pTransIds)
		{
			return sumBalances(pBalance, T => isInRecon(T, pBalance)
				&& (pBalance.IsLevies ? isLevy(T, pBalance)
					: pBalance.IsCreditNotes ? T.ExpenseTypeID == 24 || T.CreditNoteID > 0
					: T.ExpenseTypeID > 0 && !T.ExcludeFromOthers), out pTotal, out pTax, out pTransIds);
		}

		//deposits: the payments received after the close date, over all taxes
		internal static bool getBalances(BalanceStruct pBalance, out decimal pTotal, out List<int> pTransIds)
		{
			// deposits are one line per gl code, so the tax filter is dropped.
			pBalance.AllTaxes = true;
			return getPaymentBalances(pBalance, out pTotal, out decimal lTax, out pTransIds);
		}

		//payments made (type 20 without invoice), or payments received up to the close date (after it for deposits)
		internal static bool getPaymentBalances(BalanceStruct pBalance, out decimal pTotal, out decimal pTax, out List<int> pTransIds)
		{
			return sumBalances(pBalance, T => isInRecon(T, pBalance)
				&& (pBalance.PaymentsMade ? T.PaymentTypeID == 20 && T.InvoiceID <= 0
					: T.PaymentTypeID > 0 && (T.PaymentTypeID != 20 || T.InvoiceID > 0) && (T.EffectiveDate > pBalance.CloseDate) == pBalance.IsDeposit), out pTotal, out pTax, out pTransIds);
		}

		//the transactions of the credit note's gl code that the balance sums
		static List<int> getCreditNoteTransactions(BalanceStruct pBalance, AccountingLineItem pLine)
		{
			pBalance.GLCode = pLine.GLCode;
			getBalances(pBalance, out decimal lTotal, out decimal lTax, out List<int> lTransIds);
			return lTransIds;
		}
		#endregion

		#region Lines
		//in close-and-post, payments and credit notes are posted as negative amounts
		static AccountingLineItem adjustAmountNegative(ReportAccountingType pAccountingType, AccountingLineItem pLine)
		{
			// day-end lines keep the sign their section gave them. Amount 80, AmountExl 70 and
			// TaxAmount 10 become -80, -70 and -10.
			if (pAccountingType == ReportAccountingType.CloseAndPost && (pLine.IsPayment || pLine.IsCreditNote))
			{
				pLine.Amount = -pLine.Amount;
				pLine.AmountExl = -pLine.AmountExl;
				pLine.TaxAmount = -pLine.TaxAmount;
			}
			return pLine;
		}
		#endregion
	}
}
