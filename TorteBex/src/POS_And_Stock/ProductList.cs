/*
 * Builds the Product List spreadsheet: a bold header row of 14 columns, then one row per product,
 * with flags shown as "X". The products come from a query filtered by active state and by an
 * optional category and sub-category. A single method writes the header, assembles the SQL from
 * pieces, and fills rows at fixed column numbers. Rows whose product type has a ProductTypeType
 * other than 1 are skipped, and the Stock flag of a product with a master product comes from the
 * master. The sheet is handed to the report converter with the current time as both dates.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;

using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.POS_And_Stock
{
    public class ProductList
    {
        /// <summary>
        /// The sheet being built; it is replaced on every call to ProductListReport.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Row cursor: 1 for the header, then advanced once per written product.
        /// </summary>
        int row;

        /// <summary>
        /// Column cursor used only while writing the header; data cells use fixed column numbers 1
        /// to 14.
        /// </summary>
        int col;

        private System.DateTime mStartDate;

        /// <summary>
        /// When pNotActive is true, inactive products are included. pByProduct sorts by name alone
        /// instead of category then name. pCategoryID and pSubCategoryID filter only when they are
        /// 1 or more, and the sub-category is only applied together with a category.
        /// </summary>
        public Report ProductListReport(bool pNotActive, bool pByProduct, int pCategoryID, int pSubCategoryID)
        {
            string lQuery;
            string lMainCategory;
            List<string> lHeaderList = new List<string>();
            List<string> lSubTitleList = new List<string>();

            this.mStartDate = System.DateTime.Now;
            lMainCategory = "Product List";


            // This text goes to the converter's header list; the subtitle list stays empty.
            lHeaderList.Add("This report generates a list of all active products on the system");

            #region Create excel and headers
            this.mExcelView = new ClosedXML("Product List");

            this.row = 1;
            this.col = 1;

            // The header occupies row 1; it is marked as the column headers range and made bold
            // before the labels are written.
            this.mExcelView.addRowToColumnHeadersRange(this.row);
            this.mExcelView.setRowFontBold(this.row);

            this.mExcelView.setColWidth(this.col, 20);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.row, this.col, "Name");

            this.col++;
            this.mExcelView.setColWidth(this.col, 20);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.row, this.col, "Description");

            this.col++;
            this.mExcelView.setColWidth(this.col, 14);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.row, this.col, "Category");

            this.col++;
            this.mExcelView.setColWidth(this.col, 14);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.row, this.col, "Sub Category");

            this.col++;
            this.mExcelView.setColWidth(this.col, 14);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.row, this.col, "Measurement Type");

            this.col++;
            this.mExcelView.setColWidth(this.col, 14);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.row, this.col, "Measurement Size");

            this.col++;
            this.mExcelView.setColWidth(this.col, 8);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.row, this.col, "Sell");

            this.col++;
            this.mExcelView.setColWidth(this.col, 8);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.row, this.col, "Purchase");

            this.col++;
            this.mExcelView.setColWidth(this.col, 8);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.row, this.col, "Issue");

            this.col++;
            this.mExcelView.setColWidth(this.col, 8);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.row, this.col, "Stock");

            this.col++;
            this.mExcelView.setColWidth(this.col, 8);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.row, this.col, "Bulk");

            this.col++;
            this.mExcelView.setColWidth(this.col, 8);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.row, this.col, "Recipe");

            this.col++;
            this.mExcelView.setColWidth(this.col, 10);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.row, this.col, "Smaller Unit");

            this.col++;
            this.mExcelView.setColWidth(this.col, 8);
            this.mExcelView.setColFontSize(this.col, 8);
            this.mExcelView.setColAlignment(this.col, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.row, this.col, "Active");

            this.col++;
            this.row++;
            #endregion
            #region Declaring Queries
            // Selected columns by index: 0 name, 1 description, 2 category name, 3 sub-category
            // name, 4 ProductID, 6 NeverSold, 7 StockItem, 8 CanBePurchased, 9 IsBulkProduct, 10
            // IsRecipe, 11 IsSmallProduct, 12 IsActive, 13 NeverIssued, 15 the product type's
            // ProductTypeType, 16 MasterProductID. The loop reads them by position, so reordering
            // this list changes what lands in each cell.
            lQuery = "SELECT prod.Name,prod.Description,(SELECT Name FROM GarletorProductTypes WHERE GarletorProductTypes.ProductTypeID = prod.ProductTypeID) AS Main_Category,(SELECT Name FROM GarletorSubCategories WHERE GarletorSubCategories.SubCategoryID = prod.SubCategoryID) AS SubCategoryID,prod.ProductID,prod.MeasurementTypeID,prod.NeverSold,prod.StockItem,prod.CanBePurchased,prod.IsBulkProduct,prod.IsRecipe,prod.IsSmallProduct,prod.IsActive,prod.NeverIssued,prod.SalesQuantity AS measurementsize,(SELECT ProductTypeType FROM GarletorProductTypes WHERE GarletorProductTypes.ProductTypeID = prod.ProductTypeID),prod.MasterProductID";
            string FullTable = " FROM Sdlproducts as prod";
            // Without the active filter the condition starts empty, so the category filter has to
            // open its own WHERE instead of appending AND.
            string condition = (pNotActive == true) ? "" : " WHERE prod.IsActive = " + DatabaseHandler.SQLBoolean(true);
            if (pCategoryID >= 1)
            {
                // With pNotActive false, the result is the active test AND the category test. With
                // pNotActive true, only the category test follows WHERE.
                if (!condition.Contains("WHERE"))
                    condition = " WHERE PT.ProductTypeID = " + Utils.SQLSetIdStr(pCategoryID);
                else
                    condition += " AND PT.ProductTypeID = " + Utils.SQLSetIdStr(pCategoryID);
                // The PT alias used by the category filter is defined by this join, so the join is
                // added only together with that filter.
                FullTable += " INNER JOIN GarletorProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = prod.ProductTypeID";
                // The sub-category test always follows the category test, so appending it with AND
                // gives valid SQL.
                if (pSubCategoryID >= 1)
                {
                    FullTable += " INNER JOIN GarletorSubCategories SC WITH (NOLOCK) ON prod.SubCategoryID = SC.SubCategoryID";
                    condition += " AND SC.SubcategoryID = " + Utils.SQLSetIdStr(pSubCategoryID);
                }
            }


            lQuery = lQuery + FullTable + condition;

            lQuery = lQuery + " ORDER BY ";
            if (pByProduct)
                lQuery = lQuery + "prod.Name";
            else
                lQuery = lQuery + "Main_Category,prod.Name";
            #endregion
            // Rows come back in the order chosen above; an empty result leaves only the header on
            // the sheet.
            DataTable dt = GarletorCache.GetDataTable(GarletorCache.GetDataSet(lQuery));
            #region Get list and add to excel
            foreach (DataRow dr in dt.Rows)
            {
                // Only products whose product type has ProductTypeType 1 are listed; other rows
                // are skipped without advancing the row cursor.
                if (Utils.SQLObjectGetId(dr[15]) != 1)
                    continue;
                this.mExcelView.setCellValue(this.row, 1, Utils.SQLObjectGetString(dr[0]));
                this.mExcelView.setCellValue(this.row, 2, Utils.SQLObjectGetString(dr[1]));
                this.mExcelView.setCellValue(this.row, 3, Utils.SQLObjectGetString(dr[2]));
                this.mExcelView.setCellValue(this.row, 4, Utils.SQLObjectGetString(dr[3]));
                //productId
                int productId = Utils.SQLObjectGetId(dr[4]);
                int masterProductId = Utils.SQLObjectGetId(dr[16]);

                // The master product is looked up for every row but is only read when
                // masterProductId is above 0.
                var masterProduct = SdhProducts.GetProduct(masterProductId);

                // Measurement type and size come from GarletorCache by productId, not from the
                // query's MeasurementTypeID and measurementsize columns.
                this.mExcelView.setCellValue(this.row, 5, GarletorCache.GetProductMeasurementType(productId).ToString());
                this.mExcelView.setCellValue(this.row, 6, GarletorCache.GetProductMeasurementString(productId));
                // Sell and Issue are stored as negatives (NeverSold, NeverIssued), so X is shown
                // when the flag is false. Purchase and the later flags show X when true.
                this.mExcelView.setCellValue(this.row, 7, Utils.SQLGetObjectBoolean(dr[6]) == false ? "X" : "");
                this.mExcelView.setCellValue(this.row, 8, Utils.SQLGetObjectBoolean(dr[8]) == true ? "X" : "");
                this.mExcelView.setCellValue(this.row, 9, Utils.SQLGetObjectBoolean(dr[13]) == false ? "X" : "");

                //Stock
                if (masterProductId > 0)
                {
                    // For a product with a master, Stock mirrors the master's IsStockItem, and the
                    // cell is left unwritten when that is false. Otherwise the product's own
                    // StockItem flag decides.
                    if (masterProduct.IsStockItem)
                        this.mExcelView.setCellValue(this.row, 10, "X");
                }
                else
                {
                    this.mExcelView.setCellValue(this.row, 10, Utils.SQLGetObjectBoolean(dr[7]) == true ? "X" : "");
                }
                // Columns 11 to 14 are Bulk, Recipe, Smaller Unit and Active, matching the header
                // order.
                this.mExcelView.setCellValue(this.row, 11, Utils.SQLGetObjectBoolean(dr[9]) == true ? "X" : "");
                this.mExcelView.setCellValue(this.row, 12, Utils.SQLGetObjectBoolean(dr[10]) == true ? "X" : "");
                this.mExcelView.setCellValue(this.row, 13, Utils.SQLGetObjectBoolean(dr[11]) == true ? "X" : "");
                this.mExcelView.setCellValue(this.row, 14, Utils.SQLGetObjectBoolean(dr[12]) == true ? "X" : "");

                this.row++;
            }
            #endregion
            // Both report dates are the current time, since this list has no date range. The
            // trailing true is passed through to the converter unchanged.
            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, lMainCategory, lSubTitleList, lHeaderList,  System.DateTime.Now, System.DateTime.Now, true);
        }
    }
}
