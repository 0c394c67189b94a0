//GarletorAccountingExports.cs names the enums without a using of its own
global using Enums;
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SBase;

namespace BelraBex
{
	public partial class GarletorAccountingExports
	{
		#region Invoice helpers
		/// <summary>
		/// this is shared by every call; while it is false, exludeUploaded adds no filter.
		/// </summary>
		static bool mIsPost;

		struct InvDetail
		{
			public int InvoiceID, Pastel_ExportID;
		}

		//the export ids from pStart to pEnd
		static string getIDString(string pAlias, int pStart, int pEnd)
		{
			// both ends are inclusive: ("I", 5, 9) gives I.Pastel_ExportID >= 5 AND
			// I.Pastel_ExportID <= 9, and a pStart above pEnd matches nothing.
			return pAlias + ".Pastel_ExportID >= " + pStart.ToString() + " AND " + pAlias + ".Pastel_ExportID <= " + pEnd.ToString();
		}

		//while posting, leave out what the mappings already link
		static string exludeUploaded(string pMappingColumn, string pQueryColumn)
		{
			if (!mIsPost)
			{
				return "";
			}
			// the leading AND needs a WHERE already in the query. IS NOT NULL keeps a null mapping
			// from making NOT IN match no row.
			return " AND " + pQueryColumn + " NOT IN (SELECT GarletorPastelMappings." + pMappingColumn + " FROM GarletorPastelMappings WHERE GarletorPastelMappings." + pMappingColumn + " IS NOT NULL)";
		}

		//the latest close of the report in the accounting system, MinValue where there is none
		public static DateTime GetClosedAccountingDate(int pReport, int pSystem)
		{
			DataRow lRow = GarletorCache.GetFirstRow("SELECT MAX(CloseDate) FROM GarletorAccountingCloses WHERE Report = " + pReport.ToString() + " AND AccountingSystem = " + pSystem.ToString());
			return lRow == null ? DateTime.MinValue : Utils.SQLObjectGetDateTime(lRow[0]);
		}

		static string trimName(string pName)
		{
			// a null name throws.
			return pName.Trim();
		}

		//the accounting system's tax type of the tax, 0 where there is none or no tax
		static int getTaxTypeID(int pTaxTypeID, double pPercentage)
		{
			// a zero rate needs no tax type, so no lookup is made; otherwise only the tax id is
			// matched.
			if (pPercentage == 0)
			{
				return 0;
			}
			DataRow lRow = GarletorCache.GetFirstRow("SELECT TOP 1 Pastel_InternalID FROM GarletorPastelMappings WHERE TaxID = " + pTaxTypeID.ToString() + " AND Pastel_InternalID IS NOT NULL");
			return lRow == null ? 0 : Utils.SQLObjectGetId(lRow[0]);
		}
		#endregion

		#region Posting
		struct PastelMappingStruct
		{
			public string UpdateFieldName;
			public int Pastel_InternalID;
			public int InvoiceID;
		}

		static PastelMappingStruct initStruct()
		{
			// addLink puts UpdateFieldName into its SQL as a column name, so the empty default
			// must be set before use.
			return new PastelMappingStruct { UpdateFieldName = "", Pastel_InternalID = -1, InvoiceID = -1 };
		}

		//the api prices a line as quantity times unit price, so a line of no quantity goes as one of its amounts
		static JObject fixSageQTYBug(JObject pInvoice)
		{
			// the clone leaves the caller's invoice unchanged.
			JObject lInvoice = (JObject)pInvoice.DeepClone();
			foreach (JToken lLine in (JArray)lInvoice["Lines"])
			{
				if ((int)lLine["Quantity"] == 0)
				{
					lLine["Quantity"] = 1;
					lLine["UnitPriceInclusive"] = lLine["Total"];
					lLine["UnitPriceExclusive"] = lLine["Exclusive"];
				}
			}
			return lInvoice;
		}

		//posts the json to the api's resource: true with the answer, else false with its message
		static bool getWebResponse(string pResource, JObject pBody, ref string pResponse, int pExportID)
		{
			// a missing api key or company id setting makes EscapeDataString throw before the try,
			// so it does not come back as false.
			string lUrl = ConfigurationManager.AppSettings["SageOneUrl"] + pResource + "?apikey=" + Uri.EscapeDataString(ConfigurationManager.AppSettings["SageOneApiKey"])
				+ "&companyid=" + Uri.EscapeDataString(ConfigurationManager.AppSettings["SageOneCompanyID"]);
			try
			{
				using (WebClient lClient = new WebClient())
				{
					lClient.Encoding = Encoding.UTF8;
					lClient.Headers[HttpRequestHeader.ContentType] = "application/json";
					pResponse = lClient.UploadString(lUrl, "POST", pBody.ToString(Formatting.None));
				}
				return true;
			}
			catch (Exception ex)
			{
				//the answer's message where there is an answer, else the exception's
				WebResponse lAnswer = (ex as WebException)?.Response;
				if (lAnswer == null)
				{
					pResponse = ex.Message;
				}
				else
				{
					using (StreamReader lReader = new StreamReader(lAnswer.GetResponseStream()))
					{
						pResponse = lReader.ReadToEnd();
					}
				}
				// the caught exception is kept as the inner exception of the logged one.
				Utils.WriteLog(new Exception("Export " + pExportID.ToString() + ", " + pResource + ": " + pResponse, ex), Utils.LogType.Error);
				return false;
			}
		}

		//sets the mapping's column on the row of its invoice, a new row where there is none
		static bool addLink(PastelMappingStruct pMapping)
		{
			try
			{
				using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
				{
					// there is one row per invoice: the update changes an existing row and the
					// insert runs only where none exists.
					lDb.CreateCommand("UPDATE GarletorPastelMappings SET " + pMapping.UpdateFieldName + " = @Value WHERE InvoiceID = @InvoiceID;"
						+ " INSERT INTO GarletorPastelMappings (InvoiceID, " + pMapping.UpdateFieldName + ") SELECT @InvoiceID, @Value WHERE NOT EXISTS (SELECT 1 FROM GarletorPastelMappings WHERE InvoiceID = @InvoiceID)");
					lDb.AddParameter("@Value", DbType.Int32, pMapping.Pastel_InternalID, ParameterDirection.Input);
					lDb.AddParameter("@InvoiceID", DbType.Int32, pMapping.InvoiceID, ParameterDirection.Input);
					lDb.ExecuteNonQuery();
				}
				return true;
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				return false;
			}
		}
		#endregion
	}
}
