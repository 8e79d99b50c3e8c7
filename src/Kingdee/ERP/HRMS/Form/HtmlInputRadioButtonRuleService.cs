/*
 * Saves a radio button on top of the input chain. HtmlInputControlRuleService creates the input,
 * control and form item rows and returns the shared id, and this class adds a
 * Frm_HtmlInputRadioButtons row. Dropping deletes that row, then the rest of the chain through
 * DropHtmlInputControl.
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
    public class HtmlInputRadioButtonRuleService : BaseRule {
        [AutoComplete]
        public Guid CreateHtmlInputRadioButton(Guid frmId, Guid parentId, int typeCode, XmlNode node) {
            HtmlInputControlRuleService srv = new HtmlInputControlRuleService();
            Guid id = srv.CreateHtmlInputControl(frmId, parentId, typeCode, node);

            string chk = XmlUtils.GetAttributeIgnoreCase(node, "Checked");

            string sql = @"
					INSERT INTO Frm_HtmlInputRadioButtons
						(Id,Checked,InputValue)
					VALUES (?, ?, ?)
				";
            // Checked gets null when the attribute is missing and XmlUtils.TransBool's result
            // otherwise. The value attribute is already saved by the input layer as long text;
            // here it is sent again as a 50-character parameter.
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", id)
																	 , chk==null ? DbUtils.MakeBitInParam("Checked", null): DbUtils.MakeBitInParam("Checked", XmlUtils.TransBool(chk))
																	 , DbUtils.MakeNVarCharInParam("InputValue", XmlUtils.GetAttributeIgnoreCase(node, "value"), 50)
																 };
            this.RunCommand(sql, ParamList);
            return id;
        }
        /// <summary>
        /// DropHtmlInputRadioButton
        /// </summary>
        [AutoComplete]
        public void DropHtmlInputRadioButton(Guid id) {
            string sql = @"
					DELETE FROM Frm_HtmlInputRadioButtons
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
