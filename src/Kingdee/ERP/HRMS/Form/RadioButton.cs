/*
 * Represents a radio-button control: a check box plus a group name that ties buttons together.
 */
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Common.Basis;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示单选控件。
	public class RadioButton : CheckBox
	{
		//
		// 摘要:
		//     获取或设置用于将一组按钮彼此关联的名称。
		public string GroupName;

		public RadioButton()
		{
		}
	}
}
