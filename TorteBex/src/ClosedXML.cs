/*
 * Keeps one ClosedXML workbook with a single worksheet, made in the constructor, that callers fill
 * with values and styles by cell, column, row and range. Callers can also mark rows as column
 * headers. A converter later reads the sheet back as formatted text through getRows, and the
 * marked rows through getColumnHeaderRows. The header list stays sorted and free of duplicates,
 * and DeleteRow shifts it so it keeps pointing at the same rows. setCellValue looks at the cell's
 * number format when it runs, so a text format has to be set on the cell or column before the
 * value is written.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace TorteBex
{
    //a spreadsheet of one worksheet that the reports write onto, over the ClosedXML package
    public class ClosedXML
    {
        /// <summary>
        /// Has a single member, and setBordersThin handles only that member.
        /// </summary>
        public enum BorderSide
        {
            All
        }

        //excel allows no longer sheet name
        const int mMaxSheetNameLength = 31;
        /// <summary>
        /// Excel's text number format; setCellValue keeps numeric-looking strings as text in cells
        /// that carry it.
        /// </summary>
        const string mTextFormat = "@";
        /// <summary>
        /// Thousands separators and two decimals; callers get it from getCurrencyFormat to pass to
        /// setCellFormat or setColFormat.
        /// </summary>
        const string mCurrencyFormat = "#,##0.00";

        global::ClosedXML.Excel.XLWorkbook mWorkbook;
        global::ClosedXML.Excel.IXLWorksheet mWorksheet;
        /// <summary>
        /// Sheet row numbers, counting from 1, kept in ascending order without repeats by
        /// addRowToColumnHeadersRange and DeleteRow.
        /// </summary>
        List<int> mColumnHeaderRows = new List<int>();

        #region Constructor
        public ClosedXML(string pName)
        {
            // A null name throws at Length; a 40-character name is cut to its first 31 characters.
            string lSheetName = pName;
            if (lSheetName.Length > mMaxSheetNameLength)
            {
                lSheetName = lSheetName.Substring(0, mMaxSheetNameLength);
            }

            this.mWorkbook = new global::ClosedXML.Excel.XLWorkbook();
            this.mWorksheet = this.mWorkbook.Worksheets.Add(lSheetName);
        }
        #endregion

        #region Cells
        public void setCellValue(int pRow, int pCol, object pValue)
        {
            global::ClosedXML.Excel.IXLCell lCell = this.mWorksheet.Cell(pRow, pCol);
            // The as cast gives null for any non-string value, which sends that value straight to
            // FromObject.
            string lText = pValue as string;
            decimal lNumber;

            //numbers come as text, store them as numbers so the format shows them, except in text columns
            if (lText != null && lCell.Style.NumberFormat.Format != mTextFormat
                && decimal.TryParse(lText, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out lNumber))
            {
                // A string that parses is stored as a decimal, so that the cell's number format
                // applies to it. For example, "1234.5" under a culture with '.' as its decimal
                // separator is stored as 1234.5. "1,234.50" does not parse, because thousands
                // separators are not among the allowed styles, so it stays text.
                lCell.Value = lNumber;
            }
            else
            {
                // Non-strings, strings in text-formatted cells and strings that do not parse are
                // stored as they are.
                lCell.Value = global::ClosedXML.Excel.XLCellValue.FromObject(pValue, CultureInfo.CurrentCulture);
            }
        }

        public void setCellFontBold(int pRow, int pCol)
        {
            this.mWorksheet.Cell(pRow, pCol).Style.Font.Bold = true;
        }

        public void setCellColor(int pRow, int pCol, Color pColor)
        {
            this.mWorksheet.Cell(pRow, pCol).Style.Fill.BackgroundColor = global::ClosedXML.Excel.XLColor.FromColor(pColor);
        }

        public void setCellFormat(int pRow, int pCol, string pFormat)
        {
            this.mWorksheet.Cell(pRow, pCol).Style.NumberFormat.Format = pFormat;
        }

        public string getCurrencyFormat()
        {
            return mCurrencyFormat;
        }
        #endregion

        #region Columns
        public void setColWidth(int pCol, int pWidth)
        {
            this.mWorksheet.Column(pCol).Width = pWidth;
        }

        public void setColFormat(int pCol, string pFormat)
        {
            this.mWorksheet.Column(pCol).Style.NumberFormat.Format = pFormat;
        }

        public void setColAlignment(int pCol, HorizontalAlignment pAlignment)
        {
            // Right and Center map across; every other alignment becomes Left.
            this.mWorksheet.Column(pCol).Style.Alignment.Horizontal = this.getHorizontal(pAlignment);
        }

        public void setColFontSize(int pCol, int pSize)
        {
            this.mWorksheet.Column(pCol).Style.Font.FontSize = pSize;
        }
        #endregion

        #region Rows
        public void setRowFontBold(int pRow)
        {
            this.mWorksheet.Row(pRow).Style.Font.Bold = true;
        }

        public void addRowToColumnHeadersRange(int pRow)
        {
            // Adding 5, then 2, then 5 again leaves [2, 5].
            if (!this.mColumnHeaderRows.Contains(pRow))
            {
                this.mColumnHeaderRows.Add(pRow);
                this.mColumnHeaderRows.Sort();
            }
        }

        public void DeleteRow(int pRow)
        {
            // The worksheet moves the rows below up, so the header list is adjusted to match. For
            // example, headers [1, 4, 7] become [1, 6] after row 4 is deleted.
            this.mWorksheet.Row(pRow).Delete();

            //the rows below move up one, so do the column header rows
            this.mColumnHeaderRows.Remove(pRow);
            for (int i = 0; i < this.mColumnHeaderRows.Count; i++)
            {
                if (this.mColumnHeaderRows[i] > pRow)
                {
                    this.mColumnHeaderRows[i]--;
                }
            }
        }
        #endregion

        #region Ranges
        public void mergeAndAlign(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, HorizontalAlignment pHorizontal, VerticalAlignment pVertical)
        {
            global::ClosedXML.Excel.IXLRange lRange = this.mWorksheet.Range(pFirstRow, pFirstCol, pLastRow, pLastCol);
            // Merges first and then styles the whole range, so the alignment applies to the merged
            // cell.
            lRange.Merge();
            lRange.Style.Alignment.Horizontal = this.getHorizontal(pHorizontal);
            lRange.Style.Alignment.Vertical = this.getVertical(pVertical);
        }

        public void setBordersThin(int pFirstRow, int pFirstCol, int pLastRow, int pLastCol, Color pColor, BorderSide pSide)
        {
            global::ClosedXML.Excel.IXLBorder lBorder = this.mWorksheet.Range(pFirstRow, pFirstCol, pLastRow, pLastCol).Style.Border;
            global::ClosedXML.Excel.XLColor lColor = global::ClosedXML.Excel.XLColor.FromColor(pColor);

            switch (pSide)
            {
                case BorderSide.All:
                    // Thin lines in one colour around and inside the whole range.
                    lBorder.OutsideBorder = global::ClosedXML.Excel.XLBorderStyleValues.Thin;
                    lBorder.InsideBorder = global::ClosedXML.Excel.XLBorderStyleValues.Thin;
                    lBorder.OutsideBorderColor = lColor;
                    lBorder.InsideBorderColor = lColor;
                    break;
            }
        }
        #endregion

        #region Content for the converter
        //the text of every cell as formatted, from row 1 to the last used row and column 1 to the last used column
        internal List<string[]> getRows()
        {
            List<string[]> lRows = new List<string[]>();
            // Only cells with contents count, so rows or columns that are styled but empty do not
            // widen the output. Both calls return null on a sheet with no contents, which gives an
            // empty list.
            global::ClosedXML.Excel.IXLRow lLastRow = this.mWorksheet.LastRowUsed(global::ClosedXML.Excel.XLCellsUsedOptions.Contents);
            global::ClosedXML.Excel.IXLColumn lLastCol = this.mWorksheet.LastColumnUsed(global::ClosedXML.Excel.XLCellsUsedOptions.Contents);
            if (lLastRow == null || lLastCol == null)
            {
                return lRows;
            }

            int lRowCount = lLastRow.RowNumber();
            int lColCount = lLastCol.ColumnNumber();
            // Starts at row and column 1 even when the contents start later. Every array has the
            // same length, and blank cells become empty strings. For example, contents only in A1
            // and C3 give three arrays of three strings each.
            for (int lRow = 1; lRow <= lRowCount; lRow++)
            {
                string[] lCells = new string[lColCount];
                for (int lCol = 1; lCol <= lColCount; lCol++)
                {
                    // The text as the cell's number format renders it, not the raw value.
                    lCells[lCol - 1] = this.mWorksheet.Cell(lRow, lCol).GetFormattedString();
                }
                lRows.Add(lCells);
            }
            return lRows;
        }

        //the rows marked as column headers, 1 for the sheet's first row
        internal List<int> getColumnHeaderRows()
        {
            // Returns a copy, so a caller cannot change this object's list.
            return new List<int>(this.mColumnHeaderRows);
        }
        #endregion

        #region Alignment
        private global::ClosedXML.Excel.XLAlignmentHorizontalValues getHorizontal(HorizontalAlignment pAlignment)
        {
            switch (pAlignment)
            {
                case HorizontalAlignment.Right:
                    return global::ClosedXML.Excel.XLAlignmentHorizontalValues.Right;
                case HorizontalAlignment.Center:
                    return global::ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
                default:
                    return global::ClosedXML.Excel.XLAlignmentHorizontalValues.Left;
            }
        }

        /// <summary>
        /// Top and Center map across; every other alignment becomes Bottom.
        /// </summary>
        private global::ClosedXML.Excel.XLAlignmentVerticalValues getVertical(VerticalAlignment pAlignment)
        {
            switch (pAlignment)
            {
                case VerticalAlignment.Top:
                    return global::ClosedXML.Excel.XLAlignmentVerticalValues.Top;
                case VerticalAlignment.Center:
                    return global::ClosedXML.Excel.XLAlignmentVerticalValues.Center;
                default:
                    return global::ClosedXML.Excel.XLAlignmentVerticalValues.Bottom;
            }
        }
        #endregion
    }
}
