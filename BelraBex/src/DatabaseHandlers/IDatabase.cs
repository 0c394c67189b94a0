/*
 * Declares the command-and-reader contract that DatabaseHandler fulfils, so GarletorCache and
 * addLink depend only on it; being IDisposable, each use sits in a using block that releases its
 * connection.
 */
using System;
using System.Data;

namespace DatabaseHandlers.DatabaseInterface
{
	public interface IDatabase : IDisposable
	{
		void CreateCommand(string pSQL, CommandType pCommandType = CommandType.Text);
		void SetCommandTimeout(int pSeconds);
		void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection);
		IDataReader ExecuteReader();
		DataSet ExecuteDataSet();
		int ExecuteNonQuery();
		int SQLGetId(IDataReader pReader, int pIndex);
		string SQLGetString(IDataReader pReader, int pIndex);
		DateTime SQLGetDateTime(IDataReader pReader, int pIndex);
		decimal SQLGetDecimal(IDataReader pReader, int pIndex);
		Guid? SQLGetGuid(IDataReader pReader, int pIndex);
	}
}
