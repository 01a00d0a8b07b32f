// Stand-in for Microsoft SQL Server: translates the T-SQL that RalleNo sends into SQLite statements.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	internal static class TSql
	{
		const RegexOptions I = RegexOptions.IgnoreCase;

		// Splits a batch into SQLite statements; dbs collects the other databases that three-part names reach.
		// "\u0002" stands for @@ROWCOUNT, which the session fills in when the statement runs.
		public static List<string> Translate(string sql, string current, HashSet<string> dbs)
		{
			var lits = new List<string>();
			sql = Regex.Replace(sql, @"(?:\bN)?'(?:[^']|'')*'|--[^\r\n]*|/\*[\s\S]*?\*/", m =>
			{
				if (m.Value[0] == '-' || m.Value[0] == '/')
				{
					return " ";
				}
				lits.Add(m.Value.TrimStart('N', 'n'));
				return "\u0001" + (lits.Count - 1) + "\u0001";
			});
			sql = Regex.Replace(sql, @"\bwith\s*\(\s*nolock\s*\)", "", I);
			sql = Regex.Replace(sql, @"\[(\w+)\]", "$1");
			sql = Regex.Replace(sql, @"\b(\w+)\s*\.\s*(?:dbo)?\s*\.\s*(\w+)", m =>
			{
				string db = m.Groups[1].Value.ToLowerInvariant();
				if (db == current)
				{
					return m.Groups[2].Value;
				}
				dbs.Add(db);
				return db + "." + m.Groups[2].Value;
			}, I);
			sql = Regex.Replace(sql, @"\bdbo\s*\.", "", I);
			sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", I);
			sql = Regex.Replace(sql, @"@@rowcount\b", "\u0002", I);
			sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", I);
			sql = Convert(sql);
			var list = new List<string>();
			foreach (string part in sql.Split(';'))
			{
				string s = part.Trim();
				if (s.Length == 0 || Regex.IsMatch(s, @"^set\s", I))
				{
					continue;
				}
				list.Add(Regex.Replace(s, "\u0001(\\d+)\u0001", m => lits[int.Parse(m.Groups[1].Value)]));
			}
			return list;
		}

		// CONVERT(type[(n)], expr[, style]) -> CAST(expr AS affinity); dates stay as they are stored.
		static string Convert(string sql)
		{
			Match m;
			while ((m = Regex.Match(sql, @"\bconvert\s*\(\s*(\w+)\s*(?:\(\s*\d+(?:\s*,\s*\d+)?\s*\))?\s*,", I)).Success)
			{
				int depth = 0, end = m.Index + m.Length, comma = -1;
				for (; end < sql.Length; end++)
				{
					char c = sql[end];
					if (c == '(')
					{
						depth++;
					}
					else if (c == ')' && depth-- == 0)
					{
						break;
					}
					else if (c == ',' && depth == 0 && comma < 0)
					{
						comma = end;
					}
				}
				int start = m.Index + m.Length;
				string expr = sql.Substring(start, (comma < 0 ? end : comma) - start);
				string type = m.Groups[1].Value.ToLowerInvariant();
				string aff = type.Contains("int") ? "INTEGER" : Regex.IsMatch(type, "dec|num|float|real|money") ? "REAL" : type.StartsWith("date") ? null : "TEXT";
				string repl = aff == null ? "(" + expr + ")" : "CAST(" + expr + " AS " + aff + ")";
				sql = sql.Substring(0, m.Index) + repl + sql.Substring(Math.Min(end + 1, sql.Length));
			}
			return sql;
		}
	}
}
