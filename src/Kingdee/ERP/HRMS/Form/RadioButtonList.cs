using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Common.Basis;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示功能一组无线按钮控件。
	public class RadioButtonList : ListControl
	{
		//
		// 摘要:
		//     获取或设置单元格之间所用的填充，以像素为单位。
		public int CellPadding;
		//
		// 摘要:
		//     获取或设置表格中单元格之间的间距，以像素为单位。
		public int CellSpacing;
		//
		// 摘要:
		//     获取或设置在单选按钮列表中横跨的列数。
		public int RepeatColumns;
		//
		// 摘要:
		//     获取或设置单选按钮列表的显示方向。
		public RepeatDirection RepeatDirection;
		//
		// 摘要:
		//     获取或设置使用表格或流对列表项进行布局。
		public RepeatLayout RepeatLayout;
		//
		// 摘要:
		//     获取或设置相对于单选按钮而对齐文本的位置。
		public TextAlign TextAlign;

		/// <summary>
		/// The layout fields are filled by the caller; only a parameterless constructor exists.
		/// </summary>
		public RadioButtonList()
		{
		}
	}
}
