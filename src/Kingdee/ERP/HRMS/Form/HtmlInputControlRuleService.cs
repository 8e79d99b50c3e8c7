/*
 * Holds two kinds of data for input elements. The create and drop methods keep the
 * Frm_HtmlInputControls row, the layer between HtmlControlRuleService and the checkbox, file and
 * radio services, with the element's type, value and name. The value methods keep entered values
 * in Frm_FormItemValues, one row per form item and activity instance pair. With Transaction
 * Required, calls join a caller's transaction when there is one.
 */
namespace Kingdee.ERP.HRMS.Form {
    using System;
    using System.Data;
    using System.EnterpriseServices;
    using System.Xml;

    using Kingdee.ERP.HRMS.Common;
    using Kingdee.ERP.HRMS.Xml;
    using Kingdee.ERP.HRMS.Data;

    [Transaction(TransactionOption.Required)]
    public class HtmlInputControlRuleService : BaseRule {
        [AutoComplete]
        public Guid CreateHtmlInputControl(Guid frmId, Guid parentId, int typeCode, XmlNode node) {
            HtmlControlRuleService srv = new HtmlControlRuleService();
            Guid id = srv.CreateHtmlControl(frmId, parentId, typeCode, node);
            string sql = @"
						INSERT INTO Frm_HtmlInputControls
							(Id,InputType,InputValue,InputName)
						VALUES (?, ?, ?, ?)
					";
            // The type, value and name attributes are looked up without regard to case. Type and
            // name are limited to 50 characters, while the value goes in as long text.
            this.RunCommand(sql, new IDbDataParameter[]{
														   DbUtils.MakeGuidInParam("Id", id)
														   , DbUtils.MakeNVarCharInParam("InputType", XmlUtils.GetAttributeIgnoreCase(node, "type"), 50)
														   , DbUtils.MakeLongVarWCharInParam("InputValue", XmlUtils.GetAttributeIgnoreCase(node, "value"))
														   , DbUtils.MakeNVarCharInParam("InputName", XmlUtils.GetAttributeIgnoreCase(node, "name"), 50)
													   });
            return id;
        }
        /// <summary>
        /// DropHtmlInputControl
        /// </summary>
        [AutoComplete]
        public void DropHtmlInputControl(Guid id) {
            string sql = @"
						DELETE FROM Frm_HtmlInputControls
							WHERE Id= ?
						";
            // Rows in Frm_FormItemValues are not deleted here; RemoveValue(formItemId) clears them
            // for every activity instance.
            this.RunCommand(sql, new IDbDataParameter[]{
														   DbUtils.MakeGuidInParam("Id", id)
													   });
            HtmlControlRuleService srv = new HtmlControlRuleService();
            srv.DropHtmlControl(id);
        }

        /// <summary>
        /// UpdateHtmlInputControlValue
        /// </summary>
        [AutoComplete]
        public void UpdateValue(Guid formItemId, Guid activityInsId, string inputValue) {
            string sql = @"
							UPDATE Frm_FormItemValues
							SET InputValue = ?
							Where FormItemId = ?  and  ActivityInsId = ?

						";
            // Changes a row only when the item and activity instance pair already exists; a new
            // pair needs AddValue.
            this.RunCommand(sql, new IDbDataParameter[]{
														   DbUtils.MakeLongVarWCharInParam("InputValue", inputValue)
														   , DbUtils.MakeGuidInParam("FormItemId", formItemId)
														   , DbUtils.MakeGuidInParam("ActivityInsId", activityInsId)
													   });
        }

        /// <summary>
        /// Adds one value row. Nothing here checks whether the pair already has a row, so callers
        /// that may have stored one use UpdateValue instead.
        /// </summary>
        [AutoComplete]
        public void AddValue(Guid formItemId, Guid activityInsId, string inputValue) {
            string sql = @"
						INSERT INTO Frm_FormItemValues
							(FormItemId, ActivityInsId, InputValue)
						VALUES (?,?,?)
						";
            this.RunCommand(sql, new IDbDataParameter[]{
														   DbUtils.MakeGuidInParam("FormItemId", formItemId)
														   , DbUtils.MakeGuidInParam("ActivityInsId", activityInsId)
														   , DbUtils.MakeLongVarWCharInParam("InputValue", inputValue)
													   });
        }

        /// <summary>
        /// RemoveValue
        /// </summary>
        [AutoComplete]
        public void RemoveValue(Guid formItemId) {
            string sql = @"
						DELETE FROM Frm_FormItemValues
							WHERE FormItemId= ?
						";
            // Deletes the item's values for every activity instance; the overload below deletes
            // only the row for one instance.
            this.RunCommand(sql, new IDbDataParameter[]{
														   DbUtils.MakeGuidInParam("FormItemId", formItemId)
													   });
        }

        /// <summary>
        /// RemoveValue
        /// </summary>
        [AutoComplete]
        public void RemoveValue(Guid formItemId, Guid activityInsId) {
            string sql = @"
						DELETE FROM Frm_FormItemValues
							WHERE FormItemId= ?	and ActivityInsId =?
						";
            this.RunCommand(sql, new IDbDataParameter[]{
														   DbUtils.MakeGuidInParam("FormItemId", formItemId)
														   , DbUtils.MakeGuidInParam("ActivityInsId", activityInsId)
													   });
        }
    }
}
