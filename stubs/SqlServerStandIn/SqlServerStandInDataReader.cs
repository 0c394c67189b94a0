// stands in for SQL Server's data reader (SqlDataReader): gives each column one .net type for all its rows,
// as SQL Server does, where SQLite types each value on its own.
// table columns by their declared type: int Int32, smallint Int16, bit Boolean, decimal Decimal, float Double,
// datetime DateTime, uniqueidentifier Guid, (n)varchar String. expressions by their first row's value:
// integer Int32, real Decimal, text String, null Object (then each value as the first row's rule would give it).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	public class SqlServerStandInDataReader : DbDataReader
	{
		SqliteDataReader mReader;
		Type[] mTypes;

		public SqlServerStandInDataReader(SqliteDataReader pReader)
		{
			this.mReader = pReader;
			readTypes();
		}

		#region Column types
		// sqlite already stepped to the first row, so an expression's type name is that of its first value
		void readTypes()
		{
			this.mTypes = new Type[this.mReader.FieldCount];
			for (int i = 0; i < this.mTypes.Length; i++)
			{
				this.mTypes[i] = typeOf(this.mReader.GetDataTypeName(i));
			}
		}

		static Type typeOf(string pTypeName)
		{
			switch (pTypeName.ToLowerInvariant())
			{
				case "bit": return typeof(bool);
				case "smallint": return typeof(short);
				case "int": case "integer": return typeof(int);
				case "real": return typeof(decimal);
				case "float": return typeof(double);
				case "datetime": return typeof(DateTime);
				case "uniqueidentifier": return typeof(Guid);
				case "blob": return typeof(object);
				default: return typeof(string);
			}
		}

		public override Type GetFieldType(int pOrdinal)
		{
			return this.mTypes[pOrdinal];
		}

		// no key or unique information, so that DataTable.Load adds no constraints
		public override DataTable GetSchemaTable()
		{
			// The schema table has only these five columns, and every column gets ColumnSize -1,
			// whereas SqlDataReader's schema table has many more columns, such as NumericPrecision
			// and BaseTableName.
			var lTable = new DataTable("SchemaTable");
			lTable.Columns.Add("ColumnName", typeof(string));
			lTable.Columns.Add("ColumnOrdinal", typeof(int));
			lTable.Columns.Add("ColumnSize", typeof(int));
			lTable.Columns.Add("DataType", typeof(Type));
			lTable.Columns.Add("AllowDBNull", typeof(bool));
			for (int i = 0; i < this.mTypes.Length; i++)
			{
				lTable.Rows.Add(GetName(i), i, -1, this.mTypes[i], true);
			}
			return lTable;
		}
		#endregion

		#region Values
		public override object GetValue(int pOrdinal)
		{
			if (this.mReader.IsDBNull(pOrdinal))
			{
				return DBNull.Value;
			}
			Type lType = this.mTypes[pOrdinal];
			if (lType == typeof(object))
			{
				lType = typeOf(this.mReader.GetDataTypeName(pOrdinal));
			}
			if (lType == typeof(bool)) return this.mReader.GetBoolean(pOrdinal);
			if (lType == typeof(short)) return this.mReader.GetInt16(pOrdinal);
			if (lType == typeof(int)) return this.mReader.GetInt32(pOrdinal);
			// A real value is read as a double and then converted, so it keeps only a double's
			// precision, whereas SqlDataReader returns the stored decimal unchanged.
			if (lType == typeof(decimal)) return Convert.ToDecimal(this.mReader.GetDouble(pOrdinal));
			if (lType == typeof(double)) return this.mReader.GetDouble(pOrdinal);
			if (lType == typeof(DateTime)) return this.mReader.GetDateTime(pOrdinal);
			if (lType == typeof(Guid)) return this.mReader.GetGuid(pOrdinal);
			if (lType == typeof(string)) return this.mReader.GetString(pOrdinal);
			return this.mReader.GetValue(pOrdinal);
		}

		public override int GetValues(object[] pValues)
		{
			int lCount = Math.Min(pValues.Length, FieldCount);
			for (int i = 0; i < lCount; i++)
			{
				pValues[i] = GetValue(i);
			}
			return lCount;
		}

		public override object this[int pOrdinal] => GetValue(pOrdinal);
		public override object this[string pName] => GetValue(GetOrdinal(pName));
		public override bool IsDBNull(int pOrdinal) => this.mReader.IsDBNull(pOrdinal);
		/// <summary>
		/// These typed getters convert with Convert, so GetInt32 on a smallint column returns a
		/// number, whereas SqlDataReader does no conversion and throws InvalidCastException.
		/// </summary>
		public override bool GetBoolean(int pOrdinal) => Convert.ToBoolean(GetValue(pOrdinal));
		public override byte GetByte(int pOrdinal) => Convert.ToByte(GetValue(pOrdinal));
		public override char GetChar(int pOrdinal) => Convert.ToChar(GetValue(pOrdinal));
		public override short GetInt16(int pOrdinal) => Convert.ToInt16(GetValue(pOrdinal));
		public override int GetInt32(int pOrdinal) => Convert.ToInt32(GetValue(pOrdinal));
		public override long GetInt64(int pOrdinal) => Convert.ToInt64(GetValue(pOrdinal));
		public override float GetFloat(int pOrdinal) => Convert.ToSingle(GetValue(pOrdinal));
		public override double GetDouble(int pOrdinal) => Convert.ToDouble(GetValue(pOrdinal));
		public override decimal GetDecimal(int pOrdinal) => Convert.ToDecimal(GetValue(pOrdinal));
		public override DateTime GetDateTime(int pOrdinal) => Convert.ToDateTime(GetValue(pOrdinal));
		public override string GetString(int pOrdinal) => Convert.ToString(GetValue(pOrdinal));
		public override Guid GetGuid(int pOrdinal) => GetValue(pOrdinal) is Guid lGuid ? lGuid : this.mReader.GetGuid(pOrdinal);
		public override long GetBytes(int pOrdinal, long pOffset, byte[] pBuffer, int pBufferOffset, int pLength) => this.mReader.GetBytes(pOrdinal, pOffset, pBuffer, pBufferOffset, pLength);
		public override long GetChars(int pOrdinal, long pOffset, char[] pBuffer, int pBufferOffset, int pLength) => this.mReader.GetChars(pOrdinal, pOffset, pBuffer, pBufferOffset, pLength);
		#endregion

		#region Reading
		public override bool Read() => this.mReader.Read();

		public override bool NextResult()
		{
			if (!this.mReader.NextResult())
			{
				return false;
			}
			readTypes();
			return true;
		}

		public override void Close() => this.mReader.Close();
		public override bool IsClosed => this.mReader.IsClosed;
		public override int FieldCount => this.mReader.FieldCount;
		public override bool HasRows => this.mReader.HasRows;
		public override int RecordsAffected => this.mReader.RecordsAffected;
		public override int Depth => this.mReader.Depth;
		public override string GetName(int pOrdinal) => this.mReader.GetName(pOrdinal);
		public override int GetOrdinal(string pName) => this.mReader.GetOrdinal(pName);
		public override string GetDataTypeName(int pOrdinal) => this.mReader.GetDataTypeName(pOrdinal);
		public override IEnumerator GetEnumerator() => new DbEnumerator(this);
		#endregion
	}
}
