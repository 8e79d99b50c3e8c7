/*
 * Persists an HTML table row from form XML. HtmlContainerControlRuleService creates a container
 * control row, and a Frm_HtmlTableRows row with the same Guid holds the row's alignment, colours
 * and height. DropHtmlTableRow removes the two rows in reverse order. Both methods run under a
 * required COM+ transaction that AutoComplete completes.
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
	/// HtmlTableRowRuleService 的摘要说明。
	/// </summary>
	[Transaction(TransactionOption.Required)]
	public class HtmlTableRowRuleService :BaseRule
	{
		[AutoComplete]
		public Guid CreateHtmlTableRow(Guid frmId,Guid parentId,int typeCode,XmlNode node)
		{
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			Guid id=controlService.CreateHtmlContainerControl(frmId,parentId,typeCode,node);

			// No attribute here is parsed as a number, so unlike the cell and table services no
			// int.Parse failure can arise. Absent attributes pass null.
			string align;
			XmlUtils.GetAttributeIgnoreCase(node,"align",out align);
			string bgColor;
			XmlUtils.GetAttributeIgnoreCase(node,"bgColor",out bgColor);
			string borderColor;
			XmlUtils.GetAttributeIgnoreCase(node,"borderColor",out borderColor);
			string height;
			XmlUtils.GetAttributeIgnoreCase(node,"height",out height);
			string vAlign;
			XmlUtils.GetAttributeIgnoreCase(node,"vAlign",out vAlign);
			
			string sql="\r\n\t\t\t\t\t\t\t\tINSERT INTO Frm_HtmlTableRows\r\n\t\t\t\t\t\t\t\t\t(Id,Align,BgColor,BorderColor,Height,VAlign )\r\n\t\t\t\t\t\t\t\tVALUES (?, ?, ?, ?, ?, ?)\r\n\t\t\t\t\t\t\t";
			// The unnamed placeholders take these six parameters in column-list order, and each
			// string is passed with a 50-character size.
			RunCommand(sql,
				DbUtils.MakeGuidInParam("Id",id),
				DbUtils.MakeNVarCharInParam("Align",align,50),
				DbUtils.MakeNVarCharInParam("BgColor",bgColor,50),
				DbUtils.MakeNVarCharInParam("BorderColor",borderColor,50),
				DbUtils.MakeNVarCharInParam("Height",height,50),
				DbUtils.MakeNVarCharInParam("VAlign",vAlign,50)
				);
			return id;
		}

        /// <summary>
        /// The itemId argument is the row's item id; the derived row is removed before the
        /// container control row.
        /// </summary>
        [AutoComplete]
		public void DropHtmlTableRow(Guid itemId)
		{
			string sql="\r\n\t\t\t\t\t\t\t\tdelete from Frm_HtmlTableRows\r\n\t\t\t\t\t\t\t\t\twhere Id = ?\r\n\t\t\t\t\t\t\t";
			RunCommand(sql,DbUtils.MakeGuidInParam("Id",itemId));
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			controlService.DropHtmlContainerControl(itemId);
		}
	}
}
