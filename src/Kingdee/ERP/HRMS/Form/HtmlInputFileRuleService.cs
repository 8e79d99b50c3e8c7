/*
 * Saves a file input. HtmlInputControlRuleService builds the input, control and form item layers
 * and returns their shared id, and this class adds a Frm_HtmlInputFiles row with the size limits
 * and accepted types. DropHtmlInputFile removes that row first, then passes the id down the chain.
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
    public class HtmlInputFileRuleService : BaseRule {
        [AutoComplete]
        public Guid CreateHtmlInputFile(Guid frmId, Guid parentId, int typeCode, XmlNode node) {
            HtmlInputControlRuleService srv = new HtmlInputControlRuleService();
            Guid id = srv.CreateHtmlInputControl(frmId, parentId, typeCode, node);

            string accept;
            string maxlength;
            string size;

            XmlUtils.GetAttributeIgnoreCase(node, "maxlength", out maxlength);
            XmlUtils.GetAttributeIgnoreCase(node, "size", out size);
            XmlUtils.GetAttributeIgnoreCase(node, "accept", out accept);

            string sql = @"
					INSERT INTO Frm_HtmlInputFiles
						(Id,MaxLength,ControlSize,Accept)
					VALUES (?, ?, ?, ?)
				";

            // maxlength and size are parsed with int.Parse only when present: maxlength="255"
            // stores 255, while an empty or non-numeric value throws FormatException before the
            // insert, and AutoComplete then votes to abort. The HTML size attribute goes into the
            // ControlSize column, and Accept is limited to 50 characters.
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", id)
																	 , maxlength==null ? DbUtils.MakeInt32InParam("MaxLength"): DbUtils.MakeInt32InParam("MaxLength", int.Parse(maxlength))
																	 , size==null ? DbUtils.MakeInt32InParam("ControlSize"): DbUtils.MakeInt32InParam("ControlSize", int.Parse(size))
																	 , DbUtils.MakeNVarCharInParam("Accept", accept, 50)
																 };
            this.RunCommand(sql, ParamList);
            return id;
        }
        /// <summary>
        /// DropHtmlInputFile
        /// </summary>
        [AutoComplete]
        public void DropHtmlInputFile(Guid id) {
            string sql = @"
					DELETE FROM Frm_HtmlInputFiles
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
