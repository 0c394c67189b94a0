/*
 * Wraps one open ADO.NET connection, built from the Garletor connection string, and the single
 * current command on it. A caller gets a handler from GetDatabaseHandler and calls CreateCommand.
 * It may then call SetCommandTimeout and AddParameter, and finally one of the Execute methods;
 * calling the others before CreateCommand fails on the null command. A new command disposes the
 * old one, so parameters never carry over. Dispose releases the command and the connection, so
 * callers wrap the handler in using.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace DatabaseHandlers
{
	public class DatabaseHandler : IDatabase
	{
		DbConnection mConnection;
		DbCommand mCommand;

		#region Connection
		//the provider and connection come from the Garletor connection string of the running program
		private DatabaseHandler()
		{
			// A missing Garletor entry leaves lSettings null and throws below, and an unregistered
			// provider name makes GetFactory throw.
			ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings["Garletor"];
			this.mConnection = DbProviderFactories.GetFactory(lSettings.ProviderName).CreateConnection();
			this.mConnection.ConnectionString = lSettings.ConnectionString;
			this.mConnection.Open();
		}

		public static DatabaseHandler GetDatabaseHandler()
		{
			return new DatabaseHandler();
		}

		public static string SQLBoolean(bool pValue)
		{
			// Gives text for SQL literals: true gives "1", false gives "0".
			return pValue ? "1" : "0";
		}

		public void Dispose()
		{
			this.mCommand?.Dispose();
			this.mConnection.Dispose();
		}
		#endregion

		#region Commands
		public void CreateCommand(string pSQL, CommandType pCommandType = CommandType.Text)
		{
			this.mCommand?.Dispose();
			this.mCommand = this.mConnection.CreateCommand();
			this.mCommand.CommandText = pSQL;
			this.mCommand.CommandType = pCommandType;
		}

		public void SetCommandTimeout(int pSeconds)
		{
			this.mCommand.CommandTimeout = pSeconds;
		}

		public void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection)
		{
			DbParameter lParameter = this.mCommand.CreateParameter();
			lParameter.ParameterName = pName;
			lParameter.DbType = pType;
			// A null value goes as DBNull.Value, so the provider sends SQL NULL.
			lParameter.Value = pValue ?? DBNull.Value;
			lParameter.Direction = pDirection;
			this.mCommand.Parameters.Add(lParameter);
		}

		public IDataReader ExecuteReader()
		{
			return this.mCommand.ExecuteReader();
		}

		//every result set of the command, one table each
		public DataSet ExecuteDataSet()
		{
			DataSet lDataSet = new DataSet();
			using (IDataReader lReader = this.mCommand.ExecuteReader())
			{
				// DataTable.Load reads the current result set and moves to the next, closing the
				// reader after the last one, which ends this loop; three SELECTs give three
				// tables.
				while (!lReader.IsClosed)
				{
					DataTable lTable = new DataTable();
					lTable.Load(lReader);
					lDataSet.Tables.Add(lTable);
				}
			}
			return lDataSet;
		}

		public int ExecuteNonQuery()
		{
			return this.mCommand.ExecuteNonQuery();
		}
		#endregion

		#region Reader values
		public int SQLGetId(IDataReader pReader, int pIndex)
		{
			return Utils.SQLObjectGetId(pReader.GetValue(pIndex));
		}

		public string SQLGetString(IDataReader pReader, int pIndex)
		{
			return Utils.SQLObjectGetString(pReader.GetValue(pIndex));
		}

		public DateTime SQLGetDateTime(IDataReader pReader, int pIndex)
		{
			return Utils.SQLObjectGetDateTime(pReader.GetValue(pIndex));
		}

		public decimal SQLGetDecimal(IDataReader pReader, int pIndex)
		{
			return Utils.SQLObjectGetDecimal(pReader.GetValue(pIndex));
		}

		public Guid? SQLGetGuid(IDataReader pReader, int pIndex)
		{
			object lValue = pReader.GetValue(pIndex);
			// NULL gives null; a byte[] must hold 16 bytes and text must parse as a guid,
			// otherwise the Guid constructor or Guid.Parse throws.
			if (lValue == DBNull.Value)
				return null;
			if (lValue is Guid)
				return (Guid)lValue;
			//guids are stored as bytes or as text
			return lValue is byte[] ? new Guid((byte[])lValue) : Guid.Parse(lValue.ToString());
		}
		#endregion
	}
}
