namespace Kingdee.ERP.HRMS.Form {
    #region using

    using System;
    using System.Data;
    using System.EnterpriseServices;
    using System.Xml;
    using Kingdee.ERP.HRMS.Common;
    using Kingdee.ERP.HRMS.Data;
    using Kingdee.ERP.HRMS.Xml;
#endregion using

    /// <summary>
    /// CreateForm(XmlDocument) and DropForm each run in one transaction (DbUtils.InTransaction),
    /// which joins the caller's transaction if there is one.
    /// </summary>
    [Transaction(TransactionOption.RequiresNew)]
    public class FormRuleService : BaseRule {

        /// <summary>
        ///CreateForm
        ///</summary>
        /// <param name="xmlDoc">The form XML object.</param>
        /// <returns><c>formId</c>: the form id.</returns>
        [AutoComplete]
        public Guid CreateForm(System.Xml.XmlDocument xmlDoc) {
            return DbUtils.InTransaction(() => CreateFormRows(xmlDoc));
        }

        private Guid CreateFormRows(System.Xml.XmlDocument xmlDoc) {
            // The header must be stored first because every body item is written with the id it
            // returns.
            Guid formId;
            System.Xml.XmlNode headerNode = xmlDoc.SelectSingleNode("/FORM/HEADER");
            formId = this.CreateFormInternal(headerNode);
            // If the document has no HTMLCODE element, bodyNode is null and CreateFormBody fails
            // after the header row has been written.
            System.Xml.XmlNode bodyNode = xmlDoc.SelectSingleNode("/FORM/HTMLCODE");
            CreateFormBody(formId, bodyNode);
            return formId;
        }

        /// <summary>
        ///CreateForm
        ///</summary>
        /// <param name="formId">Not used; a new id is generated.</param>
        /// <param name="name">The form name.</param>
        /// <param name="description">The form description.</param>
        /// <param name="layout">The form layout.</param>
        /// <returns>The id of the new form.</returns>
        [AutoComplete]
        public Guid CreateForm(Guid formId, string name, string description, string layout) {
            // The formId argument is ignored; a fresh Guid is always generated and returned.
            string sql = @"
								INSERT INTO Frm_Forms
									(Id ,Name,Layout,Description )
								VALUES (?, ?, ?, ?)
							";
            Guid id = Guid.NewGuid();
            // Name is sent at most 50 characters, Layout 2000 and Description 500, matching the
            // sizes given to the parameters.
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", id)
																	 , DbUtils.MakeNVarCharInParam("Name", name, 50)
																	 , DbUtils.MakeNVarCharInParam("Layout", layout, 2000)
																	 , DbUtils.MakeNVarCharInParam("Description", description, 500)
																 };
            this.RunCommand(sql, ParamList);
            return id;
        }

        /// <summary>
        /// DropRootForm
        /// </summary>
        [AutoComplete]
        public void DropRootForm(Guid formId) {
            // Deletes only the Frm_Forms row; the items must be removed before this, as DropForm
            // does.
            string sql = @"
								delete from Frm_Forms
									where Id = ?
							";
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", formId)};
            this.RunCommand(sql, ParamList);

        }

        /// <summary>
        /// DropForm
        /// </summary>
        /// <param name="formId"></param>
        [AutoComplete]
        public void DropForm(Guid formId) {
            DbUtils.InTransaction(() => DropFormRows(formId));
        }

        private void DropFormRows(Guid formId) {
            // Only top-level items (ParentId null) are listed here, so DropFormItem is relied on
            // to remove each item's children.
            DbInfo dbInfo = new DbInfo();
            string sql = @"
					SELECT ID FROM Frm_FormItems
							WHERE ParentId is null and FormId = ?
					";
            DataTable rootItems;
            dbInfo.RunSelectCommand(sql, out rootItems, new IDbDataParameter[] { DbUtils.MakeGuidInParam("FormId", formId) });
            FormItemRuleService itemRule = new FormItemRuleService();
            // A form with no items skips the loop and only the form row is deleted.
            foreach (DataRow row in rootItems.Rows) {
                itemRule.DropFormItem(DbUtils.GetGuidValue(row[0]));
            }
            // drop form
            DropRootForm(formId);
        }

        /// <summary>
        /// create a form from conf file
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        [AutoComplete]
        private Guid CreateFormInternal(XmlNode node) {
            // A document without a /FORM/HEADER element ends here, before anything is stored.
            if (node == null)
                throw new ArgumentNullException("node");
            string name;
            XmlUtils.GetValueIgnoreCase(node, "Name", out name);
            string layout;
            XmlUtils.GetValueIgnoreCase(node, "Layout", out layout);
            string description;
            XmlUtils.GetValueIgnoreCase(node, "Description", out description);
            // The Guid passed here is discarded by CreateForm, which makes its own id.
            return this.CreateForm(Guid.NewGuid(), name, description, layout);
        }

        /// <summary>
        /// create a form's body according its configge file
        /// </summary>
        /// <param name="frmId"></param>
        /// <param name="xmlNode"></param>
        [AutoComplete]
        private void CreateFormBody(Guid frmId, XmlNode xmlNode) {
            FormItemRuleService srv = new FormItemRuleService();
            // Each child node, including text and comment nodes, is passed on with Guid.Empty as
            // parent, marking it as a top-level item.
            foreach (XmlNode htmlNode in xmlNode.ChildNodes) {
                srv.CreateFormItem(frmId, Guid.Empty, htmlNode);
            }
        }
    }
}
