/*
 * Represents a single-line text markup item whose length, width and value come from columns of the
 * same row passed to the base constructor, with no extra query.
 */
using System.Data;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示文本标记。
	public class HtmlInputText : HtmlInputControl
	{
		// 
		// 摘要:
		// 	 设置文本最大长度（字符个数）。
		public int MaxLength;
		// 
		// 摘要:
		// 	 设置单元格宽度（字符个数）。
		public int ControlSize;
		// 
		// 摘要:
		// 	 设置标记。
		public string InputValue;

		public HtmlInputText()
		{
		}

		public HtmlInputText(DataRow dataRow) : base(dataRow)
		{
			DoInit(dataRow);
		}

		private void DoInit(DataRow dataRow)
		{
			DbUtils.GetValue(dataRow, "MaxLength", out MaxLength, 0);
			// The last argument is the fallback: ControlSize falls back to 12 characters, while
			// MaxLength falls back to 0.
			DbUtils.GetValue(dataRow, "ControlSize", out ControlSize, 12);
			DbUtils.GetValue(dataRow, "InputValue", out InputValue);
		}

	}
}
