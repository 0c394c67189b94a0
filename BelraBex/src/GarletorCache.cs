/*
 * Holds the venue, product and levy data that the accounting code reads, with a small class for
 * each. Venue settings, product types and levies are loaded on first access into static fields and
 * reused for the life of the process. The product lookups instead query on every call. The venue
 * is read through a parameterized reader; every other query goes through GetDataSet, which opens a
 * DatabaseHandler, reads the whole result into a DataSet and disposes the handler before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Enums;
using SBase;

namespace BelraBex
{
	/// <summary>
	/// One row of GarletorVenues; with no row, only VenueID is set and the rest keep their
	/// defaults.
	/// </summary>
	public class GarletorVenueInfo
	{
		public int VenueID;
		public bool PostSummary;
		public bool PostPaymentsSummary;
		/// <summary>
		/// 0 when the column is NULL, the value of Systems.NONE.
		/// </summary>
		public int AccountingSystem;
		/// <summary>
		/// These ids are -1 when NULL, since SQLGetId maps NULL to -1.
		/// </summary>
		public int PastelGuestControlID;
		public int PastelCashSaleID;
		public int PastelCreateItemID;
		/// <summary>
		/// Null when the column is NULL; GuidIsNullOrEmpty tests for that and for Guid.Empty.
		/// </summary>
		public Guid? PastelDebtorControlGuid;
		public Guid? PastelCashSaleGuid;
		public Guid? PastelCreateItemGuid;
		public string PastelDepositCode;
		public string SuppliersGLCode;
	}

	public class SdhProductType
	{
		public bool IsConference;
		public bool IsConferenceRoom;
	}

	public class SdhLevy
	{
		public int mLevyID;
		public string mName;
	}

	public class SdhProduct
	{
		public bool IsStockItem;
	}

	public static class SdhProducts
	{
		//an empty product where there is none
		public static SdhProduct GetProduct(int pProductID)
		{
			// With no product row, IsStockItem stays false.
			SdhProduct lProduct = new SdhProduct();
			DataRow lRow = GarletorCache.GetFirstRow("SELECT StockItem FROM GarletorProducts WHERE ProductID = " + pProductID.ToString());
			if (lRow != null)
				lProduct.IsStockItem = Utils.SQLGetObjectBoolean(lRow[0]);
			return lProduct;
		}
	}

	public static class GarletorCache
	{
		/// <summary>
		/// Each of these stays null until the first read of its property.
		/// </summary>
		static GarletorVenueInfo mActiveVenue;
		static IList<SdhProductType> mProductTypes;
		static List<SdhLevy> mLevies;

		#region Venue
		//the venue of the VenueID setting, loaded once
		public static GarletorVenueInfo ActiveVenue
		{
			get
			{
				// A missing VenueID setting converts to 0 and non-numeric text throws; whatever
				// loads, even a venue with no row, is kept and never reloaded.
				if (mActiveVenue == null)
					mActiveVenue = loadVenue(Convert.ToInt32(ConfigurationManager.AppSettings["VenueID"]));
				return mActiveVenue;
			}
		}

		private static GarletorVenueInfo loadVenue(int pVenueID)
		{
			GarletorVenueInfo lVenue = new GarletorVenueInfo();
			lVenue.VenueID = pVenueID;
			using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
			{
				// The reader indices below follow this column order, so a new column must be read
				// at its own position.
				lDb.CreateCommand("SELECT PostSummary,PostPaymentsSummary,AccountingSystem,PastelGuestControlID,PastelCashSaleID,PastelCreateItemID,"
					+ "PastelDebtorControlGuid,PastelCashSaleGuid,PastelCreateItemGuid,PastelDepositCode,SuppliersGLCode FROM GarletorVenues WHERE VenueID = @VenueID");
				lDb.AddParameter("@VenueID", DbType.Int32, pVenueID, ParameterDirection.Input);
				using (IDataReader lReader = lDb.ExecuteReader())
				{
					if (lReader.Read())
					{
						lVenue.PostSummary = Utils.SQLGetObjectBoolean(lReader.GetValue(0));
						lVenue.PostPaymentsSummary = Utils.SQLGetObjectBoolean(lReader.GetValue(1));
						lVenue.AccountingSystem = Utils.SQLGetObjectZeroId(lReader.GetValue(2));
						lVenue.PastelGuestControlID = lDb.SQLGetId(lReader, 3);
						lVenue.PastelCashSaleID = lDb.SQLGetId(lReader, 4);
						lVenue.PastelCreateItemID = lDb.SQLGetId(lReader, 5);
						lVenue.PastelDebtorControlGuid = lDb.SQLGetGuid(lReader, 6);
						lVenue.PastelCashSaleGuid = lDb.SQLGetGuid(lReader, 7);
						lVenue.PastelCreateItemGuid = lDb.SQLGetGuid(lReader, 8);
						lVenue.PastelDepositCode = lDb.SQLGetString(lReader, 9);
						lVenue.SuppliersGLCode = lDb.SQLGetString(lReader, 10);
					}
				}
			}
			return lVenue;
		}
		#endregion

		#region Data sets
		//one database holds every table
		public static string GetSharedTableName(string pTableName)
		{
			return pTableName;
		}

		public static DataSet GetDataSet(string pSQL)
		{
			using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
			{
				lDb.CreateCommand(pSQL);
				// The DataSet is disconnected, so it stays usable after the using block disposes
				// the connection.
				return lDb.ExecuteDataSet();
			}
		}

		public static DataTable GetDataTable(DataSet pDataSet)
		{
			// A command with no result set gives an empty table rather than null.
			return pDataSet.Tables.Count > 0 ? pDataSet.Tables[0] : new DataTable();
		}

		//the first row of the query, null where there is none
		internal static DataRow GetFirstRow(string pSQL)
		{
			DataTable lTable = GetDataTable(GetDataSet(pSQL));
			return lTable.Rows.Count > 0 ? lTable.Rows[0] : null;
		}
		#endregion

		#region Products
		public static string GetProductMeasurementType(int pProductID)
		{
			DataRow lRow = GetFirstRow("SELECT M.Name FROM GarletorMeasurementTypes M INNER JOIN GarletorProducts P ON P.MeasurementTypeID = M.MeasurementTypeID WHERE P.ProductID = " + pProductID.ToString());
			return lRow == null ? "" : Utils.SQLObjectGetString(lRow[0]);
		}

		//the sales quantity with the unit of the measurement type, e.g. 750 ml
		public static string GetProductMeasurementString(int pProductID)
		{
			DataRow lRow = GetFirstRow("SELECT P.SalesQuantity, M.Unit FROM GarletorProducts P LEFT OUTER JOIN GarletorMeasurementTypes M ON P.MeasurementTypeID = M.MeasurementTypeID WHERE P.ProductID = " + pProductID.ToString());
			// The left join keeps products without a measurement type; a missing product or a NULL
			// sales quantity gives "".
			if (lRow == null || lRow[0] == DBNull.Value)
				return "";
			// The 0.## format drops trailing zeros in the current culture: 750.00 with unit ml
			// gives "750 ml", and 0.5 with no unit gives "0.5" after Trim.
			return (Utils.SQLObjectGetDecimal(lRow[0]).ToString("0.##") + " " + Utils.SQLObjectGetString(lRow[1])).Trim();
		}

		//loaded once
		public static IList<SdhProductType> ProductTypes
		{
			get
			{
				// Rows come in the database's order, since the query has no ORDER BY.
				if (mProductTypes == null)
					mProductTypes = GetDataTable(GetDataSet("SELECT IsConference, IsConferenceRoom FROM GarletorProductTypes")).Rows.Cast<DataRow>()
						.Select(R => new SdhProductType { IsConference = Utils.SQLGetObjectBoolean(R[0]), IsConferenceRoom = Utils.SQLGetObjectBoolean(R[1]) }).ToList();
				return mProductTypes;
			}
		}

		//the product's type is an expense type
		public static bool IsNonAccommodation(int pProductID)
		{
			DataRow lRow = GetFirstRow("SELECT PT.ProductTypeType FROM GarletorProductTypes PT INNER JOIN GarletorProducts P ON P.ProductTypeID = PT.ProductTypeID WHERE P.ProductID = " + pProductID.ToString());
			// A NULL type reads as 0 and a missing product gives false, so only type 2,
			// ProductTypeTypes.EXPENSE, returns true.
			return lRow != null && Utils.SQLGetObjectZeroId(lRow[0]) == (int)ProductTypeTypes.EXPENSE;
		}
		#endregion

		#region Levies and expense types
		//loaded once
		public static List<SdhLevy> Levies
		{
			get
			{
				// Ordered by LevyID; a NULL id reads as -1 and a NULL name as "".
				if (mLevies == null)
					mLevies = GetDataTable(GetDataSet("SELECT LevyID, Name FROM GarletorLevies ORDER BY LevyID")).Rows.Cast<DataRow>()
						.Select(R => new SdhLevy { mLevyID = Utils.SQLObjectGetId(R[0]), mName = Utils.SQLObjectGetString(R[1]) }).ToList();
				return mLevies;
			}
		}

		public static bool IsRefund(int pExpenseTypeID)
		{
			// Only three of the six ExpenseTypes values count; the opening and closing balance
			// types do not.
			return pExpenseTypeID == (int)ExpenseTypes.REFUND_UNDERPAYMENT || pExpenseTypeID == (int)ExpenseTypes.REFUND_EXPENSES || pExpenseTypeID == (int)ExpenseTypes.REFUND_DEPOSIT;
		}
		#endregion

		#region Checks
		public static bool GuidIsNullOrEmpty(Guid? pGuid)
		{
			// Guid.Empty counts as unset, as well as null.
			return !pGuid.HasValue || pGuid.Value == Guid.Empty;
		}

		public static bool ListIsNullOrEmpty<T>(IList<T> pList)
		{
			return pList == null || pList.Count == 0;
		}
		#endregion
	}
}
