/*
 * Runs ProductList.ProductListReport over a fixed product table and checks which product names it
 * lists and in what order. The inputs are its two flags and the category and subcategory filters,
 * where -1 means no filter. The data mixes active and inactive products and includes a product of
 * type 3, whose ProductTypeType is 2. Two products name a master product.
 */
using System.Linq;
using TorteBex.POS_And_Stock;
using TorteBex.ReportConverter;
using Xunit;

namespace Garletor.Tests
{
    public class ProductListTests
    {
        //two categories of sold products (type 1), one expense category (type 2), one product inactive
        public ProductListTests()
        {
            TestDatabase.Reset(
                "INSERT INTO GarletorProductTypes(ProductTypeID,Name,ProductTypeType) VALUES (1,'Beverages',1),(2,'Food',1),(3,'Rooms',2)",
                "INSERT INTO GarletorSubCategories VALUES (1,'Beer'),(2,'Wine'),(3,'Mains')",
                "INSERT INTO GarletorMeasurementTypes VALUES (1,'Volume','ml')",
                "INSERT INTO GarletorProducts(ProductID,Name,Description,ProductTypeID,SubCategoryID,MeasurementTypeID,StockItem,CanBePurchased,IsActive,SalesQuantity) VALUES "
                    + "(1,'Lager','Beer',1,1,1,1,1,1,340),(2,'Burger','Beef',2,3,NULL,0,0,1,1),(3,'Stout','Old',1,1,1,1,1,0,750),(4,'Red','Wine',1,2,1,0,1,1,750),(5,'Suite','Room',3,NULL,NULL,0,0,1,1)",
                "INSERT INTO GarletorProducts(ProductID,Name,ProductTypeID,SubCategoryID,StockItem,IsActive,MasterProductID) VALUES (6,'Lager Half',1,1,0,1,1),(7,'Burger Half',2,3,1,1,2)");
        }

        static string[] names(Report pReport)
        {
            // Row 0 is the header, so only product rows are read, each by its first cell.
            return pReport.Rows.Skip(1).Select(R => R[0]).ToArray();
        }

        [Fact]
        public void ProductListReport_ListsActiveSoldProductsByCategory()
        {
            Report lReport = new ProductList().ProductListReport(false, false, -1, -1);

            Assert.Equal("Product List", lReport.Title);
            Assert.True(lReport.NoPeriod);
            // Stout is inactive and Suite's type is not type 1, so both are missing; Beverages
            // comes before Food, and within Beverages the Beer subcategory comes before Wine.
            Assert.Equal(new[] { "Lager", "Lager Half", "Red", "Burger", "Burger Half" }, names(lReport));
            // The sixth cell joins the SalesQuantity of 340 with the measurement unit.
            Assert.Equal(new[] { "Lager", "Beer", "Beverages", "Beer", "Volume", "340 ml", "X", "X", "X", "X", "", "", "", "X" }, lReport.Rows[1]);
        }

        [Fact]
        public void ProductListReport_NotActiveAndByProduct()
        {
            // With both flags set, the inactive Stout appears and the names are sorted
            // alphabetically across categories.
            Assert.Equal(new[] { "Burger", "Burger Half", "Lager", "Lager Half", "Red", "Stout" }, names(new ProductList().ProductListReport(true, true, -1, -1)));
        }

        [Fact]
        public void ProductListReport_FiltersCategoryAndSubCategory()
        {
            Assert.Equal(new[] { "Lager", "Lager Half", "Red" }, names(new ProductList().ProductListReport(false, false, 1, -1)));
            Assert.Equal(new[] { "Red" }, names(new ProductList().ProductListReport(false, false, 1, 2)));
            // Category 1 with subcategory 1 gives the Beer products; Stout is included because
            // both flags are set.
            Assert.Equal(new[] { "Lager", "Lager Half", "Stout" }, names(new ProductList().ProductListReport(true, true, 1, 1)));
        }

        [Fact]
        public void ProductListReport_StockIsTakenFromTheMasterProduct()
        {
            Report lReport = new ProductList().ProductListReport(false, true, -1, -1);

            // Cell 9 follows the master product: Lager Half has StockItem 0 but its master Lager
            // has 1, while Burger Half has 1 and its master Burger has 0.
            Assert.Equal("X", lReport.Rows.Single(R => R[0] == "Lager Half")[9]);
            Assert.Equal("", lReport.Rows.Single(R => R[0] == "Burger Half")[9]);
        }
    }
}
