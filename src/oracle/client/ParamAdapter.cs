/*
 * Carries one parameter for DBHelper: name, string value and OracleType; the size argument is
 * dropped.
 */
using System;
using System.Data.OracleClient;

namespace oracle.client
{
	/// <summary>
	/// 命令参数：名称（SQL中写作 :name）、字符串值、Oracle类型（长度不用）
	/// </summary>
	public class ParamAdapter
	{
		internal String name;
		internal String value;
		internal OracleType type;

		public ParamAdapter(String name, String value, OracleType type, int size)
		{
			this.name = name;
			this.value = value;
			this.type = type;
		}
	}
}
