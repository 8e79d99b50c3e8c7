/*
 * Runs SQL on PostgreSQL through Npgsql. Each call opens its own connection from the configured
 * "oracle.client" string and closes it on return. Every statement passes through command, which
 * removes a table alias in front of the SET columns of an UPDATE and binds ParamAdapter values as
 * Numeric or Varchar, with empty values sent as NULL.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.OracleClient;
using System.Globalization;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace oracle.client
{
	/// <summary>
	/// 数据库访问：PostgreSQL (Npgsql)，连接串为调用程序配置文件中的 connectionStrings "oracle.client"
	/// </summary>
	public class DBHelper
	{
		// update <table> <alias> set <alias>.col = ...: PostgreSQL takes no alias before the SET columns.
		private static readonly Regex aliasUpdate = new Regex(@"^(\s*update\s+\w+\s+(?!set\b)(\w+)\s+set\s)(.*?)(\swhere\s.*)?$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);

		/// <summary>
		/// 执行查询，结果在返回的DataSet的第一个表中
		/// </summary>
		public static DataSet query(String sql, IList paramAdapters)
		{
			using (NpgsqlConnection conn = open()) {
				DataSet ds = new DataSet();
				new NpgsqlDataAdapter(command(conn, null, sql, paramAdapters)).Fill(ds);
				return ds;
			}
		}

		/// <summary>
		/// 在一个事务中依次执行CommandAdapter列表，出错时全部回滚
		/// </summary>
		public static void excute(IList commandAdapters)
		{
			using (NpgsqlConnection conn = open())
			using (NpgsqlTransaction tran = conn.BeginTransaction()) {
				foreach (CommandAdapter c in commandAdapters) {
					command(conn, tran, c.sql, c.paramAdapters).ExecuteNonQuery();
				}
				// If any command throws, Commit is skipped and disposing the uncommitted
				// transaction rolls it back, so no statement in the list takes effect.
				tran.Commit();
			}
		}

		/// <summary>
		/// 取序列的下一个值
		/// </summary>
		public static long getSequenceNextValue(String sequenceName)
		{
			using (NpgsqlConnection conn = open()) {
				NpgsqlCommand cmd = new NpgsqlCommand("SELECT nextval(CAST(:name AS regclass))", conn);
				cmd.Parameters.AddWithValue("name", sequenceName);
				return Convert.ToInt64(cmd.ExecuteScalar());
			}
		}

		private static NpgsqlConnection open()
		{
			NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["oracle.client"].ConnectionString);
			conn.Open();
			return conn;
		}

		private static NpgsqlCommand command(NpgsqlConnection conn, NpgsqlTransaction tran, String sql, IList paramAdapters)
		{
			Match m = aliasUpdate.Match(sql);
			if (m.Success) {
				// Example: "update T a set a.x = :x where a.id = :id" becomes "update T a set x =
				// :x where a.id = :id"; only the SET part loses the alias, and the alias after the
				// table name and in WHERE stays.
				sql = m.Groups[1].Value + Regex.Replace(m.Groups[3].Value, @"\b" + m.Groups[2].Value + @"\.", "",
					RegexOptions.IgnoreCase) + m.Groups[4].Value;
			}
			NpgsqlCommand cmd = new NpgsqlCommand(sql, conn, tran);
			if (paramAdapters != null) {
				foreach (ParamAdapter p in paramAdapters) {
					// Values come as strings; Oracle takes an empty string as NULL.
					Boolean number = p.type == OracleType.Number;
					NpgsqlParameter np = cmd.Parameters.Add(p.name, number ? NpgsqlDbType.Numeric : NpgsqlDbType.Varchar);
					if (String.IsNullOrEmpty(p.value)) {
						np.Value = DBNull.Value;
					} else {
						// Numbers are parsed with the invariant culture, so "1.5" must use a dot;
						// text that is not a number throws FormatException.
						np.Value = number ? (Object)Decimal.Parse(p.value, CultureInfo.InvariantCulture) : p.value;
					}
				}
			}
			return cmd;
		}
	}
}
