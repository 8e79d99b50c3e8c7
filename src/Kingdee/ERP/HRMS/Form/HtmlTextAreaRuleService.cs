using System;
using System.EnterpriseServices;
using System.Xml;

using Kingdee.ERP.HRMS.Common;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Xml;

namespace Kingdee.ERP.HRMS.Form
{
	/// <summary>
	/// HtmlTextAreaRuleService 的摘要说明。
	/// </summary>
	[Transaction(TransactionOption.Required)]
	public class HtmlTextAreaRuleService :BaseRule
	{
		/// <summary>
		/// The text area shares its id with a container control row created first in the same
		/// transaction.
		/// </summary>
		[AutoComplete]
		public Guid CreateHtmlTextArea(Guid frmId,Guid parentId,int typeCode,XmlNode node)
		{
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			Guid id=controlService.CreateHtmlContainerControl(frmId,parentId,typeCode,node);

			string cols;
			XmlUtils.GetAttributeIgnoreCase(node,"cols",out cols);
			string rows;
			XmlUtils.GetAttributeIgnoreCase(node,"rows",out rows);
			// The initial value is the element's inner text (Base64 of UTF-8, decoded as every text
			// node is), not an attribute, and is stored as long text with no length limit.
			string val=new System.Text.UTF8Encoding().GetString(System.Convert.FromBase64String(node.InnerText));

			string sql="\r\n\t\t\t\t\t\tINSERT INTO Frm_HtmlTextAreas\r\n\t\t\t\t\t\t\t(Id,TextCols, TextRows, InputValue)\r\n\t\t\t\t\t\tVALUES (?, ?, ?, ?)\r\n\t\t\t\t\t\t\t";
			// Missing cols or rows give null columns; non-numeric values throw and roll back the
			// container row as well.
			RunCommand(sql,DbUtils.MakeGuidInParam("Id",id),
				cols==null?DbUtils.MakeInt32InParam("TextCols"):DbUtils.MakeInt32InParam("TextCols",int.Parse(cols)),
				rows==null?DbUtils.MakeInt32InParam("TextRows"):DbUtils.MakeInt32InParam("TextRows",int.Parse(rows)),
				DbUtils.MakeLongVarWCharInParam("InputValue", val)
				);

			return id;
		}

        /// <summary>
        /// The itemId argument is the text area's item id; its row is removed before the container
        /// control row.
        /// </summary>
        [AutoComplete]
		public void DropHtmlTextArea(Guid itemId)
		{
			string sql="\r\n\t\t\t\t\t\t\t\tdelete from Frm_HtmlTextAreas\r\n\t\t\t\t\t\t\t\t\twhere Id = ?\r\n\t\t\t\t\t\t\t";
			RunCommand(sql,DbUtils.MakeGuidInParam("Id",itemId));
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			controlService.DropHtmlContainerControl(itemId);
		}
	}
}
