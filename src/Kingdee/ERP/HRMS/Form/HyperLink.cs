using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示超链接控件。
	public class HyperLink : WebControl
	{
		// 
		// 摘要:
		// 	 设置显示的图片URL。
		public string ImageUrl;
		// 
		// 摘要:
		// 	 设置链接地址URL。
		public string NavigateUrl;
		// 
		// 摘要:
		// 	 设置目标显示的位置。
		public string Target;
		// 
		// 摘要:
		// 	 设置显示的文字。
		public string Text;

		/// <summary>
		/// Only a parameterless constructor exists, so the fields are filled by the caller.
		/// </summary>
		public HyperLink()
		{
		}

	}
}
