using System;
using System.IO;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garletor.Tests
{
    //each test starts on a new database file, created from the schema, holding the venue of the VenueID setting
    public static class TestDatabase
    {
        public static void Reset(params string[] pStatements)
        {
            // a new file is created from the schema on the next connection; File.Delete does not
            // throw when the file is missing
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "garletor-tests.db"));
            // the venue row is inserted before the test's own statements
            Execute("INSERT INTO GarletorVenues(VenueID) VALUES (1)");
            Execute(pStatements);
        }

        public static void Execute(params string[] pStatements)
        {
            // one connection per call, with the statements run in the order given
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                foreach (string lStatement in pStatements)
                {
                    lDb.CreateCommand(lStatement);
                    lDb.ExecuteNonQuery();
                }
            }
        }
    }
}
