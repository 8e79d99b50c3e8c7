using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace Kingdee.ERP.HRMS.Data
{
	/// <summary>
	/// Isolation asked for by a read. PostgreSQL never reads uncommitted rows, so every level
	/// runs as read committed.
	/// </summary>
	public enum Isolation
	{
		ReadCommitted,
		ReadUncommited,
		RC
	}

	/// <summary>
	/// Data access of the HRMS library: SQL with positional ? markers run through ODBC (psqlODBC
	/// on PostgreSQL), on the connection string "HRMS" of the caller's config file, or on the
	/// ODBC connection string a caller passes as connInfo. Guid.Empty goes to the database as
	/// NULL and comes back from NULL.
	/// </summary>
	public static class DbUtils
	{
		public const string ConnectionStringName = "HRMS";

		[ThreadStatic]
		private static Dictionary<string, OdbcConnection> s_connections;

		[ThreadStatic]
		private static OdbcTransaction s_transaction;

		public static string ConnectionString
		{
			get
			{
				ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionStringName];
				if (settings == null)
					throw new ConfigurationErrorsException("No connection string named '" + ConnectionStringName + "' in the config file.");
				return settings.ConnectionString;
			}
		}

		#region Parameters

		public static IDbDataParameter MakeGuidInParam(string name, Guid value)
		{
			return MakeParam(name, OdbcType.UniqueIdentifier, value == Guid.Empty ? null : (object)value);
		}

		public static IDbDataParameter MakeNVarCharInParam(string name, string value, int size)
		{
			if (value != null && value.Length > size)
				value = value.Substring(0, size);
			return MakeParam(name, OdbcType.NVarChar, value);
		}

		public static IDbDataParameter MakeLongVarWCharInParam(string name, string value)
		{
			return MakeParam(name, OdbcType.NText, value);
		}

		public static IDbDataParameter MakeInt32InParam(string name, int value)
		{
			return MakeParam(name, OdbcType.Int, value);
		}

		public static IDbDataParameter MakeInt32InParam(string name)
		{
			return MakeParam(name, OdbcType.Int, null);
		}

		public static IDbDataParameter MakeBitInParam(string name, bool value)
		{
			return MakeParam(name, OdbcType.Bit, value);
		}

		public static IDbDataParameter MakeBitInParam(string name, object value)
		{
			return MakeParam(name, OdbcType.Bit, value);
		}

		public static IDbDataParameter MakeDateTimeInParam(string name, DateTime value)
		{
			return MakeParam(name, OdbcType.DateTime, value);
		}

		private static IDbDataParameter MakeParam(string name, OdbcType type, object value)
		{
			OdbcParameter param = new OdbcParameter(name, type);
			param.Value = value == null ? DBNull.Value : value;
			return param;
		}

		#endregion

		#region Values

		public static void GetValue(DataRow row, string column, out Guid value)
		{
			value = GetGuidValue(ValueOf(row, column));
		}

		public static void GetValue(DataRow row, string column, out string value)
		{
			object o = ValueOf(row, column);
			value = o == null ? null : o.ToString();
		}

		public static void GetValue(DataRow row, string column, out int value)
		{
			GetValue(row, column, out value, 0);
		}

		public static void GetValue(DataRow row, string column, out int value, int defaultValue)
		{
			value = GetInt32Value(ValueOf(row, column), defaultValue);
		}

		public static void GetValue(DataRow row, string column, out bool value)
		{
			GetValue(row, column, out value, false);
		}

		public static void GetValue(DataRow row, string column, out bool value, bool defaultValue)
		{
			object o = ValueOf(row, column);
			if (o == null)
				value = defaultValue;
			else if (o is bool)
				value = (bool)o;
			else if (o is string)
				value = (string)o == "1" || string.Compare((string)o, "true", true) == 0;
			else
				value = Convert.ToInt64(o) != 0;
		}

		public static int GetInt32Value(object value)
		{
			return GetInt32Value(value, 0);
		}

		public static int GetInt32Value(object value, int defaultValue)
		{
			if (value == null || value is DBNull)
				return defaultValue;
			if (value is bool)
				return (bool)value ? 1 : 0;
			if (value is string)
			{
				int i;
				return int.TryParse((string)value, out i) ? i : defaultValue;
			}
			return Convert.ToInt32(value);
		}

		public static Guid GetGuidValue(object value)
		{
			if (value == null || value is DBNull)
				return Guid.Empty;
			if (value is Guid)
				return (Guid)value;
			string s = value.ToString();
			return s.Length == 0 ? Guid.Empty : new Guid(s);
		}

		/// <summary>
		/// The value of a column, or null when the row has no such column or holds NULL there.
		/// </summary>
		private static object ValueOf(DataRow row, string column)
		{
			if (!row.Table.Columns.Contains(column))
				return null;
			object o = row[column];
			return o is DBNull ? null : o;
		}

		#endregion

		#region Commands

		public static void RunSelectCommand(string sql, Isolation isolation, out DataTable table, params IDbDataParameter[] parameters)
		{
			RunSelectCommand(sql, null, out table, parameters);
		}

		public static void RunSelectCommand(string sql, out DataTable table, params IDbDataParameter[] parameters)
		{
			RunSelectCommand(sql, null, out table, parameters);
		}

		public static void RunSelectCommand(string sql, string connInfo, out DataTable table, params IDbDataParameter[] parameters)
		{
			table = new DataTable();
			using (OdbcCommand cmd = MakeCommand(Adapt(sql), connInfo, parameters))
			using (OdbcDataAdapter adapter = new OdbcDataAdapter(cmd))
			{
				adapter.Fill(table);
			}
		}

		public static object RunScalarCommand(string sql, Isolation isolation, params IDbDataParameter[] parameters)
		{
			return RunScalarCommand(sql, parameters);
		}

		/// <summary>
		/// First column of the first row, or null. A count (bigint in PostgreSQL) that fits comes
		/// back as Int32, as the callers cast it.
		/// </summary>
		public static object RunScalarCommand(string sql, params IDbDataParameter[] parameters)
		{
			object result;
			using (OdbcCommand cmd = MakeCommand(Adapt(sql), null, parameters))
			{
				result = cmd.ExecuteScalar();
			}
			if (result is long && (long)result >= int.MinValue && (long)result <= int.MaxValue)
				return (int)(long)result;
			return result;
		}

		public static void RunCommand(string sql, params IDbDataParameter[] parameters)
		{
			RunCommand(sql, null, parameters);
		}

		/// <summary>
		/// Runs each statement of the batch in turn, each with its own share of the parameters.
		/// </summary>
		public static void RunCommand(string sql, string connInfo, params IDbDataParameter[] parameters)
		{
			int used = 0;
			foreach (string statement in SplitBatch(Adapt(sql)))
			{
				int count = statement.Split('?').Length - 1;
				IDbDataParameter[] share = new IDbDataParameter[Math.Min(count, parameters.Length - used)];
				Array.Copy(parameters, used, share, 0, share.Length);
				used += share.Length;
				using (OdbcCommand cmd = MakeCommand(statement, connInfo, share))
				{
					cmd.ExecuteNonQuery();
				}
			}
		}

		private static OdbcCommand MakeCommand(string sql, string connInfo, IDbDataParameter[] parameters)
		{
			OdbcConnection conn = GetConnection(connInfo);
			OdbcCommand cmd = new OdbcCommand(sql, conn);
			if (s_transaction != null && s_transaction.Connection == conn)
				cmd.Transaction = s_transaction;
			if (parameters != null)
			{
				foreach (IDbDataParameter p in parameters)
				{
					// A copy, so that one parameter object may be passed to several commands.
					OdbcParameter copy = new OdbcParameter(p.ParameterName, ((OdbcParameter)p).OdbcType);
					copy.Value = p.Value;
					cmd.Parameters.Add(copy);
				}
			}
			return cmd;
		}

		/// <summary>
		/// One open connection per thread and connection string.
		/// </summary>
		private static OdbcConnection GetConnection(string connInfo)
		{
			string connStr = string.IsNullOrEmpty(connInfo) ? ConnectionString : connInfo;
			if (s_connections == null)
				s_connections = new Dictionary<string, OdbcConnection>();
			OdbcConnection conn;
			if (!s_connections.TryGetValue(connStr, out conn) || conn.State != ConnectionState.Open)
			{
				if (conn != null)
					conn.Dispose();
				conn = new OdbcConnection(connStr);
				conn.Open();
				s_connections[connStr] = conn;
			}
			return conn;
		}

		/// <summary>
		/// Runs work in one transaction on this thread's default connection: commits when it
		/// returns, rolls back when it throws. A call made inside the work joins that transaction.
		/// </summary>
		public static T InTransaction<T>(Func<T> work)
		{
			if (s_transaction != null)
				return work();
			s_transaction = GetConnection(null).BeginTransaction();
			try
			{
				T result = work();
				s_transaction.Commit();
				return result;
			}
			catch
			{
				s_transaction.Rollback();
				throw;
			}
			finally
			{
				s_transaction = null;
			}
		}

		public static void InTransaction(Action work)
		{
			InTransaction<object>(delegate { work(); return null; });
		}

		#endregion

		#region T-SQL forms

		private static readonly Regex s_deleteWithoutFrom = new Regex(@"\bDELETE\s+(?!FROM\b)(?=\w+\s+WHERE\b)", RegexOptions.IgnoreCase);
		private static readonly Regex s_top = new Regex(@"^(\s*SELECT\s+)TOP\s+(\d+)\s+(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex s_nextStatement = new Regex(@"\)\s*\n\s*(?=(DELETE|INSERT|UPDATE)\s)", RegexOptions.IgnoreCase);

		/// <summary>
		/// Rewrites the T-SQL forms PostgreSQL does not take: DELETE without FROM and SELECT TOP n.
		/// </summary>
		private static string Adapt(string sql)
		{
			sql = s_deleteWithoutFrom.Replace(sql, "DELETE FROM ");
			return s_top.Replace(sql, "$1$3 LIMIT $2");
		}

		/// <summary>
		/// Splits a batch of statements written one after another without a separator.
		/// </summary>
		private static string[] SplitBatch(string sql)
		{
			return s_nextStatement.Replace(sql, ")\n\0").Split('\0');
		}

		#endregion
	}

	/// <summary>
	/// Instance form of the DbUtils reads, for the callers that create one.
	/// </summary>
	public class DbInfo
	{
		public void RunSelectCommand(string sql, out DataTable table, params IDbDataParameter[] parameters)
		{
			DbUtils.RunSelectCommand(sql, out table, parameters);
		}

		public void RunSelectCommand(string sql, out DataSet dataSet, params IDbDataParameter[] parameters)
		{
			DataTable table;
			DbUtils.RunSelectCommand(sql, out table, parameters);
			dataSet = new DataSet();
			dataSet.Tables.Add(table);
		}

		public object RunScalarCommand(string sql, params IDbDataParameter[] parameters)
		{
			return DbUtils.RunScalarCommand(sql, parameters);
		}
	}

	/// <summary>
	/// Instance form of DbUtils.RunCommand, for the callers that create one.
	/// </summary>
	public class DbUpdate
	{
		public void RunCommand(string sql, params IDbDataParameter[] parameters)
		{
			DbUtils.RunCommand(sql, parameters);
		}
	}
}
