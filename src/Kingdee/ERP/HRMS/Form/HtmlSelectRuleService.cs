/*
 * Persists an HTML select from form XML as two rows sharing one Guid.
 * HtmlContainerControlRuleService creates the container row, then the select's data-binding,
 * selection and size settings go into Frm_HtmlSelects. Both methods run under a required COM+
 * transaction with AutoComplete, so any exception also rolls back the container row.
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
	/// HtmlSelectRuleService 的摘要说明。
	/// </summary>
	[Transaction(TransactionOption.Required)]
	public class HtmlSelectRuleService :BaseRule
	{
		[AutoComplete]
		public Guid CreateHtmlSelect(Guid frmId,Guid parentId,int typeCode,XmlNode node)
		{
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			// The container row is written before any attribute is read, so a later parse failure
			// is undone only by the transaction abort.
			Guid id=controlService.CreateHtmlContainerControl(frmId,parentId,typeCode,node);

			// The four data attributes stay as strings, null when absent, and go into 50-character
			// NVarChar parameters.
			string dataMember;
			XmlUtils.GetAttributeIgnoreCase(node,"DataMember",out dataMember);
			string dataSource;
			XmlUtils.GetAttributeIgnoreCase(node,"DataSource",out dataSource);
			string dataTextField;
			XmlUtils.GetAttributeIgnoreCase(node,"DataTextField",out dataTextField);
			string dataValueField;
			XmlUtils.GetAttributeIgnoreCase(node,"DataValueField",out dataValueField);
			string multiple;
			// Multiple is converted with XmlUtils.TransBool when present; when absent, it becomes
			// a null bit parameter.
			XmlUtils.GetAttributeIgnoreCase(node,"Multiple",out multiple);
			string selectedIndex;
			XmlUtils.GetAttributeIgnoreCase(node,"SelectedIndex",out selectedIndex);
			string size;
			// The size is read from the "Size" attribute, as the input text service reads it.
			XmlUtils.GetAttributeIgnoreCase(node,"Size",out size);
			
			string sql="\r\n\t\t\t\t\t\tINSERT INTO Frm_HtmlSelects\r\n\t\t\t\t\t\t\t(Id, DataMember, DataSource, DataTextField, DataValueField, \r\n\t\t\t\t\t\t\t\tMultiple, SelectedIndex,ControlSize)\r\n\t\t\t\t\t\tVALUES (?, ?, ?, ?, ?, ?, ?, ?)\r\n\t\t\t\t\t\t\t";
			// SelectedIndex and Size are parsed with int.Parse, so "2" stores 2, while "" or "two"
			// throws and aborts the transaction. The unnamed placeholders are filled in argument
			// order.
			RunCommand(sql,
				DbUtils.MakeGuidInParam("Id",id),
				DbUtils.MakeNVarCharInParam("DataMember",dataMember,50),
				DbUtils.MakeNVarCharInParam("DataSource",dataSource,50),
				DbUtils.MakeNVarCharInParam("DataTextField",dataTextField,50),
				DbUtils.MakeNVarCharInParam("DataValueField",dataValueField,50),
				multiple==null?DbUtils.MakeBitInParam("Multiple",null):DbUtils.MakeBitInParam("Multiple",XmlUtils.TransBool(multiple)),
				selectedIndex==null?DbUtils.MakeInt32InParam("SelectedIndex"):DbUtils.MakeInt32InParam("SelectedIndex",int.Parse(selectedIndex)),
				size==null?DbUtils.MakeInt32InParam("ControlSize"):DbUtils.MakeInt32InParam("ControlSize",int.Parse(size))
				);
			return id;
		}

        /// <summary>
        /// The itemId argument is the select's own item id, the same id that was returned by
        /// CreateHtmlSelect.
        /// </summary>
        [AutoComplete]
		public void DropHtmlSelect(Guid itemId)
		{
			string sql="\r\n\t\t\t\t\t\t\t\tdelete from Frm_HtmlSelects\r\n\t\t\t\t\t\t\t\t\twhere Id = ?\r\n\t\t\t\t\t\t\t";
			RunCommand(sql,DbUtils.MakeGuidInParam("Id",itemId));
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			controlService.DropHtmlContainerControl(itemId);
		}
	}
}
