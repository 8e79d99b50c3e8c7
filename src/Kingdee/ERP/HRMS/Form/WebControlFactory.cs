/*
 * Loads the stored attributes of a web control. It queries Frm_FormItemAttributes with the
 * control's Id and wraps the result table in a FormItemAttributeCollection.
 */
using System.Data;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     包含操作窗体标记属性的方法的基类。
	public class WebControlFactory
	{
		//
		// 摘要:
		//     初始化WebControlFactory的新实例。
		public WebControlFactory()
		{
		}

		public static FormItemAttributeCollection GetAttributes(WebControl control)
		{
			string sql =
				@"
					SELECT * 
						FROM Frm_FormItemAttributes
							WHERE Id = ?
				";
			DbInfo db = new DbInfo();
			DataTable table;
			// A new DbInfo runs the query without an isolation argument. An empty result still
			// yields a collection, built from an empty table.
			db.RunSelectCommand(sql, out table, DbUtils.MakeGuidInParam("Id", control.Id));
			return new FormItemAttributeCollection(table);
		}
	}
}
