/*
 * Bundles the summary's rows with the label texts of its heading.
 */
using System.Collections.Generic;
using BelraBex;

namespace SPMS2CRS
{
	//the printable day-end or close-and-post summary
	public class AccountingSummaryExportModel
	{
		public AccountingSummaryExportLabel Labels;
		public List<DayEndAnalysisClass.AccountingSummaryExportRow> Rows;
	}

	public class AccountingSummaryExportLabel
	{
		public string OpenBalanceLabel;
		public string CloseBalanceLabel;
		public string CloseDateLabel;
		public string CloseNoLabel;
	}
}
