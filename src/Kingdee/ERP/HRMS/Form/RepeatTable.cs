/*
 * Declares a repeat-table form item together with its column type, which holds an Id, a name and
 * header text, and a column collection type.
 */
using System;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示重复表格控件。
	public class RepeatTable : FormItem
	{
		public RepeatTable()
		{
		}

		public RepeatTableColumnCollection Columns
		{
			get
			{
				throw new System.Exception("TODO");
			}
		}
	}

	//
	// 摘要:
	//     用于生成RepeatTable列标记。
	public class RepeatTableColumn
	{
		// 
		// 摘要:
		// 	 获取或设置列 ID。
		public Guid Id;

		public string Name;

		public string HeaderText;

		public RepeatTableColumn()
		{
		}
	}

	//
	// 摘要:
	//     表示 RepeatTableColumn 对象的集合。
	public class RepeatTableColumnCollection
	{
		public RepeatTableColumnCollection()
		{
		}
	}
}
