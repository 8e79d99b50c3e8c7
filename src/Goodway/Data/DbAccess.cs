using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace Goodway.Data
{
	/// <summary>
	/// Runs SQL on the PostgreSQL database of a connection string. Values go in as parameters :p0, :p1 ...
	/// (or @p0 ...) in the order given. The schema names tables and columns in mixed case ("WfDefine",
	/// "LayoutDefine"); SQL written with those names unquoted gets them quoted here, so it runs as written
	/// and result columns keep their case.
	/// </summary>
	public class DbAccess
	{
		private static Dictionary<string, Dictionary<string, string>> namesByDb = new Dictionary<string, Dictionary<string, string>>();
		private string connectionString;

		public DbAccess(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public DataTable QueryDataTable(string sql, params object[] args)
		{
			return Run(sql, args, delegate(NpgsqlCommand cmd)
			{
				DataTable table = new DataTable();
				new NpgsqlDataAdapter(cmd).Fill(table);
				return table;
			});
		}

		/// <summary>The first column of the first row; null when there is no row. Integers come back as int.</summary>
		public object QueryValue(string sql, params object[] args)
		{
			return Run(sql, args, delegate(NpgsqlCommand cmd)
			{
				object value = cmd.ExecuteScalar();
				if (value is long && (long)value <= int.MaxValue && (long)value >= int.MinValue) return (int)(long)value;
				return value;
			});
		}

		public bool CheckIsExist(string sql, params object[] args)
		{
			return QueryDataTable(sql, args).Rows.Count > 0;
		}

		public int ExecSql(string sql, params object[] args)
		{
			return Run(sql, args, delegate(NpgsqlCommand cmd) { return cmd.ExecuteNonQuery(); });
		}

		private T Run<T>(string sql, object[] args, Func<NpgsqlCommand, T> action)
		{
			try
			{
				using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
				{
					connection.Open();
					using (NpgsqlCommand cmd = new NpgsqlCommand(QuoteNames(sql, Names(connection)), connection))
					{
						for (int i = 0; args != null && i < args.Length; i++)
						{
							NpgsqlParameter param = new NpgsqlParameter("p" + i, args[i] ?? DBNull.Value);
							if (args[i] is string) param.NpgsqlDbType = NpgsqlDbType.Unknown;
							cmd.Parameters.Add(param);
						}
						return action(cmd);
					}
				}
			}
			catch (NpgsqlException e)
			{
				lock (namesByDb) namesByDb.Remove(connectionString);	// the schema may have changed: read the names again
				throw new DbException(DbResult.AppError, e.Message, sql);
			}
		}

		/// <summary>Mixed-case table, view and column names of the database, by their lower-case form.</summary>
		private Dictionary<string, string> Names(NpgsqlConnection connection)
		{
			lock (namesByDb)
			{
				Dictionary<string, string> names;
				if (namesByDb.TryGetValue(connectionString, out names)) return names;
				names = new Dictionary<string, string>();
				string sql = "SELECT c.relname FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE n.nspname = 'public' AND c.relkind IN ('r','v','m') " +
					"UNION SELECT a.attname FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_namespace n ON n.oid = c.relnamespace " +
					"WHERE n.nspname = 'public' AND c.relkind IN ('r','v','m') AND a.attnum > 0 AND NOT a.attisdropped";
				using (NpgsqlCommand cmd = new NpgsqlCommand(sql, connection))
				using (NpgsqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						string name = reader.GetString(0);
						if (name != name.ToLowerInvariant()) names[name.ToLowerInvariant()] = name;
					}
				}
				if (names.Count > 0) namesByDb[connectionString] = names;
				return names;
			}
		}

		/// <summary>Quotes the unquoted identifiers that name a mixed-case table or column and writes db..table
		/// as db.table; leaves literals, quoted names, parameters and :: casts as they are.</summary>
		internal static string QuoteNames(string sql, Dictionary<string, string> names)
		{
			StringBuilder text = new StringBuilder(sql.Length + 32);
			int i = 0, n = sql.Length;
			while (i < n)
			{
				char c = sql[i];
				if (c == '\'' || c == '"')
				{
					int end = i + 1;
					while (end < n && !(sql[end] == c && (end + 1 >= n || sql[end + 1] != c))) end += sql[end] == c ? 2 : 1;
					end = Math.Min(end, n - 1);
					text.Append(sql, i, end - i + 1);
					i = end + 1;
				}
				else if (char.IsLetterOrDigit(c) || c == '_')
				{
					int end = i;
					while (end < n && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_' || sql[end] == '$')) end++;
					string word = sql.Substring(i, end - i);
					bool skip = char.IsDigit(c) || (i > 0 && (sql[i - 1] == ':' || sql[i - 1] == '@'));
					string name;
					if (!skip && names.TryGetValue(word.ToLowerInvariant(), out name)) text.Append('"').Append(name).Append('"');
					else text.Append(word);
					i = end;
				}
				else
				{
					text.Append(c);
					i += c == '.' && i + 1 < n && sql[i + 1] == '.' ? 2 : 1;	// T-SQL db..table: the database is a schema here
				}
			}
			return text.ToString();
		}
	}
}
