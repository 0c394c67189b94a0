/*
 * Declares the value types passed between the calling program and the balance and posting code.
 * These are the export data with its transactions and supplier invoices, the lines to post, and
 * the BalanceStruct that tells a balance helper which transactions to sum. All are structs, so a
 * helper that changes a field changes only its own copy.
 */
using System;
using System.Collections.Generic;
using Enums;

namespace BelraBex.Structs
{
	#region Export data
	//what the calling program fills for the day-end summary and the summary posting lines
	public struct AccountingExportStruct
	{
		/// <summary>
		/// A null list sums as empty in the balance helpers.
		/// </summary>
		public List<AccountingTransStruct> Transactions;
		public AccountingBalancesStruct Balances;
		public List<GRVInvoiceStruct> GRVInvoices;
	}

	public struct AccountingBalancesStruct
	{
		public decimal OpeningBalance;
		public decimal ClosingBalance;
		/// <summary>
		/// Payments received after this date count as deposits; the rest count as received
		/// payments.
		/// </summary>
		public DateTime CloseDate;
		public string Debtor;
	}

	//one transaction; Amount includes tax
	public struct AccountingTransStruct
	{
		public int TaxID;
		public int InvoiceID;
		public int ExpenseTypeID;
		public int ProductID;
		public int ReconID;
		public int PaymentTypeID;
		public int LevyID;
		public int CreditNoteID;
		public int TransactionID;
		public double TaxPercentage;
		/// <summary>
		/// MinValue means not returned; any other date marks a return in the sales balances.
		/// </summary>
		public DateTime ReturnedDate;
		public DateTime EffectiveDate;
		public DateTime CreatedDate;
		public string GLCode;
		public string GLDescription;
		/// <summary>
		/// A reversal counts whatever its ReconID.
		/// </summary>
		public bool IsReversal;
		public bool AdjustNegativeAmount;
		public bool ExcludeFromOthers;
		public bool IsReFund;
		public decimal Amount;
		public decimal TaxAmount;
	}

	//a goods-received (supplier) invoice; amounts include tax
	public struct GRVInvoiceStruct
	{
		public string SupplierName;
		public bool IsExclusive;
		public decimal CostOfSales;
		public decimal CostOfSalesTax;
		public decimal GeneralExpenses;
		public decimal GeneralExpensesTax;
		public decimal DeliveryFee;
		public decimal DeliveryFeeTax;
		public decimal Discount;
		public decimal DiscountTax;
	}
	#endregion

	#region Posting lines
	//one line to post to the accounting system
	public struct AccountingLineItem
	{
		public string GLCode;
		public string GLDescription;
		public string Debtor;
		public bool IsWriteOff;
		public bool IsRefund;
		public bool IsReturns;
		public bool IsCreditNote;
		public bool IsPayment;
		public bool IsDepositPayment;
		public bool IsPaymentMade;
		public bool IsAllocation;
		public List<int> TransIds;
		public decimal Amount;
		public decimal AmountExl;
		public decimal TaxAmount;
		public double TaxPerc;
		public int TaxID;
		public int ExpenseTypeID;
		public DateTime EffectiveDate;
		public DateTime DateCreated;
	}

	//what a balance helper sums: the transactions of one gl code in one section
	public struct BalanceStruct
	{
		public List<AccountingTransStruct> Transactions;
		public string GLCode;
		public bool IsExpenseType;
		public bool ExcludeOthers;
		public bool IsLevies;
		public bool IsCreditNotes;
		public bool IsReturns;
		public bool IsDeposit;
		public bool PaymentsMade;
		public bool AllTaxes;
		public bool Invoiced;
		public int ReconID;
		public ReportAccountingType AccountingType;
		/// <summary>
		/// Key is the tax id and Value the percentage, matched with exact equality unless AllTaxes
		/// is set.
		/// </summary>
		public KeyValuePair<int, double> Tax;
		public DateTime CloseDate;
	}
	#endregion
}
