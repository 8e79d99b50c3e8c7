/*
 * Stores an HTML container element of a form as a chain of rows that share one id.
 * HtmlControlRuleService creates the form item and the control row and returns that id, and this
 * class adds a row holding the element's inner markup. Dropping walks the same chain the other
 * way, down to the form item.
 */
namespace Kingdee.ERP.HRMS.Form {
    using System;
    using System.Data;
    using System.EnterpriseServices;
    using System.Xml;

    using Kingdee.ERP.HRMS.Common;
    using Kingdee.ERP.HRMS.Data;

    [Transaction(TransactionOption.RequiresNew)]
    public class HtmlContainerControlRuleService : BaseRule {
        [AutoComplete]
        public Guid CreateHtmlContainerControl(Guid frmId, Guid parentId, int typeCode, XmlNode node) {
            HtmlControlRuleService srv = new HtmlControlRuleService();
            Guid id = srv.CreateHtmlControl(frmId, parentId, typeCode, node);
            // InnerXml serialises every child node as markup, so nested elements are kept verbatim
            // as one text value rather than becoming separate form items.
            string html = node.InnerXml;
            string sql = @"
								INSERT INTO Frm_HtmlContainerControls
									(Id,InnerHtml)
								VALUES (?, ?)
							";
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", id)
																	 , DbUtils.MakeLongVarWCharInParam("InnerHtml", html)
																 };
            this.RunCommand(sql, ParamList);
            return id;
        }
        /// <summary>
        /// DropHtmlContainerControl
        /// </summary>
        [AutoComplete]
        public void DropHtmlContainerControl(Guid itemId) {
            // The container row goes first, then the lower layers beneath it.
            string sql = @"
								delete from Frm_HtmlContainerControls
									where Id = ?
							";
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", itemId)};
            this.RunCommand(sql, ParamList);
            HtmlControlRuleService srv = new HtmlControlRuleService();
            srv.DropHtmlControl(itemId);
        }
    }
}
