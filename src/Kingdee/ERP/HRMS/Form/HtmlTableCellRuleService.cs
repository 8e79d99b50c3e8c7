/*
 * Persists an HTML table cell from form XML. A container control row comes first through
 * HtmlContainerControlRuleService, then Frm_HtmlTableCells stores the cell's layout attributes
 * under the returned Guid. The methods run in a required COM+ transaction that AutoComplete
 * commits on return or aborts on an exception.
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
	/// HtmlTableCellRuleService 的摘要说明。
	/// </summary>
	[Transaction(TransactionOption.Required)]
	public class HtmlTableCellRuleService :BaseRule
	{
		[AutoComplete]
		public Guid CreateHtmlTableCell(Guid frmId,Guid parentId,int typeCode,XmlNode node)
		{
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			Guid id=controlService.CreateHtmlContainerControl(frmId,parentId,typeCode,node);

			// All nine attributes are read ignoring case, and each is null when absent.
			string align;
			XmlUtils.GetAttributeIgnoreCase(node,"align",out align);
			string bgColor;
			XmlUtils.GetAttributeIgnoreCase(node,"bgColor",out bgColor);
			string borderColor;
			XmlUtils.GetAttributeIgnoreCase(node,"borderColor",out borderColor);
			// Height and width stay as text, so values such as "100%" or "20px" are kept as
			// written and passed in 50-character parameters.
			string height;
			XmlUtils.GetAttributeIgnoreCase(node,"height",out height);
			string vAlign;
			XmlUtils.GetAttributeIgnoreCase(node,"vAlign",out vAlign);
			string width;
			XmlUtils.GetAttributeIgnoreCase(node,"width",out width);
			// Only colSpan and rowSpan are numeric. colSpan="2" is parsed to 2, while a
			// non-integer throws FormatException and aborts the transaction.
			string colSpan;
			XmlUtils.GetAttributeIgnoreCase(node,"colSpan",out colSpan);
			string rowSpan;
			XmlUtils.GetAttributeIgnoreCase(node,"rowSpan",out rowSpan);
			string noWrap;
			XmlUtils.GetAttributeIgnoreCase(node,"noWrap",out noWrap);
			
			// The column order here, not the order the attributes are read, fixes the parameter
			// order below, because the placeholders are unnamed.
			string sql="\r\n\t\t\t\t\t\t\t\tINSERT INTO Frm_HtmlTableCells\r\n\t\t\t\t\t\t\t\t\t(Id,Align,BgColor,BorderColor,ColSpan,\r\n\t\t\t\t\t\t\t\t\tHeight,NoWrap,RowSpan,VAlign,Width )\r\n\t\t\t\t\t\t\t\tVALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)\r\n\t\t\t\t\t\t\t";
			// noWrap goes through XmlUtils.TransBool when present and is a null bit parameter
			// otherwise.
			RunCommand(sql,
				DbUtils.MakeGuidInParam("Id",id),
				DbUtils.MakeNVarCharInParam("Align",align,50),
				DbUtils.MakeNVarCharInParam("BgColor",bgColor,50),
				DbUtils.MakeNVarCharInParam("BorderColor",borderColor,50),
				colSpan==null?DbUtils.MakeInt32InParam("Colspan"):DbUtils.MakeInt32InParam("Colspan",int.Parse(colSpan)),
				DbUtils.MakeNVarCharInParam("Height",height,50),
				noWrap==null?DbUtils.MakeBitInParam("Nowarp",null):DbUtils.MakeBitInParam("Nowarp",XmlUtils.TransBool(noWrap)),
				rowSpan==null?DbUtils.MakeInt32InParam("Rolspan"):DbUtils.MakeInt32InParam("Rolspan",int.Parse(rowSpan)),
				DbUtils.MakeNVarCharInParam("VAlign",vAlign,50),
				DbUtils.MakeNVarCharInParam("Width",width,50)
				);
			return id;
		}

        /// <summary>
        /// The itemId argument is the cell's item id; the cell row is deleted before its container
        /// control row.
        /// </summary>
        [AutoComplete]
		public void DropHtmlTableCell(Guid itemId)
		{
			string sql="\r\n\t\t\t\t\t\t\t\tdelete from Frm_HtmlTableCells\r\n\t\t\t\t\t\t\t\t\twhere Id = ?\r\n\t\t\t\t\t\t\t";
			RunCommand(sql,DbUtils.MakeGuidInParam("Id",itemId));
			HtmlContainerControlRuleService controlService=new HtmlContainerControlRuleService();
			controlService.DropHtmlContainerControl(itemId);
		}
	}
}
