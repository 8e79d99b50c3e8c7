/*
 * Represents a label control that adds only display text to the base web-control data.
 */
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示Label控件。
	public class Label : WebControl
	{
		// 
		// 摘要:
		// 	 设置文本内容。
		public string Text;

		public Label()
		{
		}

	}
}
