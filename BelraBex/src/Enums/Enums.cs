namespace Enums
{
	/// <summary>
	/// DayEnd is zero, so an unset accounting type reads as DayEnd, not CloseAndPost.
	/// </summary>
	public enum ReportAccountingType
	{
		DayEnd,
		CloseAndPost
	}

	//expense types that never go to the accounting system as sales
	public enum ExpenseTypes
	{
		REFUND_UNDERPAYMENT = 30,
		EXPENSE_OPENING_BALANCE = 31,
		OPENING_BALANCE = 32,
		CLOSING_BALANCE = 33,
		REFUND_EXPENSES = 34,
		REFUND_DEPOSIT = 35
	}

	public enum ProductTypeTypes
	{
		EXPENSE = 2
	}

	public enum Systems
	{
		NONE = 0,
		PASTEL = 1
	}

	public enum InvoiceReport
	{
		OB = 1
	}

	public enum InvoiceLineType
	{
		StandardLine = 0
	}
}
