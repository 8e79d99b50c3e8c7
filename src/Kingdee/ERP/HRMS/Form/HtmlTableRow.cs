/*
 * Represents a table-row markup item. After the base constructor handles the passed row, DoInit
 * fetches the row's alignment, colours and height from Frm_HtmlTableRows by Id under
 * read-committed isolation.
 */
using System.Data;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Common.Basis;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示表格行标记。
	public class HtmlTableRow : HtmlContainerControl
	{
		// 
		// 摘要:
		// 	 设置行中文字的水平对齐方式。
		public string Align;
		// 
		// 摘要:
		// 	 设置行的背景颜色。
		public string BgColor;
		// 
		// 摘要:
		// 	 设置行子边框的色彩。
		public string BorderColor;
		// 
		// 摘要:
		// 	 设置行高度。必须以像素或百分比显示。
		public string Height;
		// 
		// 摘要:
		// 	 设置行的垂直对齐方式。
		public string VAlign;

		public HtmlTableRow()
		{
		}

		public HtmlTableRow(DataRow dataRow) : base(dataRow)
		{
			DoInit();
		}

		private void DoInit()
		{
			string sql =
				@"
					SELECT * 
						FROM Frm_HtmlTableRows 
							WHERE Id = ?
				";
			DataTable table;
			DbUtils.RunSelectCommand(sql, Isolation.ReadCommitted, out table, DbUtils.MakeGuidInParam("Id", Id));

			// Without a detail row, all five string fields stay null.
			if (table.Rows.Count == 0)
				return;

			// Only the first result row is used, and none of these string reads takes a fallback
			// value.
			DbUtils.GetValue(table.Rows[0], "Align", out Align);
			DbUtils.GetValue(table.Rows[0], "BgColor", out BgColor);
			DbUtils.GetValue(table.Rows[0], "BorderColor", out BorderColor);
			DbUtils.GetValue(table.Rows[0], "Height", out Height);
			DbUtils.GetValue(table.Rows[0], "VAlign", out VAlign);
		}

	}
}
