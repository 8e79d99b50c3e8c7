/*
 * Saves a checkbox input as the top of a four-layer chain. HtmlInputControlRuleService creates the
 * input row, which in turn creates the control row and form item, and all layers share the
 * returned id. This class adds only the Checked flag, and DropHtmlInputCheckBox deletes it before
 * handing the id down the same chain.
 */
namespace Kingdee.ERP.HRMS.Form {
    using System;
    using System.Data;
    using System.EnterpriseServices;
    using System.Xml;
    using Kingdee.ERP.HRMS.Common;
    using Kingdee.ERP.HRMS.Xml;
using Kingdee.ERP.HRMS.Data;

    [Transaction(TransactionOption.RequiresNew)]
    public class HtmlInputCheckBoxRuleService : BaseRule {
        [AutoComplete]
        public Guid CreateHtmlInputCheckBox(Guid frmId, Guid parentId, int typeCode, XmlNode node) {
            HtmlInputControlRuleService srv = new HtmlInputControlRuleService();
            Guid id = srv.CreateHtmlInputControl(frmId, parentId, typeCode, node);

            string chk = XmlUtils.GetAttributeIgnoreCase(node, "Checked");

            string sql = @"
					INSERT INTO Frm_HtmlInputCheckBoxes
						(Id,Checked )
					VALUES (?, ?)
				";
            // With no Checked attribute the parameter gets null instead of a bool, so a missing
            // attribute is passed differently from one that XmlUtils.TransBool reads as false.
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", id)
																	 , chk==null ? DbUtils.MakeBitInParam("Checked", null): DbUtils.MakeBitInParam("Checked", XmlUtils.TransBool(chk))
																 };
            this.RunCommand(sql, ParamList);
            return id;
        }
        /// <summary>
        /// DropHtmlInputCheckBox
        /// </summary>
        [AutoComplete]
        public void DropHtmlInputCheckBox(Guid id) {
            string sql = @"
					DELETE FROM Frm_HtmlInputCheckBoxes
						WHERE Id= ?
					";
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", id)
																 };
            this.RunCommand(sql, ParamList);
            HtmlInputControlRuleService srv = new HtmlInputControlRuleService();
            srv.DropHtmlInputControl(id);
        }
    }
}
