/*
 * Represents a multi-line text markup item whose size and initial text come from columns of the
 * same row handed to the base constructor.
 */
using System.Data;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示多行文本标记。
	public class HtmlTextArea : HtmlContainerControl
	{
		// 
		// 摘要:
		// 	 设置显示区域宽度。
		public int TextCols;
		// 
		// 摘要:
		// 	 设置显示区域高度。
		public int TextRows;
		// 
		// 摘要:
		// 	 设置标记。
		public string InputValue;

		public HtmlTextArea()
		{
		}

		public HtmlTextArea(DataRow dataRow) : base(dataRow)
		{
			DoInit(dataRow);
		}

		private void DoInit(DataRow dataRow)
		{
			// Without stored values, the area falls back to 35 columns by 5 rows.
			DbUtils.GetValue(dataRow, "TextCols", out TextCols, 35);
			DbUtils.GetValue(dataRow, "TextRows", out TextRows, 5);
			DbUtils.GetValue(dataRow, "InputValue", out InputValue);
		}

	}
}
