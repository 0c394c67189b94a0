//the revenue reports name the report without a using of their own
global using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;

namespace TorteBex.ReportConverter
{
    //a report as the converter makes it from a sheet, for a caller to show or print
    public class Report
    {
        /// <summary>
        /// The revenue report ends this title with the selected day-end number.
        /// </summary>
        public string Title;
        /// <summary>
        /// Empty, never null, when the shorter converter overload built the report.
        /// </summary>
        public List<string> SubTitles;
        public List<string> Descriptions;

        //the period, unless NoPeriod says there is none to show
        public DateTime StartDate;
        public DateTime EndDate;
        /// <summary>
        /// The shorter converter overload always sets this to false.
        /// </summary>
        public bool NoPeriod;

        //the sheet's cells as formatted text, Rows[0] being the sheet's first row, all rows as wide
        public List<string[]> Rows;

        //indexes into Rows of the column header rows
        public List<int> ColumnHeaderRows;
    }
}
