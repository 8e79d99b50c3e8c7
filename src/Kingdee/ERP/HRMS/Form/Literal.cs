/*
 * Represents a text literal item whose Text is found in one of two ways. With no owning form it
 * queries Frm_Literals by Id; otherwise it filters the form's AllLiteralDataTable in memory.
 * GetNode emits the text as an XML text node.
 */
using System.Xml;
using System.Data;
using System.EnterpriseServices;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示文本控件。
	public class Literal : FormItem
	{
		// 
		// 摘要:
		// 	 设置显示的文本。
		public string Text;

		public Literal()
		{
		}

		public Literal(DataRow dataRow) : base(dataRow)
		{
			DoInit();
		}

		public Literal(DataRow dataRow, Form form) : base(dataRow, form)
		{
			DoInit();
		}

		private void DoInit()
		{
			Form form = Form;
			// Without a form, each literal costs its own query. With a form, the lookup uses rows
			// the form already holds.
			if (form == null)
			{
				string sql =
					@"
					SELECT * 
						FROM Frm_Literals 
							WHERE Id = ?
				";
				DataTable table;
				DbUtils.RunSelectCommand(sql, Isolation.ReadCommitted, out table, DbUtils.MakeGuidInParam("Id", Id));

				if (table.Rows.Count == 0)
					return;

				DbUtils.GetValue(table.Rows[0], "Text", out Text);
			}
			else
			{
				// The filter ID='guid' picks the literal's row. Only the first match is read, and
				// no match leaves Text null.
				DataRow[] rows = form.AllLiteralDataTable.Select("ID='" + this.Id.ToString() + "'");
				if (rows.Length > 0)
				{
					DbUtils.GetValue(rows[0], "Text", out Text);
				}
			}
		}

		//
		// 摘要:
		//     将表示节点转换为xml代码。
		//
		// 参数:
		//   xmlDoc:
		//     Xml文档。
		//
		// 返回结果:
		//     转换后的xml节点。
		public override XmlNode GetNode(XmlDocument xmlDoc)
		{
			// XmlDocument escapes the text when written, so markup characters in Text appear as
			// characters rather than as elements.
			return xmlDoc.CreateTextNode(Text);
		}
	}


}
