/*
 * Stores a literal form item. FormItemRuleService creates the base form item from the given type,
 * parent, sequence, name, layout and description, and Frm_Literals holds the text under the
 * returned Guid. DropLiteral deletes both rows.
 */
using System;

using System.EnterpriseServices;
using Kingdee.ERP.HRMS.Common;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	/// <summary>
	/// LiteralRuleService 的摘要说明。
	/// </summary>
	[Transaction(TransactionOption.Required)]
	public class LiteralRuleService : BaseRule
	{
		[AutoComplete]
		public Guid CreateLiteral(Guid frmId,int itemType,Guid parentId,int sequence,string name,string layout,string desc,string text)
		{
			FormItemRuleService itemService=new FormItemRuleService();
			Guid id = itemService.CreateFormItem(frmId,itemType,parentId,sequence,name,layout,desc);
			string sql="\r\n\t\t\t\t\t\t\t\tINSERT INTO Frm_Literals\r\n\t\t\t\t\t\t\t\t\t(Id ,Text )\r\n\t\t\t\t\t\t\t\tVALUES (?, ?)\r\n\t\t\t\t\t\t\t";
			// The text is bound as long wide-character text, not with the 50-character NVarChar
			// size used for the HTML attributes.
			RunCommand(sql,
				DbUtils.MakeGuidInParam("Id",id),
				DbUtils.MakeLongVarWCharInParam("Text", text)
				);
			return id;
		}

        [AutoComplete]
		public void DropLiteral(Guid literalId)
		{
			// The literal row goes first, then the form item row created by CreateLiteral.
			string sql="\r\n\t\t\t\t\t\tDELETE FROM Frm_Literals\r\n\t\t\t\t\t\t\tWHERE Id= ?\r\n\t\t\t\t\t\t";
			RunCommand(sql,DbUtils.MakeGuidInParam("Id",literalId));
			new FormItemRuleService().DropRootFormItem(literalId);
		}
	}
}
