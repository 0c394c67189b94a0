/*
 * A console program that picks a report or an export by its first argument and prints the result
 * as tab-separated text. The report classes return a Report, which printReport prints. The summary
 * and postinglines commands first read an AccountingExportStruct from a JSON file. The taxinvoices
 * command prints a result flag, a message and the invoices as JSON. Flags are found anywhere in
 * the arguments, options take the argument that follows them, and the exit code is 0 on success
 * and 1 for no command or an unknown one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelraBex;
using BelraBex.Structs;
using Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPMS2CRS;
using TorteBex.POS_And_Stock;
using TorteBex.Revenue;
using TorteBex.ReportConverter;

namespace Example
{
    //one command a report or export: mono Example.exe COMMAND ARGUMENTS
    class Program
    {
        static int Main(string[] pArgs)
        {
            if (pArgs.Length == 0)
            {
                // With no arguments, the program prints the usage line and returns exit code 1.
                Console.WriteLine("usage: covers FROM TO | products [--not-active] [--by-product] [--category ID] [--subcategory ID] | dayends"
                    + " | revenue RECONID [--comp] [--ghost] [--hourly] [--vat-incl] [--packages-only] [--split-gl] [--bl]"
                    + " | taxinvoices START_EXPORT_ID EXPORT_ID [--detailed] [--post] [--account ID]"
                    + " | summary FILE.json RECONID DayEnd|CloseAndPost | postinglines FILE.json RECONID DayEnd|CloseAndPost");
                return 1;
            }
            // Each command reads its positional arguments by index from pArgs[1] on, in the order
            // the usage line shows.
            switch (pArgs[0])
            {
                case "covers":
                    printReport(new Covers().CoversReport(parseDate(pArgs[1]), parseDate(pArgs[2])));
                    break;
                case "products":
                    // Contains matches a flag exactly, wherever it appears in the arguments. An
                    // option that is absent reaches the report as -1, through getOption.
                    printReport(new ProductList().ProductListReport(pArgs.Contains("--not-active"), pArgs.Contains("--by-product"), getOption(pArgs, "--category"), getOption(pArgs, "--subcategory")));
                    break;
                case "dayends":
                    // Prints the Description of each loaded day-end, one per line.
                    foreach (DailyRevenueVSBudget.DayEndDetails lDayEnd in new DailyRevenueVSBudget().LoadDayEnds())
                        Console.WriteLine(lDayEnd.Description);
                    break;
                case "revenue":
                    printRevenue(pArgs);
                    break;
                case "taxinvoices":
                    printTaxInvoices(pArgs);
                    break;
                case "summary":
                    // The argument order is the file, then the day-end id, then the type name.
                    // DoSummaryTotals below takes the type before the id.
                    printSummary(DayEndAnalysisClass.AccountingSummaryExportPrintReport(readExport(pArgs[1]), int.Parse(pArgs[2]), parseType(pArgs[3])));
                    break;
                case "postinglines":
                    printLines(GarletorAccountingExports.DoSummaryTotals(readExport(pArgs[1]), parseType(pArgs[3]), int.Parse(pArgs[2])));
                    break;
                default:
                    Console.WriteLine("unknown command " + pArgs[0]);
                    return 1;
            }
            return 0;
        }

        static void printRevenue(string[] pArgs)
        {
            DailyRevenueVSBudget.DailyRevenueDetails lDetails = new DailyRevenueVSBudget.DailyRevenueDetails();
            lDetails.ReconID = int.Parse(pArgs[1]);
            lDetails.IncludeComp = pArgs.Contains("--comp");
            lDetails.IncludeGhost = pArgs.Contains("--ghost");
            lDetails.IncludeHourly = pArgs.Contains("--hourly");
            lDetails.VatIncl = pArgs.Contains("--vat-incl");
            lDetails.PackagesOnly = pArgs.Contains("--packages-only");
            lDetails.SplitGL = pArgs.Contains("--split-gl");
            lDetails.checkBoxBL = pArgs.Contains("--bl");
            Report lReport = new DailyRevenueVSBudget().printRevenueVSBudget(lDetails);
            // A null report is printed as a message rather than through printReport.
            if (lReport == null)
                Console.WriteLine("Day-end " + lDetails.ReconID + " has no previous day-end.");
            else
                printReport(lReport);
        }

        static DateTime parseDate(string pText)
        {
            // Only the exact form parses: "2026-12-01" does, while "2026-12-1" throws
            // FormatException.
            return DateTime.ParseExact(pText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        static int getOption(string[] pArgs, string pName)
        {
            int lIndex = Array.IndexOf(pArgs, pName);
            // The value has to follow the option's name. For example, "--category 7" gives 7, and
            // an absent option gives -1.
            return lIndex >= 0 ? int.Parse(pArgs[lIndex + 1]) : -1;
        }

        //the day-end's transactions, balances and supplier invoices as the calling program fills them
        static AccountingExportStruct readExport(string pPath)
        {
            // Reads the whole file and deserialises it with Json.NET.
            return JsonConvert.DeserializeObject<AccountingExportStruct>(File.ReadAllText(pPath));
        }

        static ReportAccountingType parseType(string pText)
        {
            // Matching is case-sensitive, and a name that is not a member of the enum throws
            // ArgumentException.
            return (ReportAccountingType)Enum.Parse(typeof(ReportAccountingType), pText);
        }

        static string formatAmount(decimal pAmount)
        {
            // Always two decimals, with a '.' separator and no thousands separators: 1234.5 prints
            // as "1234.50".
            return pAmount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        //the labels, then each row's cells separated by tabs, bold rows marked with a leading *
        static void printSummary(AccountingSummaryExportModel pSummary)
        {
            Console.WriteLine("Close no: " + pSummary.Labels.CloseNoLabel + "\tClose date: " + pSummary.Labels.CloseDateLabel
                + "\tOpening balance: " + pSummary.Labels.OpenBalanceLabel + "\tClosing balance: " + pSummary.Labels.CloseBalanceLabel);
            foreach (DayEndAnalysisClass.AccountingSummaryExportRow lRow in pSummary.Rows)
                Console.WriteLine((lRow.FontBold ? "*" : "") + string.Join("\t", lRow.Debtor, lRow.GLCode, lRow.GLDescription, lRow.Folio, lRow.EffectiveDate, lRow.BankDate,
                    lRow.CaptureDate, lRow.ExclTax, lRow.Tax, lRow.InclTax, lRow.TaxPercentage, lRow.TotalCredit));
        }

        //each line's fields separated by tabs: its flags by name, its transactions by id, dates where set
        static void printLines(List<AccountingLineItem> pLines)
        {
            foreach (AccountingLineItem lLine in pLines)
            {
                // Unset flags stay as empty strings and are filtered out at the join. A payment
                // that is also an allocation prints "Payment,Allocation", and a line with no flags
                // prints an empty field.
                string[] lFlags = new[] { lLine.IsWriteOff ? "WriteOff" : "", lLine.IsRefund ? "Refund" : "", lLine.IsReturns ? "Returns" : "", lLine.IsCreditNote ? "CreditNote" : "",
                    lLine.IsPayment ? "Payment" : "", lLine.IsDepositPayment ? "DepositPayment" : "", lLine.IsPaymentMade ? "PaymentMade" : "", lLine.IsAllocation ? "Allocation" : "" };
                Console.WriteLine(string.Join("\t", lLine.GLCode, lLine.GLDescription, lLine.Debtor, formatAmount(lLine.Amount), formatAmount(lLine.AmountExl), formatAmount(lLine.TaxAmount),
                    lLine.TaxPerc.ToString(CultureInfo.InvariantCulture), lLine.TaxID, lLine.ExpenseTypeID, string.Join(",", lFlags.Where(F => F != "")),
                    string.Join(",", lLine.TransIds), formatDate(lLine.EffectiveDate), formatDate(lLine.DateCreated)));
            }
        }

        static string formatDate(DateTime pDate)
        {
            // DateTime.MinValue marks an unset date and prints as an empty field.
            return pDate == DateTime.MinValue ? "" : pDate.ToString("yyyy-MM-dd HH:mm");
        }

        //title, subtitles, descriptions, the period unless there is none, then the rows' cells separated by tabs
        static void printReport(Report pReport)
        {
            Console.WriteLine(pReport.Title);
            // Subtitles print before descriptions, one per line.
            foreach (string lLine in pReport.SubTitles.Concat(pReport.Descriptions))
                Console.WriteLine(lLine);
            if (!pReport.NoPeriod)
                Console.WriteLine("Period: " + pReport.StartDate.ToString("yyyy-MM-dd") + " to " + pReport.EndDate.ToString("yyyy-MM-dd"));
            // Blank rows are printed too, as tabs only, so the lines keep the sheet's row
            // positions.
            foreach (string[] lRow in pReport.Rows)
                Console.WriteLine(string.Join("\t", lRow));
        }

        //builds (or posts) the invoices of the export range, then prints the result, the message and the invoices as json
        static void printTaxInvoices(string[] pArgs)
        {
            // Starts as null and is filled through ref by TaxInvoices.
            List<JObject> lInvoices = null;
            // The arguments are the --post and --detailed flags, the first and last export ids,
            // and the account id, which is -1 when --account is absent.
            bool lResult = GarletorAccountingExports.TaxInvoices(pArgs.Contains("--post"), ref lInvoices, pArgs.Contains("--detailed"), int.Parse(pArgs[1]), int.Parse(pArgs[2]), out string lMessage, getOption(pArgs, "--account"));
            Console.WriteLine("Result: " + lResult);
            Console.WriteLine("Message: " + lMessage);
            Console.WriteLine(new JArray(lInvoices).ToString());
        }
    }
}
