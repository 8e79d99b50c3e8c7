/*
 * Stores a reference item from form XML. FormItemRuleService creates a form item from only the
 * form, the type code and the parent, and Frm_ReferenceItems keeps the reference type and
 * description under that Guid. DropReferenceItem removes both rows.
 */
using System;
using System.Data;
using System.Xml;
using System.EnterpriseServices;

using Kingdee.ERP.HRMS.Common;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Xml;

namespace Kingdee.ERP.HRMS.Form
{
	/// <summary>
	/// ReferenceItemRuleService 的摘要说明。
	/// </summary>
	[Transaction(TransactionOption.Required)]
	public class ReferenceItemRuleService :BaseRule
	{
		[AutoComplete]
		public Guid CreateReferenceItem(Guid frmId,Guid parentId,int typeCode,XmlNode node)
		{
			FormItemRuleService itemService=new FormItemRuleService();
			Guid id=itemService.CreateFormItem(frmId,typeCode,parentId);
			string sql="\r\n\t\t\t\t\t\tINSERT INTO Frm_ReferenceItems\r\n\t\t\t\t\t\t\t(Id, ReferenceType, ReferenceDesc)\r\n\t\t\t\t\t\tVALUES (?, ?, ?)\r\n\t\t\t\t\t";
			// TYPE and DESCRIPTION are read with XmlUtils.GetInt32 and GetString using upper-case
			// names, not the case-insensitive reader the HTML services use. The description gets a
			// 3000-character parameter.
			RunCommand(sql,
				DbUtils.MakeGuidInParam("Id",id),
				DbUtils.MakeInt32InParam("ReferenceType",XmlUtils.GetInt32(node,"TYPE")),
				DbUtils.MakeNVarCharInParam("ReferenceDesc",XmlUtils.GetString(node,"DESCRIPTION"),3000)
				);
			return id;
		}

        /// <summary>
        /// The itemId argument is the reference item's id. The reference row is deleted before
        /// its root form item.
        /// </summary>
        [AutoComplete]
		public void DropReferenceItem(Guid itemId)
		{
			string sql="\r\n\t\t\t\t\t\tDELETE FROM Frm_ReferenceItems\r\n\t\t\t\t\t\t\tWHERE Id= ?\r\n\t\t\t\t\t\t";
			RunCommand(sql,DbUtils.MakeGuidInParam("Id",itemId));
			FormItemRuleService itemService=new FormItemRuleService();
			itemService.DropRootFormItem(itemId);
		}
	}
}
