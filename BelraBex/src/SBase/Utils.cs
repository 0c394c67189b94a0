/*
 * Turns values read from the database into .NET values, each with a fixed default for null or
 * DBNull, and writes errors to the trace listeners.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace SBase
{
	public static class Utils
	{
		public enum LogType
		{
			Error,
			Exception
		}

		#region SQL object conversions
		private static bool isNull(object pValue)
		{
			return pValue == null || pValue == DBNull.Value;
		}

		public static string SQLObjectGetString(object pValue)
		{
			return isNull(pValue) ? "" : pValue.ToString();
		}

		/// <summary>
		/// NULL gives -1 here but 0 in SQLGetObjectZeroId; non-integral values round to even, so
		/// 2.5 gives 2.
		/// </summary>
		public static int SQLObjectGetId(object pValue)
		{
			return isNull(pValue) ? -1 : Convert.ToInt32(pValue, CultureInfo.InvariantCulture);
		}

		public static int SQLGetObjectZeroId(object pValue)
		{
			return isNull(pValue) ? 0 : Convert.ToInt32(pValue, CultureInfo.InvariantCulture);
		}

		public static decimal SQLObjectGetDecimal(object pValue)
		{
			return isNull(pValue) ? 0 : Convert.ToDecimal(pValue, CultureInfo.InvariantCulture);
		}

		public static DateTime SQLObjectGetDateTime(object pValue)
		{
			// Empty text also gives MinValue; other text parses in the current culture and throws
			// when it is not a date.
			if (isNull(pValue) || pValue.ToString() == "")
				return DateTime.MinValue;
			if (pValue is DateTime)
				return (DateTime)pValue;
			//dates come back as text from the database and from the callers
			return DateTime.Parse(pValue.ToString(), CultureInfo.CurrentCulture);
		}

		public static bool SQLGetObjectBoolean(object pValue)
		{
			if (isNull(pValue))
				return false;
			if (pValue is bool)
				return (bool)pValue;
			// "True" or "false" in any case parse directly; other text such as "1" falls through
			// to the numeric test, and text like "yes" throws.
			if (pValue is string)
			{
				bool lValue;
				if (bool.TryParse((string)pValue, out lValue))
					return lValue;
			}
			return Convert.ToInt32(pValue, CultureInfo.InvariantCulture) != 0;
		}

		public static string SQLSetIdStr(int pID)
		{
			return pID > 0 ? pID.ToString() : "NULL";
		}
		#endregion

		#region Logging
		public static void WriteLog(Exception pException, LogType pLogType)
		{
			Trace.WriteLine(pException.ToString(), pLogType.ToString());
		}
		#endregion
	}
}
