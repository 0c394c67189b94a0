// stands in for SQL Server's ADO.NET provider (System.Data.SqlClient): a provider over a SQLite database file.
// connection string: "Data Source=garletor.db;Schema=Garletor.sql"; relative paths resolve against the
// program's base directory (AppDomain.CurrentDomain.BaseDirectory). an empty database gets the schema script.
using System;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	#region Factory
	public sealed class SqlServerStandInFactory : DbProviderFactory
	{
		public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

		public override DbConnection CreateConnection()
		{
			return new SqlServerStandInConnection();
		}
	}
	#endregion

	#region Connection
	public class SqlServerStandInConnection : SqliteConnection
	{
		string mSchemaPath;

		public override string ConnectionString
		{
			get
			{
				return base.ConnectionString;
			}
			set
			{
				// take out the schema key, which sqlite does not know
				var lBuilder = new DbConnectionStringBuilder { ConnectionString = value ?? "" };
				mSchemaPath = null;
				if (lBuilder.TryGetValue("Schema", out object lSchema))
				{
					mSchemaPath = resolvePath(lSchema.ToString());
					lBuilder.Remove("Schema");
				}
				if (lBuilder.TryGetValue("Data Source", out object lSource))
				{
					lBuilder["Data Source"] = resolvePath(lSource.ToString());
				}
				base.ConnectionString = lBuilder.ConnectionString;
			}
		}

		public override void Open()
		{
			base.Open();
			if (mSchemaPath == null || tableCount() > 0)
			{
				return;
			}
			// a database file with no tables gets the schema first, counted again under the write lock
			using (var lTransaction = BeginTransaction())
			{
				if (tableCount() == 0)
				{
					using (var lCommand = CreateCommand())
					{
						lCommand.CommandText = File.ReadAllText(mSchemaPath);
						lCommand.ExecuteNonQuery();
					}
				}
				lTransaction.Commit();
			}
		}

		int tableCount()
		{
			using (var lCommand = CreateCommand())
			{
				lCommand.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'";
				return Convert.ToInt32(lCommand.ExecuteScalar());
			}
		}

		public override SqliteCommand CreateCommand()
		{
			// with the pending transaction, as sqlite's own command gets it
			using (var lPlain = base.CreateCommand())
			{
				return new SqlServerStandInCommand { Connection = this, CommandTimeout = DefaultTimeout, Transaction = lPlain.Transaction };
			}
		}

		static string resolvePath(string pPath)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pPath);
		}
	}
	#endregion
}
