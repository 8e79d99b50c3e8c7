/*
 * Represents a table-cell markup item, loaded in two steps. The base constructor takes the row,
 * then DoInit looks up the cell's own settings in Frm_HtmlTableCells by Id. It copies alignment,
 * colours, spans, size and wrapping into the fields.
 */
using System.Data;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Common.Basis;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示内的单元格标记。
	public class HtmlTableCell : HtmlContainerControl
	{
		// 
		// 摘要:
		// 	 设置单元格内容水平对齐方式。
		public string Align;
		// 
		// 摘要:
		// 	 设置单元格背景颜色。
		public string BgColor;
		// 
		// 摘要:
		// 	 设置单元格子边框的色彩。
		public string BorderColor;
		// 
		// 摘要:
		// 	 设置该单元格横跨列数。必须大于或等于1。
		public int ColSpan;
		// 
		// 摘要:
		// 	 设置单色元格高度。必须以像素点或百分比显示。
		public string Height;
		// 
		// 摘要:
		// 	 设置单元格水平指定换行。
		public bool NoWrap;
		// 
		// 摘要:
		// 	 设置单元格纵向跨越个数。
		public int RowSpan;
		// 
		// 摘要:
		// 	 设置单元格内容垂直对齐方式。
		public string VAlign;
		// 
		// 摘要:
		// 	 设置单元格宽度，以字符个数表示。
		public string Width;

		public HtmlTableCell()
		{
		}

		public HtmlTableCell(DataRow dataRow) : base(dataRow)
		{
			DoInit();
		}

		private void DoInit()
		{
			string sql =
				@"
					SELECT * 
						FROM Frm_HtmlTableCells 
							WHERE Id = ?
				";
			DataTable table;
			DbUtils.RunSelectCommand(sql, Isolation.ReadCommitted, out table, DbUtils.MakeGuidInParam("Id", Id));

			if (table.Rows.Count == 0)
				return;

			// Any exception while reading columns is swallowed. Fields read before the failure
			// keep their values, and the rest stay at their defaults.
			try
			{
				DbUtils.GetValue(table.Rows[0], "Align", out Align);
				DbUtils.GetValue(table.Rows[0], "BgColor", out BgColor);
				DbUtils.GetValue(table.Rows[0], "BorderColor", out BorderColor);
				// Both spans fall back to 0 and NoWrap falls back to false when the column gives
				// no value.
				DbUtils.GetValue(table.Rows[0], "ColSpan", out ColSpan, 0);
				DbUtils.GetValue(table.Rows[0], "Height", out Height);
				DbUtils.GetValue(table.Rows[0], "NoWrap", out NoWrap, false);
				DbUtils.GetValue(table.Rows[0], "RowSpan", out RowSpan, 0);
				DbUtils.GetValue(table.Rows[0], "VAlign", out VAlign);
				DbUtils.GetValue(table.Rows[0], "Width", out Width);
			}
			catch
			{
			}
		}
	}
}
