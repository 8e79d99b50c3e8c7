/*
 * Turns query results into DataList items and builds the result replies that pages send back.
 * SelectList runs SQL through the held DbAccess and passes the DataTable to DataTableToDataList.
 * That method writes each row as an item whose attributes are the column names, with values
 * converted by Text. The shorter GetResultDs overloads fill in an empty message and user info.
 * They end in one that wraps a DbResult param, built by GetResultParam, in a new DataStore.
 */
using System;
using System.Data;

namespace Goodway.Data
{
	/// <summary>Lists from SQL and tables, and the result replies of the pages.</summary>
	public class DbTool
	{
		private DbAccess dbAccess;

		public DbTool(DbAccess dbAccess)
		{
			this.dbAccess = dbAccess;
		}

		public DataList SelectList(string sql)
		{
			return DataTableToDataList(dbAccess.QueryDataTable(sql));
		}

		/// <summary>Each row as an &lt;Item&gt; whose attributes are the columns.</summary>
		public static DataList DataTableToDataList(DataTable table)
		{
			DataList list = new DataList();
			// An empty table gives an empty list. Attribute names and order come from the table's
			// columns.
			foreach (DataRow row in table.Rows)
			{
				DataItem item = list.AddItem();
				foreach (DataColumn column in table.Columns) item.SetAttr(column.ColumnName, Text(row[column]));
			}
			return list;
		}

		public static DataEnum DataListToDataEnum(DataList list, string textCol, string valueCol)
		{
			DataEnum enumer = new DataEnum();
			// Each list item becomes one enum entry, text first and value second, in list order.
			for (int i = 0; i < list.GetItemCount(); i++) enumer.AddItem(list.GetValue(i, textCol), list.GetValue(i, valueCol));
			return enumer;
		}

		public static DataStore GetResultDs()
		{
			return GetResultDs(DbResult.NoError);
		}

		public static DataStore GetResultDs(DbResult result)
		{
			return GetResultDs(result, "");
		}

		public static DataStore GetResultDs(DbResult result, string errorMsg)
		{
			return GetResultDs(result, errorMsg, "");
		}

		/// <summary>A reply holding &lt;Param Name='DbResult' Msg='..' UserInfo='..'&gt;code&lt;/Param&gt;.</summary>
		public static DataStore GetResultDs(DbResult result, string errorMsg, string userInfo)
		{
			DataStore store = new DataStore();
			// The enum's integer is written, so Success, Succeed, SUCCESS and NoError all reply 0
			// and AppError replies 2.
			DataParam param = GetResultParam((int)result, errorMsg);
			// A null or empty user info adds no attribute, so the reply carries UserInfo only when
			// there is something in it.
			if (!string.IsNullOrEmpty(userInfo)) param.SetAttr("UserInfo", userInfo);
			store.Add(param);
			return store;
		}

		public static DataParam GetResultParam(int result)
		{
			return GetResultParam(result, "");
		}

		public static DataParam GetResultParam(int result, string errorMsg)
		{
			DataParam param = new DataParam("DbResult", result.ToString());
			if (!string.IsNullOrEmpty(errorMsg)) param.SetAttr("Msg", errorMsg);
			return param;
		}

		/// <summary>A column value as text: "" for NULL, dates as yyyy-MM-dd HH:mm:ss.</summary>
		internal static string Text(object value)
		{
			if (value == null || value is DBNull) return "";
			if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
			// Invariant culture writes numbers such as 1.5 the same way whatever the server's
			// locale.
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
