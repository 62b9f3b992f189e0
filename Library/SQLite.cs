/*
 * SQLEscape doubles single quotes for SQL literals and In undoes it; SQLSelect assembles SELECT
 * text from table, fields and optional WHERE and ORDER BY parts. Server builds that text through
 * Local, then Convert turns '#' delimiters into quotes.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Library
{
	public class SQLEscape
	{
		public static string Out(string t)
		{
			t = t.Replace( "'", "''" );
			return t;
		}

		public static string In(string t)
		{
			t = t.Replace( "''", "'" );
			return t;
		}
	}

	public class SQLSelect
	{
		public static string Local(string table, string field, string where)
		{
			return Local(table, field, where, string.Empty);
		}
		public static string Local(string table, string field, string where, string order)
		{
			string l_w = string.Empty;

			if ( where.Length > 0 )
			{
				l_w = " WHERE " + where;
			}

			string l_o = string.Empty;

			if ( order.Length > 0 )
			{
				l_o = " ORDER BY " + order;
			}

			// For example, Local("t", "*", "a = 1", "b") gives SELECT * FROM t WHERE a = 1 ORDER
			// BY b; an empty where or order omits its clause.
			string l_s = "SELECT " + field + " FROM " + table + l_w + l_o;

			return l_s;
		}

		public static string Server(string table, string field, string where)
		{
			return Server(table, field, where, string.Empty);
		}
		public static string Server(string table, string field, string where, string order)
		{
			string local = Local(table, field, where, order);
			return Convert(local);
		}
		/// <summary>
		/// Every '#' outside single-quoted literals becomes a single quote, including any '#' inside
		/// field names; a '#' inside a quoted value is kept.
		/// </summary>
		public static string Convert(string local)
		{
			char[] server = local.ToCharArray();
			bool inLiteral = false;
			for ( int i = 0; i < server.Length; i++ )
			{
				if ( server[i] == '\'' )
				{
					// An escaped quote pair toggles twice, so the scan stays inside the literal.
					inLiteral = !inLiteral;
				}
				else if ( server[i] == '#' && !inLiteral )
				{
					server[i] = '\'';
				}
			}
			return new string( server );
		}
	}
}
