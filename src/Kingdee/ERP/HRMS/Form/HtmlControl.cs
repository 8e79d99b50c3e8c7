/*
 * Base for HTML controls stored as form items; its row constructor adds Disabled, Style and
 * TagName to the FormItem columns. GetNode turns a control into an empty XML element named by
 * TagName that carries its stored attributes. The input-value methods add, read and remove
 * per-activity values for the control.
 */
using System;
using System.Data;
using System.Xml;

namespace Kingdee.ERP.HRMS.Form
{
    public abstract class HtmlControl : FormItem
    {
        public bool Disabled;
        public string Style;
        public string TagName;
        public HtmlControl()
        {
        }

        /// <summary>
        /// C# runs the FormItem constructor before this body, and DoInit is private, so each class
        /// in the chain reads only its own columns.
        /// </summary>
        public HtmlControl(DataRow dataRow) : base(dataRow)
        {
            DoInit(dataRow);
        }
        
        private void DoInit(DataRow dataRow)
        {
            Data.DbUtils.GetValue(dataRow, ("Disabled"), out Disabled);
            Data.DbUtils.GetValue(dataRow, ("Style"), out Style);
            Data.DbUtils.GetValue(dataRow, ("TagName"), out TagName);
        }
       
        public override XmlNode GetNode(XmlDocument xmlDoc)
        {
            XmlElement xmlElm = xmlDoc.CreateElement(TagName);
            foreach (FormItemAttribute attr in this.Attributes)
            {
                xmlElm.SetAttribute(attr.Name, attr.Value);
            }
            // name is set after the attribute loop, so it replaces any stored attribute called
            // name.
            xmlElm.SetAttribute("name", Name);
            return xmlElm;
        }

        #region 输入值方法的实现

        /// <summary>
        /// AddInputValue
        /// </summary>
        public void AddInputValue(Guid activityInsId, string inputValue)
        {
            HtmlInputControlFactory.Instance.AddInputValue(this, activityInsId, inputValue);
        }
        private void AssertInputControl()
        {
            // The Get and both Remove methods call this check first and throw for a control that
            // is not an input control.
            if (!this.IsInputControl())
                throw new Exception("Just Input Control can call this method!");
        }

        /// <summary>
        /// GetInputValue
        /// </summary>
        public string GetInputValue(Guid activityInsId)
        {
            AssertInputControl();
            DataTable table;
            string inputValue;
            const string sql = @"
						SELECT * 
						FROM Frm_FormItemValues
						WHERE   FormItemId = ? and ActivityInsId = ?
				";

            // The ? placeholders are positional, so the parameters must stay in the order
            // FormItemId, then ActivityInsId, as in the WHERE clause.
            Data.DbUtils.RunSelectCommand(sql,
                Data.Isolation.RC,
                out table, 
                Data.DbUtils.MakeGuidInParam("FormItemId", this.Id),
                Data.DbUtils.MakeGuidInParam("ActivityInsId", activityInsId));
            // No stored row gives an empty string. With several rows only the first is read, in
            // whatever order the query returns them.
            if (table.Rows.Count == 0)
                inputValue = string.Empty;
            else
                Data.DbUtils.GetValue(table.Rows[0], "InputValue", out inputValue);

            return inputValue;

        }
        /// <summary>
        /// RemoveInputValue
        /// </summary>

        public void RemoveInputValue(Guid activityInsId)
        {
            AssertInputControl();
            HtmlInputControlFactory.Instance.RemoveInputValue(this, activityInsId);
        }
        /// <summary>
        /// remove all input values for this control
        /// </summary>
        public void RemoveInputValue()
        {
            AssertInputControl();
            HtmlInputControlFactory.Instance.RemoveInputValue(this);
        }
        #endregion
    }
}
