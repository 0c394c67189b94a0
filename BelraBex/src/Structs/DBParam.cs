/*
 * Holds one named, typed input value for a parameterised database command.
 */
using System.Data;

namespace BelraBex.Structs
{
	public struct DBParam
	{
		public string Name;
		public DbType DBType;
		public object Value;
	}
}
