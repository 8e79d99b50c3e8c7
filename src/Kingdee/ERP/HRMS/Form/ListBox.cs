/*
 * Represents a list-box control that adds a visible row count and a selection mode to the base
 * list control.
 */
using System;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示ListBox控件。
	public class ListBox : ListControl
	{
		// 
		// 摘要:
		// 	 设置列表可见行数。
		public int Rows;
		// 
		// 摘要:
		// 	 设置选择类型。
		public ListSelectionMode SelectionMode;

		/// <summary>
		/// Explicit values keep the numeric codes fixed even if the members are reordered.
		/// </summary>
		public enum ListSelectionMode
		{
			// 枚举值Single的枚举数字是 0。
			Single = 0,
			// 枚举值Multiple的枚举数字是 1。
			Multiple = 1
		}

		public ListBox()
		{
		}

	}
}
