/*
 * Holds one SQL statement and its ParamAdapter list, which DBHelper.excute runs inside a
 * transaction.
 */
using System;
using System.Collections;

namespace oracle.client
{
	/// <summary>
	/// 一条带参数（ParamAdapter列表）的SQL命令
	/// </summary>
	public class CommandAdapter
	{
		internal String sql;
		internal IList paramAdapters;

		public CommandAdapter(String sql, IList paramAdapters)
		{
			this.sql = sql;
			this.paramAdapters = paramAdapters;
		}
	}
}
