/*
 * Turns rows of Frm_FormItems into typed form item objects, and reads or writes their attributes
 * and per-activity permissions. The row-based GetFormItem reads the Type_ code and picks the
 * concrete class to build. For several control types it builds that class from a row carrying both
 * the base columns and the control's own columns, taken either from a table preloaded on the
 * owning form or, when no form is given, from a joined query. The lookups by id or by name fetch
 * the base row and pass it to the row-based overload without a form, so they share that dispatch.
 * Attribute and permission writes go through FormItemRuleService, while reads query the attribute
 * and activity tables directly.
 */
using System;
using System.Data;
using Kingdee.ERP.HRMS.Base.Workflow;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
    /// <summary>
    /// Shared factory reached only through Instance, since its constructor is private.
    /// </summary>
    public class FormItemFactory
    {
        /// <summary>
        /// Created lazily on the first read of Instance and reused for every later call.
        /// </summary>
        private static FormItemFactory _instance;
        /// <summary>
        /// Returns the one shared factory, creating it on the first call.
        /// </summary>
        public static FormItemFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FormItemFactory();
                }
                return _instance;
            }
        }

        private FormItemFactory()
        {
        }
        

        /// <summary>
        /// Passes a null form, so control types that have a preloaded table are loaded by query
        /// instead, and the returned item gets a null Form.
        /// </summary>
        public FormItem GetFormItem(DataRow dataRow)
        {

            return this.GetFormItem(dataRow,null);
        }
        /// <summary>
        /// Reads the Type_ and Id columns of the row, then switches on the type code to build the
        /// matching subclass; a type whose detail row is not found leaves formItem null.
        /// </summary>
        public FormItem GetFormItem(DataRow dataRow,Form form)
        {
            int itemType;
            DbUtils.GetValue(dataRow, "Type_", out itemType);
            FormItem formItem = null;

            string sqlStr = "";

            Guid formItemId;
            DbUtils.GetValue(dataRow, "Id", out formItemId);

            // Literal, ReferenceItem, the three table types and HtmlInputFile are built from the
            // given row alone; the other cases need the control-specific columns and look them up
            // by the item id.
            switch (itemType)
            {


                case FormItemRuleService.FormItemTypeLiteral:
                    formItem = new Literal(dataRow, form);
                    break;
                case FormItemRuleService.FormItemTypeReferenceItem:
                    formItem = new ReferenceItem(dataRow);
                    break;
                case FormItemRuleService.FormItemTypeHtmlTable:
                    formItem = new HtmlTable(dataRow); break;
                case FormItemRuleService.FormItemTypeHtmlTableRow:
                    formItem = new HtmlTableRow(dataRow); break;
                case FormItemRuleService.FormItemTypeHtmlTableCell:
                    formItem = new HtmlTableCell(dataRow); break;
                case FormItemRuleService.FormItemTypeHtmlGenericControl:
                    // With a form, the generic control's row comes from the form's preloaded
                    // AllHtmlGenericDataTable; if no row matches the id the result is null and no
                    // query is run as a fallback.
                    if (form != null)
                    {
                        DataRow[] rows = form.AllHtmlGenericDataTable.Select("id='"+formItemId.ToString()+"'");
                        if (rows.Length > 0)
                        {
                            formItem = new HtmlGenericControl(rows[0]);
                        }
                    }
                    else
                    {
                        // The joins bring together the control's own columns, the shared control
                        // columns and all base item columns (d.*), so the constructor gets one
                        // combined row; the ? placeholder is bound to the item id.
                        sqlStr = @"SELECT a.InnerHtml,c.Disabled,c.Style,c.TagName,d.* 
							FROM Frm_HtmlGenericControls a
							inner join Frm_HtmlControls c on c.id=a.id
							inner join Frm_formitems d on d.id=c.id
							where a.Id=?";
                        DataTable dt;
                        DbUtils.RunSelectCommand(sqlStr, Isolation.ReadCommitted, out dt, DbUtils.MakeGuidInParam("Id", formItemId));
                        // An id with no generic control row yields a null item rather than an
                        // exception.
                        if (dt.Rows.Count != 0)
                        {
                            formItem = new HtmlGenericControl(dt.Rows[0]);
                        }
                    }

                    break;
                case FormItemRuleService.FormItemTypeHtmlInputText:
                    // Same pattern as the generic control: filter the form's AllInputTextDataTable
                    // when a form exists, otherwise query the text input tables.
                    if (form != null)
                    {
                        DataRow[] rows = form.AllInputTextDataTable.Select("id='" + formItemId.ToString() + "'");
                        if (rows.Length > 0)
                        {
                            formItem = new HtmlInputText(rows[0]);
                        }
                    }
                    else
                    {
                        sqlStr = @"SELECT a.MaxLength,a.ControlSize,a.InputValue,b.InputType,b.InputName,c.Disabled,c.Style,c.TagName,d.* 
							FROM Frm_HtmlInputTexts a
							inner join Frm_HtmlInputControls b on a.id=b.id
							inner join Frm_HtmlControls c on c.id=b.id
							inner join Frm_formitems d on d.id=c.id
							where a.Id=?";
                        DataTable dt;
                        DbUtils.RunSelectCommand(sqlStr, Isolation.ReadCommitted, out dt, DbUtils.MakeGuidInParam("Id", formItemId));
                        if (dt.Rows.Count != 0)
                        {
                            formItem = new HtmlInputText(dt.Rows[0]);
                        }
                    }

                    break;


                // Radio buttons are always loaded by query, even when a form is given, because no
                // preloaded table is consulted for this type.
                case FormItemRuleService.FormItemTypeRadioButton:
                    sqlStr = @"SELECT a.Checked,a.InputValue,b.InputType,b.InputName,c.Disabled,c.Style,c.TagName,d.* 
							FROM Frm_HtmlInputRadioButtons a
							inner join Frm_HtmlInputControls b on a.id=b.id
							inner join Frm_HtmlControls c on c.id=b.id
							inner join Frm_formitems d on d.id=c.id
							where a.Id=?";
                        
                     
                {
                    DataTable dt;
                    DbUtils.RunSelectCommand(sqlStr, Isolation.ReadCommitted, out dt, DbUtils.MakeGuidInParam("Id", formItemId));
                    if (dt.Rows.Count != 0)
                    {
                        formItem = new HtmlInputRadioButton(dt.Rows[0]);
                    }
                } break;
                case FormItemRuleService.FormItemTypeCheckBox:
                    // Check boxes are also always queried. Here InputValue is read from
                    // Frm_HtmlInputControls, whereas the radio query takes it from the radio
                    // button table.
                    sqlStr = @"SELECT a.Checked,b.InputType,b.InputValue,b.InputName,c.Disabled,c.Style,c.TagName,d.* 
							FROM Frm_HtmlInputCheckBoxes a
							inner join Frm_HtmlInputControls b on a.id=b.id
							inner join Frm_HtmlControls c on c.id=b.id
							inner join Frm_formitems d on d.id=c.id
							where a.Id=?";
                {
                    DataTable dt;
                    DbUtils.RunSelectCommand(sqlStr, Isolation.ReadCommitted, out dt, DbUtils.MakeGuidInParam("Id", formItemId));
                    if (dt.Rows.Count != 0)
                    {
                        formItem = new HtmlInputCheckBox(dt.Rows[0]);
                    }
                } break;
                case FormItemRuleService.FormItemTypeHtmlInputFile:
                    formItem = new HtmlInputFile(dataRow); break;
                case FormItemRuleService.FormItemTypeHtmlImage:
                    // Images are loaded by query, joining the image columns straight to the shared
                    // control columns without an input-control table.
                    sqlStr = @"SELECT a.Align,a.Alt,a.Border,a.Height,a.Src,a.Width,c.Disabled,c.Style,c.TagName,d.* 
							FROM Frm_HtmlImages a
							inner join Frm_HtmlControls c on c.id=a.id
							inner join Frm_formitems d on d.id=c.id
							where a.Id=?";
                {
                    DataTable dt;
                    DbUtils.RunSelectCommand(sqlStr, Isolation.ReadCommitted, out dt, DbUtils.MakeGuidInParam("Id", formItemId));
                    if (dt.Rows.Count != 0)
                    {
                        formItem = new HtmlImage(dt.Rows[0]);
                    }
				} break;
                case FormItemRuleService.FormItemTypeHtmlSelect:
                    // a.* returns every column of Frm_HtmlSelects, along with the container's
                    // InnerHtml and the base item columns.
                    sqlStr = @"SELECT a.*,b.InnerHtml,c.Disabled,c.Style,c.TagName,d.* 
							FROM Frm_HtmlSelects a
							inner join Frm_HtmlContainerControls b on a.id=b.id
							inner join Frm_HtmlControls c on c.id=b.id
							inner join Frm_formitems d on d.id=c.id
							where a.Id=?";
                {
                    DataTable dt;
                    DbUtils.RunSelectCommand(sqlStr, Isolation.ReadCommitted, out dt, DbUtils.MakeGuidInParam("Id", formItemId));
                    if (dt.Rows.Count != 0)
                    {
                        formItem = new HtmlSelect(dt.Rows[0]);
                    }

                }
                break;
                case FormItemRuleService.FormItemTypeHtmlTextArea:
                    // Text areas follow the same pattern as text inputs, using the form's
                    // AllTextAreaDataTable when a form is present.
                    if (form != null)
                    {
                        DataRow[] rows = form.AllTextAreaDataTable.Select("id='" + formItemId.ToString() + "'");
                        if (rows.Length > 0)
                        {
                            formItem = new HtmlTextArea(rows[0]);
                        }
                    }
                    else
                    {
                        sqlStr = @"SELECT a.TextCols,a.TextRows,a.InputValue,b.InnerHtml,c.Disabled,c.Style,c.TagName,d.* 
							FROM Frm_HtmlTextAreas a
							inner join Frm_HtmlContainerControls b on a.id=b.id
							inner join Frm_HtmlControls c on c.id=b.id
							inner join Frm_formitems d on d.id=c.id
							where a.Id=?";
                        DataTable dt;
                        DbUtils.RunSelectCommand(sqlStr, Isolation.ReadCommitted, out dt, DbUtils.MakeGuidInParam("Id", formItemId));
                        if (dt.Rows.Count != 0)
                        {
                            formItem = new HtmlTextArea(dt.Rows[0]);
						}
					}
                    break;



                // Any type code not listed above is treated as a generic control and loaded by
                // query, even when a form is given; a missing row gives null.
                default:
                    sqlStr = @"SELECT a.InnerHtml,c.Disabled,c.Style,c.TagName,d.* 
							FROM Frm_HtmlGenericControls a
							inner join Frm_HtmlControls c on c.id=a.id
							inner join Frm_formitems d on d.id=c.id
							where a.Id=?";
                    DataTable dt_;
                    DbUtils.RunSelectCommand(sqlStr, Isolation.ReadCommitted, out dt_, DbUtils.MakeGuidInParam("Id", formItemId));
                    if (dt_.Rows.Count != 0)
                    {
                        formItem = new HtmlGenericControl(dt_.Rows[0]);
					}
                    break;

            }
            // Form is assigned after construction for every type. Literal also receives the form
            // in its constructor. An item whose type row is missing gives null.
            if (formItem != null)
                formItem.Form = form;
            return formItem;
        }

		/// <summary>
		/// Looks up the base row by id and builds the item through the row-based overload, so the
		/// result has no Form attached. Throws a plain Exception naming the id when no row exists.
		/// </summary>
		public FormItem GetFormItem(Guid frmItemId)
		{
 
            DataTable dt;
            string sqlString = @"
					SELECT *
						FROM Frm_FormItems 
							WHERE Id = ?
				";

			DbUtils.RunSelectCommand(
                sqlString,
				Isolation.ReadCommitted,
				out dt,
                DbUtils.MakeGuidInParam("Id", frmItemId));
 
			if (dt.Rows.Count != 0)
			{
				return GetFormItem(dt.Rows[0]);
			}
			else
			{
				throw new Exception("FormItem '" + frmItemId + "' not exist!");
			}
		}

		/// <summary>
		/// Finds the item by name within the given form. A null name throws ArgumentNullException,
		/// and the name is bound as an nvarchar of length 50. Only form.Id is used: the returned
		/// item is built without the form. When several rows match, the first one returned is used.
		/// </summary>
		public FormItem GetFormItem(Form form, string frmItemName)
		{
			if (frmItemName == null)
			{
				throw new ArgumentNullException("FormItem name can not be null!");
			}
			DataTable dt;
            string sqlString = @"
					SELECT *
						FROM Frm_FormItems 
							WHERE Name = ? and FormId =?
				";

			DbUtils.RunSelectCommand(
                sqlString,
				Isolation.ReadCommitted,
				out dt,
                DbUtils.MakeNVarCharInParam("Name", frmItemName, 50)
                ,DbUtils.MakeGuidInParam("FormId", form.Id)
               );

			if (dt.Rows.Count != 0)
			{
				return GetFormItem(dt.Rows[0]);
			}
			else
			{
				throw new Exception("FormItem '" + frmItemName + "' not exist!");
			}
		}

        /// <summary>
        /// Same lookup as the overload that takes a Form, but keyed by the form id; a null table is
        /// treated like an empty one and also throws.
        /// </summary>
        public FormItem GetFormItem(Guid formId, string frmItemName)
        {

            if (frmItemName == null)
            {
                throw new ArgumentNullException("FormItem name can not be null!");
            }
            DataTable dt;
            string sqlString = @"
					SELECT *
						FROM Frm_FormItems 
							WHERE Name = ? and FormId =?
				";

            DbUtils.RunSelectCommand(
                sqlString,
                Isolation.ReadCommitted,
                out dt,
                DbUtils.MakeNVarCharInParam("Name", frmItemName, 50)
                , DbUtils.MakeGuidInParam("FormId", formId)
               );
             
            if (dt != null && dt.Rows.Count != 0)
            {
                return GetFormItem(dt.Rows[0]);
            }
            else
            {
                throw new Exception("FormItem '" + frmItemName + "' not exist!");
            } 
         }
        /// <summary>
        /// Same name lookup, but it returns only the Id column and gives Guid.Empty when nothing
        /// matches instead of throwing.
        /// </summary>
        public Guid GetFormItemId(Guid formId, string frmItemName)
        {
         
            if (frmItemName == null)
            {
                throw new ArgumentNullException("FormItem name can not be null!");
            }
            DataTable dt;
            string sqlString = @"
					SELECT *
						FROM Frm_FormItems 
							WHERE Name = ? and FormId =?
				";

            DbUtils.RunSelectCommand(
                sqlString,
                Isolation.ReadCommitted,
                out dt,
                DbUtils.MakeNVarCharInParam("Name", frmItemName, 50)
                , DbUtils.MakeGuidInParam("FormId", formId)
               );

            if (dt != null && dt.Rows.Count != 0)
            {
                Guid formItemId;
                DbUtils.GetValue(dt.Rows[0], "Id", out formItemId);
                return formItemId;
            }
            else
            {
                return Guid.Empty;
            }
            
        }

		/// <summary>
		/// Joins the base row to Frm_Literals to add the Text column, and returns null when no
		/// literal has this id. The literal is built without a form.
		/// </summary>
		public Literal GetLiteral(Guid literalId)
		{
			DataTable dt;
			string sqlString = @"
					SELECT A.*, B.Text
						FROM Frm_FormItems A, Frm_Literals B
							WHERE A.Id = B.Id
								AND A.Id = ?
				";

			DbUtils.RunSelectCommand(
				sqlString,
				Isolation.ReadCommitted,
				out dt,
				DbUtils.MakeGuidInParam("Id", literalId));

			if (dt.Rows.Count == 0)
			{
				return null;
			}

			return new Literal(dt.Rows[0]);
		}

		/// <summary>
		/// With a form, children are filtered from the form's AllItemsDataTable by ParentId and the
		/// form is passed to the collection; the filter gives no sort expression.
		/// </summary>
		public FormItemCollection GetSubFormItems(FormItem item)
		{
            Form form = item.Form;
            if (form != null)
            {
               DataRow[]  allRows = form.AllItemsDataTable.Select("ParentId='"+item.Id.ToString()+"'");
                return new FormItemCollection(allRows, form);
            }
            else
            {

                // Without a form, the children are queried using item.FormId and ordered by
                // Sequence.
                DataTable dt;
                string sql = @"
						SELECT * FROM Frm_FormItems
								WHERE ParentId = ? and FormId = ?
								Order by Sequence
						";

                DbUtils.RunSelectCommand(
                    sql,
                    Isolation.ReadCommitted,
                    out dt,
                    DbUtils.MakeGuidInParam("ParentId", item.Id), DbUtils.MakeGuidInParam("FormId", item.FormId));

                return new FormItemCollection(dt);
            }
		}

		public HyperLink GetHyperLink(Guid hyperlinkId)
		{
			throw (new Exception("TODO"));
		}

		/// <summary>
		/// Reads only the Type_ column by id and casts the integer to FormItemType.
		/// </summary>
		public FormItemType GetItemType(Guid frmItemId)
		{
			object typeCode;
			string sqlString = @"
					SELECT Type_ 
						FROM Frm_FormItems 
							WHERE Id = ?
				";

			typeCode = DbUtils.RunScalarCommand(
				sqlString,
				Isolation.ReadCommitted,
                DbUtils.MakeGuidInParam("Id", frmItemId));
			return (FormItemType)(DbUtils.GetInt32Value(typeCode));
		}

		public int SetItemSequence(FormItem frmItem, int sequence)
		{
			throw (new Exception("TODO"));
		}

		/// <summary>
		/// Loads every attribute row for the item into a collection.
		/// </summary>
		public FormItemAttributeCollection GetAttributes(FormItem item)
		{
			DataTable dt;
			string sqlString = @"
				SELECT * FROM Frm_FormItemAttributes
						where FormItemId  = ?
			";

			DbUtils.RunSelectCommand(
				sqlString,
				Isolation.ReadCommitted,
				out dt,
                DbUtils.MakeGuidInParam("FormItemId", item.Id));
			return new FormItemAttributeCollection(dt);
		}

		/// <summary>
		/// Counts the rows with this item id and attribute name; any count of one or more means
		/// present. The scalar is cast directly to Int32.
		/// </summary>
		public bool HasAttribute(FormItem item, string attribName)
		{
			string sqlString = @"
					SELECT count(*) FROM Frm_FormItemAttributes
						 where FormItemId  = ? and AttrName = ?
				";

			int retCount;

			retCount = (Int32)(DbUtils.RunScalarCommand(
				sqlString,
				Isolation.ReadCommitted,
                DbUtils.MakeGuidInParam("FormItemId", item.Id),
                DbUtils.MakeNVarCharInParam("AttrName", attribName, 50)));
			return retCount > 0;
		}

		/// <summary>
		/// Acts as an upsert: it first checks whether the attribute exists, then updates it or adds
		/// it. The check and the write are separate calls.
		/// </summary>
		public void SetAttribute(FormItem item, string attribName, string value)
		{
			FormItemRuleService frs = new FormItemRuleService();
			if (HasAttribute(item, attribName))
			{
				frs.UpdateAttribute(item.Id, attribName, value);
			}
			else
			{
				frs.AddAttribute(item.Id, attribName, value);
			}
		}

		#region permission relatted

		/// <summary>
		/// Forwards the per-activity read and edit arrays and the input settings, tagging the entry
		/// with the activity-participant value source.
		/// </summary>
		public void AddActor(FormItem item, Guid[] activityIds, bool[] allowRead, bool[] allowEdit, bool allowNull, int inputMode, int allowModify)
		{
			FormItemRuleService ser = new FormItemRuleService();
			ser.AddFormItmActor(item.Id, activityIds, allowRead, allowEdit, allowNull, inputMode, allowModify, ValueSourceType.GetActivityParticipant().Value);
		}
		/// <summary>
		/// Passes the item's SystemTableField and SystemText together with the reference, tagged
		/// with the system-reference value source.
		/// </summary>
		public void SetSystemRef(FormItem item, int systemRefType, Guid systemRefObject)
		{
			FormItemRuleService ser = new FormItemRuleService();
			ser.SetSystemRef(item.Id, systemRefType, systemRefObject, ValueSourceType.GetSystemRef().Value,item.SystemTableField,item.SystemText);
		}
        public void SetProcessKeyData(FormItem item, Guid processKeyDataId)
        {
            FormItemRuleService ser = new FormItemRuleService();
            ser.SetProcessKeyData(item.Id, processKeyDataId);
        }
        
		/// <summary>
		/// Sends the item's current AllowNull flag together with the new data type value.
		/// </summary>
		public void SetImputDataType(FormItem item, FormItemImputDataType dataType)
		{
			FormItemRuleService ser = new FormItemRuleService();
			ser.SetImputDataType(item.Id, dataType.Value, item.AllowNull);
		}

		public void RemoveActor(FormItem item)
		{
			FormItemRuleService ser = new FormItemRuleService();
			ser.RemoveFormItmActor(item.Id);
		}

		/// <summary>
		/// Returns false when the item has no row for this activity; otherwise returns AllowEdit,
		/// read with a default of false.
		/// </summary>
		public bool IsAllowEdit(FormItem item, Guid activityId)
		{
            DataTable dt;
			string sqlString = @"
						SELECT AllowRead, AllowEdit
						FROM Frm_FormItemActivities
						 where FormItemId  = ?	and ActivityId=?
				";


            DbUtils.RunSelectCommand(
                sqlString,
                Isolation.ReadCommitted,
                out dt,
                DbUtils.MakeGuidInParam("FormItemId", item.Id),
                DbUtils.MakeGuidInParam("ActivityId", activityId));
            bool allowEdit;
            if (dt.Rows.Count != 0)
            {
                DbUtils.GetValue(dt.Rows[0], "AllowEdit", out allowEdit, false);
            }
            else
            {
                return false;
            } 
			return allowEdit;
		}

		/// <summary>
		/// Edit rights imply read rights. For example, a row with AllowEdit true and AllowRead
		/// false returns true, and a row with both false returns false. A missing row returns
		/// false.
		/// </summary>
		public bool IsAllowRead(FormItem item, Guid activityId)
		{
            DataTable dt;
            string sqlString = @"
						SELECT AllowRead, AllowEdit
						FROM Frm_FormItemActivities
						 where FormItemId  = ?	and ActivityId=?
				";


            DbUtils.RunSelectCommand(
                sqlString,
                Isolation.ReadCommitted,
                out dt, 
                DbUtils.MakeGuidInParam("FormItemId", item.Id),
                DbUtils.MakeGuidInParam("ActivityId", activityId));
            bool allowEdit;
            bool allowRead;
			if (dt.Rows.Count != 0)
            {
                DbUtils.GetValue(dt.Rows[0], "AllowEdit", out allowEdit , false);
                DbUtils.GetValue(dt.Rows[0], "AllowRead", out allowRead , false);
            }
            else
            {
                return false;
            } 
			if (allowEdit)
			{
				return true;
			}
			return allowRead;
		}

		#endregion
	}
}
