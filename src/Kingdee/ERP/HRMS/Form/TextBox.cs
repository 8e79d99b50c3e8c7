using System;
using System.Data;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示TextBox控件。
	public class TextBox : WebControl
	{
		// 
		// 摘要:
		// 	 设置显示宽度。
		public int Columns;
		// 
		// 摘要:
		// 	 设置文本的最大长度。
		public int MaxLength;
		// 
		// 摘要:
		// 	 设置文本内容是否是只读的。
		public bool ReadOnly;
		// 
		// 摘要:
		// 	 设置文本内容。
		public string Text;
		// 
		// 摘要:
		// 	 设置显示方式。
		public TextBoxMode TextMode;

		public TextBox()
		{
		}

		public TextBox(DataRow dataRow)
		{
			throw new System.Exception("TODO");
		}

		//
		// 摘要:
		//     指定 TextBox 的行为模式。
		public enum TextBoxMode
		{
			// 枚举值SingleLine的枚举数字是 0。
			SingleLine = 0,
			// 枚举值MultiLine的枚举数字是 1。
			MultiLine = 1,
			// 枚举值Password的枚举数字是 2。
			Password = 2,
		}
	}
}
