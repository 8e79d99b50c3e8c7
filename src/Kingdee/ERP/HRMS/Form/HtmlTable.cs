/*
 * Represents an HTML table markup item. The base constructor consumes the given row, then DoInit
 * queries Frm_HtmlTables by this item's Id under read-committed isolation. It copies the layout
 * columns from the first matching row into the public fields.
 */
using System.Data;
using System.EnterpriseServices;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示HTML表格标记。
	public class HtmlTable : HtmlContainerControl
	{
		// 
		// 摘要:
		// 	 设置内容相对于表格的对齐方式。
		public string Align;
		// 
		// 摘要:
		// 	 设置背景色。
		public string BgColor;
		// 
		// 摘要:
		// 	 设置表格边框的宽度。
		public int Border;
		// 
		// 摘要:
		// 	 设置表格边框颜色。
		public string BorderColor;
		// 
		// 摘要:
		// 	 设置单元格内容和单元格边界之间的距离。
		public int CellPadding;
		// 
		// 摘要:
		// 	 设置单元格之间的距离。
		public int CellSpacing;
		// 
		// 摘要:
		// 	 设置表格的高度。
		public string Height;
		// 
		// 摘要:
		// 	 设置表格的宽度。
		public string Width;

		public HtmlTable()
		{
		}

		public HtmlTable(DataRow dataRow) : base(dataRow)
		{
			DoInit();
		}

		private void DoInit()
		{
			string sql =
				@"
					SELECT * 
						FROM Frm_HtmlTables 
							WHERE Id = ?
				";
			DataTable table;
			// Id is bound to the ? placeholder as a GUID parameter rather than spliced into the
			// SQL text.
			DbUtils.RunSelectCommand(sql, Isolation.ReadCommitted, out table, DbUtils.MakeGuidInParam("Id", Id));

			// With no detail row, every field keeps its type default. If several rows match, only
			// the first is read.
			if (table.Rows.Count == 0)
				return;

			DbUtils.GetValue(table.Rows[0], "Align", out Align);
			DbUtils.GetValue(table.Rows[0], "BgColor", out BgColor);
			// Border, CellPadding and CellSpacing fall back to 0; the string reads take no
			// fallback argument.
			DbUtils.GetValue(table.Rows[0], "Border", out Border, 0);
			DbUtils.GetValue(table.Rows[0], "BorderColor", out BorderColor);
			DbUtils.GetValue(table.Rows[0], "CellPadding", out CellPadding, 0);
			DbUtils.GetValue(table.Rows[0], "CellSpacing", out CellSpacing, 0);
			DbUtils.GetValue(table.Rows[0], "Height", out Height);
			DbUtils.GetValue(table.Rows[0], "Width", out Width);
		}

	}
}
