/*
 * Runs SQL text or a stored procedure through a database handler obtained from DatabaseHandler,
 * with input parameters, and returns the result as a DataSet. Two further calls pass their
 * arguments straight to GarletorCache.
 */
using System.Collections.Generic;
using System.Data;
using BelraBex;
using BelraBex.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace TorteBex
{
    public static class HelperClass
    {
        #region Data sets
        public static DataSet GetDataSet1(string pSQL, string pTableName)
        {
            return GarletorCache.GetDataSet(pSQL);
        }

        public static DataSet GetDataSet2(string pSQL, List<DBParam> pParameters)
        {
            return getDataSet(pSQL, CommandType.Text, pParameters);
        }

        public static DataSet GetDataSetStoredProcedure2(string pProcedure, List<DBParam> pParameters)
        {
            return getDataSet(pProcedure, CommandType.StoredProcedure, pParameters);
        }

        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            return GarletorCache.GetDataTable(pDataSet);
        }

        private static DataSet getDataSet(string pCommandText, CommandType pCommandType, List<DBParam> pParameters)
        {
            // Each call gets its own handler, which the using block disposes once ExecuteDataSet
            // has returned.
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pCommandText, pCommandType);
                // Parameters are added in list order, all as Input. An empty list runs the command
                // without parameters, and a null list throws in the foreach.
                foreach (DBParam lParam in pParameters)
                    lDb.AddParameter(lParam.Name, lParam.DBType, lParam.Value, ParameterDirection.Input);
                return lDb.ExecuteDataSet();
            }
        }
        #endregion
    }
}
