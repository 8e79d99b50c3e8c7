/*
 * Keeps the row shared by every HTML control kind (tag name, style and disabled flag), keyed by
 * the id of a form item that FormItemRuleService creates first. The more specific services call
 * CreateHtmlControl before adding their own row and DropHtmlControl after deleting it. With
 * Transaction Required it runs inside a caller's transaction when there is one.
 */
namespace Kingdee.ERP.HRMS.Form {
    using System.Data;
    using System.EnterpriseServices;
    using Kingdee.ERP.HRMS.Common;
    using Kingdee.ERP.HRMS.Xml;
    using System;
    using System.Xml;
using Kingdee.ERP.HRMS.Data;

    [Transaction(TransactionOption.Required)]
    public class HtmlControlRuleService : BaseRule {
        [AutoComplete]
        public Guid CreateHtmlControl(Guid frmId, Guid parentId, int typeCode, XmlNode node) {
            FormItemRuleService srv = new FormItemRuleService();
            Guid id = srv.CreateFormItem(frmId, typeCode, parentId);
            // A control is disabled when it has a disabled attribute whose value is not "false".
            bool isDisabled = false;
            // node must be an element, because XmlNode.Attributes is null for text or comment
            // nodes and the loop would then throw. The name test ignores case, the first match
            // ends the loop, and with no such attribute the flag stays false.
            foreach (XmlAttribute attribute in node.Attributes) {
                if (attribute.Name.ToLower() == "disabled") {
                    isDisabled = XmlUtils.TransBool(attribute.Value);
                    break;
                }
            }
            string sql = @"
						INSERT INTO Frm_HtmlControls
							(Id,Disabled,Style,TagName  )
						VALUES (?, ?, ?, ?)
					";
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", id)
																	 , DbUtils.MakeBitInParam("Disabled", isDisabled)
																	 , DbUtils.MakeNVarCharInParam("Style", XmlUtils.GetString(node,"style"), 500)
																	 , DbUtils.MakeNVarCharInParam("TagName", node.Name, 50)
																 };
            this.RunCommand(sql, ParamList);
            return id;
        }

        /// <summary>
        /// DropHtmlControl
        /// </summary>
        [AutoComplete]
        public void DropHtmlControl(Guid itemId) {
            string sql = @"
						DELETE FROM Frm_HtmlControls
							WHERE Id= ?
						";
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeGuidInParam("Id", itemId)
																 };
            this.RunCommand(sql, ParamList);
            FormItemRuleService srv = new FormItemRuleService();
            // The form item goes last, after the control row that uses its id.
            srv.DropRootFormItem(itemId);
        }

        [AutoComplete]
        public void SetHtmlControlTagDisabled(Guid itemId, object value) {
            bool isDisabled;
            string sql = @"
						UPDATE Frm_HtmlControls
							SET Disabled = ?
								WHERE (Id = ?)
					";
            // A null value means disabled. Any other value is unboxed, so it must be a boxed bool:
            // a string "true" or an int 1 throws InvalidCastException.
            if (value == null) {
                isDisabled = true;
            }
            else {
                isDisabled = (bool)value;
            }
            IDbDataParameter[] ParamList = new IDbDataParameter[]{
																	 DbUtils.MakeBitInParam("Disabled", isDisabled)
																	 , DbUtils.MakeGuidInParam("Id", itemId)
																 };
            this.RunCommand(sql, ParamList);
        }
    }
}
