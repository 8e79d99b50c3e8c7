/*
 * Stores an HTML element whose content is kept as text, layered on HtmlControlRuleService. The
 * control chain supplies the id, then one Frm_HtmlGenericControls row adds the inner HTML under
 * that id. DropHtmlGenericControl removes that row and hands the id down, so the control row and
 * form item go too.
 */
namespace Kingdee.ERP.HRMS.Form {
    using System;
    using System.Data;
    using System.EnterpriseServices;
    using System.Xml;
    using Kingdee.ERP.HRMS.Common;
    using Kingdee.ERP.HRMS.Data;
    using Kingdee.ERP.HRMS.Xml;

    [Transaction(TransactionOption.RequiresNew)]
    public class HtmlGenericControlRuleService : BaseRule {
        [AutoComplete]
        public Guid CreateHtmlGenericControl(Guid frmId, Guid parentId, int typeCode, XmlNode node) {
            HtmlControlRuleService srv = new HtmlControlRuleService();
            Guid id = srv.CreateHtmlControl(frmId, parentId, typeCode, node);
            string innerHtml;
            // The text comes from XmlUtils.GetValue under the name "innerhtml", not from the
            // node's InnerXml as in the container service, so what is stored depends on that
            // lookup rather than on the node's child markup.
            XmlUtils.GetValue(node, "innerhtml", out innerHtml);
            string sql = @"
								INSERT INTO Frm_HtmlGenericControls
									(Id,InnerHtml)
								VALUES (?, ?)
							";
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", id)
																	 , DbUtils.MakeLongVarWCharInParam("InnerHtml", innerHtml)
																 };
            this.RunCommand(sql, ParamList);
            return id;
        }
        /// <summary>
        /// DropHtmlGenericControl
        /// </summary>
        [AutoComplete]
        public void DropHtmlGenericControl(Guid itemId) {
            // The generic row is deleted before the base layers.
            string sql = @"
								delete from Frm_HtmlGenericControls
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
