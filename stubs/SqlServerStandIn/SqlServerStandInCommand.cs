// stands in for SQL Server's command (SqlCommand): rewrites the T-SQL that the project sends into SQLite's dialect.
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	public class SqlServerStandInCommand : SqliteCommand
	{
		#region Execution
		public override string CommandText
		{
			get
			{
				return base.CommandText;
			}
			set
			{
				// Unlike SqlCommand, which keeps the text as it was set, this stub rewrites it on
				// setting, so reading CommandText back gives the SQLite form.
				base.CommandText = Rewrite(value);
			}
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior pBehavior)
		{
			return new SqlServerStandInDataReader(base.ExecuteReader(pBehavior));
		}

		public override object ExecuteScalar()
		{
			// through the reader, so the value has the same .net type as there
			using (var lReader = ExecuteDbDataReader(CommandBehavior.Default))
			{
				return lReader.Read() ? lReader.GetValue(0) : null;
			}
		}
		#endregion

		#region Rewriting
		const RegexOptions IC = RegexOptions.IgnoreCase;

		// t-sql into sqlite: only what the project's sql needs
		public static string Rewrite(string pSql)
		{
			if (string.IsNullOrEmpty(pSql))
			{
				return pSql;
			}
			// table hints
			string lSql = Regex.Replace(pSql, @"\s*(\bWITH\s*)?\(\s*NOLOCK\s*\)", " ", IC);
			lSql = replaceCasts(lSql);
			lSql = replaceTops(lSql);
			lSql = Regex.Replace(lSql, @"\bISNULL\s*\(", "IFNULL(", IC);
			// CONVERT(DATE, x): the day of the date
			lSql = Regex.Replace(lSql, @"\bCONVERT\s*\(\s*DATE\s*,", "DATE(", IC);
			lSql = replaceStringPlus(lSql);
			// schema: money as real so that sums and quotients stay fractional, identity keys
			lSql = Regex.Replace(lSql, @"\bDECIMAL\s*\(\s*\d+\s*,\s*\d+\s*\)", "REAL", IC);
			lSql = Regex.Replace(lSql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s*PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", IC);
			return lSql;
		}

		// CAST(x AS DECIMAL(p,s)) into ROUND(x,s)
		static string replaceCasts(string pSql)
		{
			var lCast = new Regex(@"\bCAST\s*\(", IC);
			Match lMatch = lCast.Match(pSql);
			while (lMatch.Success)
			{
				int lStart = lMatch.Index + lMatch.Length;
				int lEnd = endOf(pSql, lStart);
				Match lType = Regex.Match(pSql.Substring(lStart, lEnd - lStart), @"^(.*)\bAS\s+DECIMAL\s*\(\s*\d+\s*,\s*(\d+)\s*\)\s*$", IC | RegexOptions.Singleline);
				if (lType.Success && lEnd < pSql.Length)
				{
					pSql = pSql.Substring(0, lMatch.Index) + "ROUND(" + lType.Groups[1].Value.Trim() + "," + lType.Groups[2].Value + ")" + pSql.Substring(lEnd + 1);
				}
				lMatch = lCast.Match(pSql, lMatch.Index + 1);
			}
			return pSql;
		}

		// SELECT TOP n ... into SELECT ... LIMIT n, at the end of that select
		static string replaceTops(string pSql)
		{
			Match lMatch = Regex.Match(pSql, @"\bSELECT\s+TOP\s+(\d+)\s+", IC);
			while (lMatch.Success)
			{
				int lStart = lMatch.Index + lMatch.Length;
				int lEnd = endOf(pSql, lStart);
				pSql = pSql.Substring(0, lMatch.Index) + "SELECT " + pSql.Substring(lStart, lEnd - lStart).TrimEnd() + " LIMIT " + lMatch.Groups[1].Value + pSql.Substring(lEnd);
				lMatch = Regex.Match(pSql, @"\bSELECT\s+TOP\s+(\d+)\s+", IC);
			}
			return pSql;
		}

		// + beside a string literal into ||
		static string replaceStringPlus(string pSql)
		{
			var lResult = new StringBuilder();
			bool lInText = false;
			for (int i = 0; i < pSql.Length; i++)
			{
				char lChar = pSql[i];
				if (lChar == '\'')
				{
					lInText = !lInText;
				}
				if (lChar == '+' && !lInText && (nextChar(pSql, i, -1) == '\'' || nextChar(pSql, i, 1) == '\''))
				{
					lResult.Append("||");
				}
				else
				{
					lResult.Append(lChar);
				}
			}
			return lResult.ToString();
		}

		// the first non-blank character from pIndex in direction pStep
		static char nextChar(string pSql, int pIndex, int pStep)
		{
			for (int i = pIndex + pStep; i >= 0 && i < pSql.Length; i += pStep)
			{
				if (!char.IsWhiteSpace(pSql[i]))
				{
					return pSql[i];
				}
			}
			return ' ';
		}

		// where the expression from pStart ends: its unmatched ')' or ';', or the end of the text
		static int endOf(string pSql, int pStart)
		{
			int lDepth = 0;
			bool lInText = false;
			for (int i = pStart; i < pSql.Length; i++)
			{
				char lChar = pSql[i];
				if (lChar == '\'')
				{
					lInText = !lInText;
				}
				else if (lInText)
				{
					continue;
				}
				else if (lChar == '(')
				{
					lDepth++;
				}
				else if (lChar == ')' && lDepth-- == 0 || lChar == ';' && lDepth == 0)
				{
					return i;
				}
			}
			return pSql.Length;
		}
		#endregion
	}
}
