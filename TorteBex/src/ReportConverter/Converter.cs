/*
 * Builds a Report from a filled ClosedXML sheet. It copies the titles, descriptions and period
 * fields, reads every used cell as text, and turns the sheet's header row numbers, which count
 * from 1, into indexes into those rows, which count from 0. The shorter overload passes an empty
 * list of subtitles.
 */
using System;
using System.Collections.Generic;

namespace TorteBex.ReportConverter
{
    //turns a report written onto a sheet into a report
    public static class Converter
    {
        #region Convert from excel
        public static Report ConvertFromExcel(ClosedXML pExcelView, string pTitle, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate)
        {
            //no subtitles, the period shown
            return ConvertFromExcel(pExcelView, pTitle, new List<string>(), pDescriptions, pStartDate, pEndDate, false);
        }

        public static Report ConvertFromExcel(ClosedXML pExcelView, string pTitle, List<string> pSubTitles, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate, bool pNoPeriod)
        {
            Report lReport = new Report();
            lReport.Title = pTitle;
            lReport.SubTitles = pSubTitles;
            lReport.Descriptions = pDescriptions;
            lReport.StartDate = pStartDate;
            lReport.EndDate = pEndDate;
            lReport.NoPeriod = pNoPeriod;
            // Rows is read first because the header rows below are checked against its count.
            lReport.Rows = pExcelView.getRows();

            //sheet rows count from 1, the report's rows from 0
            lReport.ColumnHeaderRows = new List<int>();
            foreach (int lRow in pExcelView.getColumnHeaderRows())
            {
                // Header rows beyond the last used row are dropped. With 10 rows, sheet row 10
                // becomes index 9 and sheet row 11 is left out. The sorted order of the sheet's
                // list is kept.
                if (lRow <= lReport.Rows.Count)
                {
                    lReport.ColumnHeaderRows.Add(lRow - 1);
                }
            }

            return lReport;
        }
        #endregion
    }
}
