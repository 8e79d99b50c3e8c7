using System.Data;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示控件。
	public class HtmlSelect : HtmlContainerControl
	{
		// 
		// 摘要:
		// 	 设置绑定表格名称。
		public string DataMember;
		// 
		// 摘要:
		// 	 设置绑定数据表名称。
		public string DataSource;
		// 
		// 摘要:
		// 	 设置文本列。
		public string DataTextField;
		// 
		// 摘要:
		// 	 设置数据列。
		public string DataValueField;
		// 
		// 摘要:
		// 	 设置是否支持多选。
		public bool Multiple;
		// 
		// 摘要:
		// 	 设置活动项位置。
		public int SelectedIndex;
		// 
		// 摘要:
		// 	 Internet Explorer 4.0 支持。设置多个可见选项。
		public int ControlSize;

		public HtmlSelect()
		{
		}

		public HtmlSelect(DataRow dataRow) : base(dataRow)
		{
			// Settings are read from the row that was passed in, with no extra query.
			DoInit(dataRow);
		}

		private void DoInit(DataRow dataRow)
		{
			DbUtils.GetValue(dataRow, "DataMember", out DataMember);
			DbUtils.GetValue(dataRow, "DataSource", out DataSource);
			DbUtils.GetValue(dataRow, "DataTextField", out DataTextField);
			DbUtils.GetValue(dataRow, "DataValueField", out DataValueField);
			// Fallbacks when a column holds no value: Multiple false, SelectedIndex 0 (the first
			// option) and ControlSize 1.
			DbUtils.GetValue(dataRow, "Multiple", out Multiple, false);
			DbUtils.GetValue(dataRow, "SelectedIndex", out SelectedIndex, 0);
			DbUtils.GetValue(dataRow, "ControlSize", out ControlSize, 1);
		}

	}
}
