/*
 * Saves an img element of a form. The HtmlControlRuleService chain creates the form item and
 * control row and returns the shared id, then the image attributes go into one Frm_HtmlImages row
 * under that id. Attribute names are matched without regard to case. Dropping deletes the image
 * row, then hands the id to DropHtmlControl.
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
    public class HtmlImageRuleService : BaseRule {

        /// <summary>
        /// CreateHtmlImage
        /// </summary>
        /// <param name="frmId"></param>
        [AutoComplete]
        public Guid CreateHtmlImage(Guid frmId, Guid parentId, int typeCode, XmlNode node) {
            HtmlControlRuleService srv = new HtmlControlRuleService();
            Guid id = srv.CreateHtmlControl(frmId, parentId, typeCode, node);

            string align;
            string alt;
            string border;
            string height;
            string src;
            string width;
            XmlUtils.GetAttributeIgnoreCase(node, "Align", out align);
            XmlUtils.GetAttributeIgnoreCase(node, "Alt", out alt);
            XmlUtils.GetAttributeIgnoreCase(node, "Border", out border);
            XmlUtils.GetAttributeIgnoreCase(node, "Height", out height);
            XmlUtils.GetAttributeIgnoreCase(node, "Src", out src);
            XmlUtils.GetAttributeIgnoreCase(node, "Width", out width);

            string sql = @"
					INSERT INTO Frm_HtmlImages
						(Id,Align,Alt,Border,Height,Src,Width )
					VALUES (?, ?, ?, ?, ?, ?, ?)
				";
            // Only Border is parsed. A null border uses the one-argument Int32 parameter;
            // otherwise int.Parse must succeed, so border="2" stores 2 while "2px" or "" throws
            // FormatException before the insert runs, and AutoComplete then votes to abort. Height
            // and Width stay text, so "100%" is kept as written. Src takes 500 characters, the
            // others 50.
            IDbDataParameter[] ParamList = new IDbDataParameter[]
												{
													DbUtils.MakeGuidInParam("Id", id)
													, DbUtils.MakeNVarCharInParam("Align",  align, 50)
													, DbUtils.MakeNVarCharInParam("Alt",  alt , 50)
													, border==null ? DbUtils.MakeInt32InParam("Border"): DbUtils.MakeInt32InParam("Border",  int.Parse(border))
													, DbUtils.MakeNVarCharInParam("Height",  height , 50)
													, DbUtils.MakeNVarCharInParam("Src",  src , 500)
													, DbUtils.MakeNVarCharInParam("Width",  width , 50)
												};
            this.RunCommand(sql, ParamList);
            return id;
        }
        /// <summary>
        /// DropHtmlImage
        /// </summary>
        [AutoComplete]
        public void DropHtmlImage(Guid id) {
            string sql = @"
					DELETE FROM Frm_HtmlImages
						WHERE Id= ?
					";
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", id)
																 };
            this.RunCommand(sql, ParamList);
            HtmlControlRuleService srv = new HtmlControlRuleService();
            srv.DropHtmlControl(id);
        }
    }
}
