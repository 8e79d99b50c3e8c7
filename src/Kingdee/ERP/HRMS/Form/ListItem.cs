using System.Data;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     用于生成ListControl控件的项目对象。
	public class ListItem
	{
		// 
		// 摘要:
		// 	 获取或设置显示在界面上的项目文本。
		public string Text;
		// 
		// 摘要:
		// 	 获取或设置此项的值。
		public string Value;
		// 
		// 摘要:
		// 	 获取或设置一个值，该值指示该项是否被选中。
		public bool Selected;
		// 
		// 摘要:
		// 	 获取序号。
		public int Sequence;

		//
		// 摘要:
		//     初始化ListItem类的新实例。
		public ListItem()
		{
		}
		//
		// 摘要:
		//     初始化ListItem类的新实例。此构造函数从数据行读取各字段初始化ListItem。
		public ListItem(DataRow dataRow)
		{
			// Reads all four fields from one row; the overload used here has no explicit fallback
			// values.
			DbUtils.GetValue(dataRow, "Text", out this.Text);
			DbUtils.GetValue(dataRow, "Value", out this.Value);
			DbUtils.GetValue(dataRow, "Selected", out this.Selected);
			DbUtils.GetValue(dataRow, "Sequence", out this.Sequence);
		}
		//
		// 摘要:
		//     初始化ListItem类的新实例。此构造函数通过将Text和Value属性设置为指定值初始化ListItem。
		//
		// 参数:
		//   text:
		//     ListItem 控件中显示的文本。
		//   value:
		//     ListItem 控件中的 SelectValue 属性。
		public ListItem(string text, string value)
		{
			// Selected and Sequence keep their defaults, false and 0.
			this.Text = text;
			this.Value = value;
		}
	}
}
