/*
 * Reads one form's definition from the Frm_ tables, one query per item type, each filtered by the
 * form id alone, so all of a form's rows come back together and are matched to their items in
 * memory. GetAllItemList and GetRootItemList query nothing: they build items through
 * FormItemFactory from the item table a Form already holds, so that table must be loaded before
 * either is called.
 */
using System;
using System.Data;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
    /// <summary>
    /// Singleton that reads the whole of one form at a time: its items, and the per-type tables
    /// a Form caches so that FormItemFactory can build the items without a query each.
    /// </summary>
    public class FormFactory
    {
        /// <summary>
        /// Created on the first read of Instance and then kept; it holds no other state, so one
        /// instance serves every form.
        /// </summary>
        private static FormFactory _instance;
        public static FormFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FormFactory();
                }
                return _instance;
            }
        }

        private FormFactory()
        {
        }

        public FormItemCollection GetAllItemList(Form form)
        {
            return new FormItemCollection(form.AllItemsDataTable.Select(), form);
        }

        public FormItemCollection GetRootItemList(Form form)
        {
            // Only top-level items: the rows whose ParentId is NULL.
            return new FormItemCollection(form.AllItemsDataTable.Select("ParentId is null"), form);
        }

        /// <summary>
        /// Every item of the form in Sequence order, with the control columns (Disabled, Style,
        /// TagName, InnerHtml, InputType, InputName, InputValue) of those items that are controls.
        /// </summary>
        public DataTable GetAllItemDataTable(Guid formId)
        {
            // Left joins keep items that have no row in the control tables, with their control
            // columns NULL.
            return Select(@"SELECT d.*, c.Disabled, c.Style, c.TagName, b.InnerHtml, i.InputType, i.InputName, i.InputValue
                FROM Frm_FormItems d
                left join Frm_HtmlControls c on c.Id = d.Id
                left join Frm_HtmlContainerControls b on b.Id = d.Id
                left join Frm_HtmlInputControls i on i.Id = d.Id
                where d.FormId = ?
                order by d.Sequence", formId);
        }

        public DataTable GetAllLiteralDataTable(Guid formId)
        {
            return Select(@"SELECT a.Id, a.Text
                FROM Frm_Literals a
                inner join Frm_FormItems d on d.Id = a.Id
                where d.FormId = ?", formId);
        }

        public DataTable GetAllHtmlGenericDataTable(Guid formId)
        {
            // Unlike the item query, inner joins here return only items with a row in every joined
            // table.
            return Select(@"SELECT a.InnerHtml, c.Disabled, c.Style, c.TagName, d.*
                FROM Frm_HtmlGenericControls a
                inner join Frm_HtmlControls c on c.Id = a.Id
                inner join Frm_FormItems d on d.Id = c.Id
                where d.FormId = ?", formId);
        }

        public DataTable GetAllInputTextDataTable(Guid formId)
        {
            return Select(@"SELECT a.MaxLength, a.ControlSize, a.InputValue, b.InputType, b.InputName, c.Disabled, c.Style, c.TagName, d.*
                FROM Frm_HtmlInputTexts a
                inner join Frm_HtmlInputControls b on a.Id = b.Id
                inner join Frm_HtmlControls c on c.Id = b.Id
                inner join Frm_FormItems d on d.Id = c.Id
                where d.FormId = ?", formId);
        }

        public DataTable GetAllTextAreaDataTable(Guid formId)
        {
            return Select(@"SELECT a.TextCols, a.TextRows, a.InputValue, b.InnerHtml, c.Disabled, c.Style, c.TagName, d.*
                FROM Frm_HtmlTextAreas a
                inner join Frm_HtmlContainerControls b on a.Id = b.Id
                inner join Frm_HtmlControls c on c.Id = b.Id
                inner join Frm_FormItems d on d.Id = c.Id
                where d.FormId = ?", formId);
        }

        public DataTable GetAllFormItemAttributesDataTable(Guid formId)
        {
            // The attributes of all the form's items in one table; each row's FormItemId tells
            // which item it belongs to.
            return Select(@"SELECT a.*
                FROM Frm_FormItemAttributes a
                inner join Frm_FormItems d on d.Id = a.FormItemId
                where d.FormId = ?", formId);
        }

        private static DataTable Select(string sql, Guid formId)
        {
            DataTable dt;
            // This overload does not use the isolation argument and reads on the thread's default
            // connection, so inside DbUtils.InTransaction it sees that transaction's writes.
            // Guid.Empty is sent as NULL, and FormId = NULL matches no row, so an empty form id
            // gives an empty table.
            DbUtils.RunSelectCommand(sql, Isolation.ReadCommitted, out dt, DbUtils.MakeGuidInParam("FormId", formId));
            return dt;
        }
    }
}
