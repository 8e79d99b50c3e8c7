/*
 * Persists an HTML table from form XML. HtmlContainerControlRuleService creates the container row,
 * and Frm_HtmlTables stores the table's alignment, colours, border, spacing and size under the
 * same Guid. CreateHtmlTable returns that Guid for use by DropHtmlTable. Each call joins or opens
 * a COM+ transaction that AutoComplete ends.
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
	/// HtmlTableRuleService 的摘要说明。
	/// </summary>
	[Transaction(TransactionOption.Required)]
	public class HtmlTableRuleService :BaseRule
	{
		[AutoComplete]
		public Guid CreateHtmlTable(Guid frmId,Guid parentId,int typeCode,XmlNode node)
		{
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			Guid id=controlService.CreateHtmlContainerControl(frmId,parentId,typeCode,node);
			// Attributes are read ignoring case and are null when absent.
			string align;
			XmlUtils.GetAttributeIgnoreCase(node,"align",out align);
			string bgColor;
			XmlUtils.GetAttributeIgnoreCase(node,"bgColor",out bgColor);
			string borderColor;
			XmlUtils.GetAttributeIgnoreCase(node,"borderColor",out borderColor);
			string height;
			XmlUtils.GetAttributeIgnoreCase(node,"height",out height);
			string border;
			string width;
			// Border is kept as text alongside height and width, so "1" or "1px" is stored
			// unchanged in a 50-character parameter.
			XmlUtils.GetAttributeIgnoreCase(node,"border",out border);
			XmlUtils.GetAttributeIgnoreCase(node,"width",out width);
			// CellPadding and cellSpacing are the only integers. cellPadding="4" stores 4, an
			// absent one uses the overload with no value, and non-numeric text throws and aborts
			// the transaction.
			string cellPadding;
			XmlUtils.GetAttributeIgnoreCase(node,"cellPadding",out cellPadding);
			string cellSpacing;
			XmlUtils.GetAttributeIgnoreCase(node,"cellSpacing",out cellSpacing);
			
			// The read order above differs from this column list. Because the placeholders are
			// unnamed, the argument order below (Border after BgColor) is the one that counts.
			string sql="\r\n\t\t\t\t\t\t\t\tINSERT INTO Frm_HtmlTables\r\n\t\t\t\t\t\t\t\t\t(Id,Align,BgColor,Border,BorderColor,\r\n\t\t\t\t\t\t\t\t\tCellPadding,CellSpacing,Height,Width  )\r\n\t\t\t\t\t\t\t\tVALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)\r\n\t\t\t\t\t\t\t";
			RunCommand(sql,
				DbUtils.MakeGuidInParam("Id",id),
				DbUtils.MakeNVarCharInParam("Align",align,50),
				DbUtils.MakeNVarCharInParam("BgColor",bgColor,50),
				DbUtils.MakeNVarCharInParam("Border",border,50),
				DbUtils.MakeNVarCharInParam("BorderColor",borderColor,50),
				cellPadding==null?DbUtils.MakeInt32InParam("CellPadding"):DbUtils.MakeInt32InParam("CellPadding",int.Parse(cellPadding)),
				cellSpacing==null?DbUtils.MakeInt32InParam("CellSpacing"):DbUtils.MakeInt32InParam("CellSpacing",int.Parse(cellSpacing)),
				DbUtils.MakeNVarCharInParam("Height",height,50),
				DbUtils.MakeNVarCharInParam("Width",width,50)
				);
			return id;
		}

        /// <summary>
        /// The itemId argument is the table's item id; the table row is deleted before its
        /// container control row.
        /// </summary>
        [AutoComplete]
		public void DropHtmlTable(Guid itemId)
		{
			string sql="\r\n\t\t\t\t\t\t\t\tdelete from Frm_HtmlTables\r\n\t\t\t\t\t\t\t\t\twhere Id = ?\r\n\t\t\t\t\t\t\t";
			RunCommand(sql,DbUtils.MakeGuidInParam("Id",itemId));
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			controlService.DropHtmlContainerControl(itemId);
		}
	}
}
