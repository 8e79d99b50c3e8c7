namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示 ListItem 对象的集合。
	public class ListItemCollection
	{
		// 
		// 摘要:
		// 	 初始化 ListItemCollection 类的新实例。
		public ListItemCollection()
		{
		}

	}
}
