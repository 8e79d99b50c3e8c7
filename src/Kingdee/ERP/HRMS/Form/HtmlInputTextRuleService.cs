/*
 * Persists an HTML text input from a form's XML description. HtmlInputControlRuleService first
 * creates the shared input-control row, and its Guid then keys a row in Frm_HtmlInputTexts that
 * holds the length, size and value. Deleting runs in the opposite order. Each public method joins
 * or starts a COM+ transaction, which AutoComplete commits on a normal return and aborts on an
 * exception.
 */
using System;
using System.EnterpriseServices;
using System.Xml;

using Kingdee.ERP.HRMS.Common;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Xml;

namespace Kingdee.ERP.HRMS.Form
{
	/// <summary>
	/// HtmlInputTextRuleService 的摘要说明。
	/// </summary>
	[Transaction(TransactionOption.Required)]
	public class HtmlInputTextRuleService :BaseRule
	{
		[AutoComplete]
		public Guid CreateHtmlInputText(Guid frmId,Guid parentId,int typeCode,XmlNode node)
		{
			HtmlInputControlRuleService controlService=new HtmlInputControlRuleService();

			string size;
			// Attributes are matched ignoring case. An absent attribute leaves null, which later
			// selects the parameter overload that takes no value.
			XmlUtils.GetAttributeIgnoreCase(node,"Size",out size);
			string maxLength;
			XmlUtils.GetAttributeIgnoreCase(node,"MaxLength",out maxLength);
			
			Guid id=controlService.CreateHtmlInputControl(frmId,parentId,typeCode,node);
			
			string sql="\r\n\t\t\t\t\tINSERT INTO Frm_HtmlInputTexts\r\n\t\t\t\t\t\t(Id,MaxLength,ControlSize,InputValue )\r\n\t\t\t\t\tVALUES (?, ?, ?, ?)\r\n\t\t\t\t";
			// The "?" placeholders are unnamed, so the parameters must stay in column-list order.
			// int.Parse throws on text such as "10px", which aborts the whole transaction.
			RunCommand(sql,
				DbUtils.MakeGuidInParam("Id",id),
				maxLength==null?DbUtils.MakeInt32InParam("MaxLength"):DbUtils.MakeInt32InParam("MaxLength",int.Parse(maxLength)),
				size==null?DbUtils.MakeInt32InParam("ControlSize"):DbUtils.MakeInt32InParam("ControlSize",int.Parse(size)),
				DbUtils.MakeNVarCharInParam("InputValue",XmlUtils.GetAttributeIgnoreCase(node,"value"),50)
				);
			return id;
		}

        [AutoComplete]
		public void DropHtmlInputText(Guid id)
		{
			string sql="\r\n\t\t\t\t\tDELETE FROM Frm_HtmlInputTexts\r\n\t\t\t\t\t\tWHERE Id= ?\r\n\t\t\t\t\t";
			RunCommand(sql,DbUtils.MakeGuidInParam("Id",id));
			HtmlInputControlRuleService controlService=new HtmlInputControlRuleService();
			// The text row is removed before the base control row that shares its id, mirroring
			// the creation order.
			controlService.DropHtmlInputControl(id);
		}
	}
}
