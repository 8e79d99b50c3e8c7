/*
 * Defines the abstract base for form items. InitForm fills an item from a database row, and
 * FormItemFactory supplies its parent, children and attributes lazily. The file also defines
 * web-control and list-control subclasses that add display fields. The lazy properties cache any
 * non-null result, so the factory is queried once per instance. AddNode turns an item and its
 * subtree into XML by calling the overridable GetNode for each node and nesting child nodes under
 * their parent. Input-control classification comes from the item's type, while edit and read
 * permission checks are delegated to the factory.
 */
namespace Kingdee.ERP.HRMS.Form {

	using System;
    using System.Data;
    using System.Xml;
    using Kingdee.ERP.HRMS;
    using Kingdee.ERP.HRMS.Common;
    using Kingdee.ERP.HRMS.Data;

	#region FormItem

    public abstract class FormItem {

        #region Fields

        // common

        public Guid                     Id;

        public Guid                     FormId;

        public Guid                     ParentId;

        public int						Sequence;

        public int						FormItemType;

        public string                   Name;

        public string                   Description;

        public string                   Layout;
		
		// System Member

		private FormItem  				m_ParentFormItem; 
		
		/// <summary>
		/// These fields cache Attributes and Items. Null means not yet loaded, and a null result
		/// from the factory leaves it null, so the next read queries again.
		/// </summary>
		private FormItemAttributeCollection m_Attribute;      
		
        private FormItemCollection      m_SubItems;

		private ValueSourceType			m_valueSourceType;

		private FormItemImputDataType	m_dataType;

		/// <summary>
		/// Guid.Empty here means the item is not key data (see IsKeyData).
		/// </summary>
		private Guid			        m_keyDataID;

		private bool					m_allowNull;
		
		private int						m_systemRefType;
		
		private Guid					m_systemRefObject;

		private int						m_inputMode;

		private string					m_systemTableField;

		private string					m_systemText;

		/// <summary>
		/// Filled from the IsAllowModify column, not from a column of its own name.
		/// </summary>
		private int						m_refFlag;

		/// <summary>
		/// Set only by the two-argument constructor or by the Form setter. Items built any other
		/// way report a null Form.
		/// </summary>
		private Form					m_refForm;

		#endregion

		#region Constructor

		/// <summary>
		/// Create a empty FormItem
		/// </summary>
        public FormItem() {
        }

		/// <summary>
		/// Create a FormItem from a db record
		/// </summary>
		/// <param name="dataRow"></param>
        public FormItem(DataRow dataRow) {
            this.InitForm(dataRow);
        }

        /// <summary>
        /// Loads the row first and then attaches the owning form, so the Form reference is
        /// available once construction ends.
        /// </summary>
        public FormItem(DataRow dataRow, Form form) {
            this.InitForm(dataRow);
            this.m_refForm = form;
        }

		#endregion
		
		// Common Init 
        // For Sub classify to Call


        // Init the FormItem with datarow
        public void InitForm(DataRow dataRow) {
            // Columns are read by name in this order. InputMode, DataSourceType, InputDataType,
            // IsAllowModify and ReferenceType receive 0 through the default argument passed to
            // GetValue.
            DbUtils.GetValue(dataRow, "Id",                 out this.Id);
			DbUtils.GetValue(dataRow, "Type_",               out this.FormItemType);
            DbUtils.GetValue(dataRow, "ParentId",           out this.ParentId);
            DbUtils.GetValue(dataRow, "FormId",             out this.FormId);
			DbUtils.GetValue(dataRow, "Sequence",			out this.Sequence);
            DbUtils.GetValue(dataRow, "Name",               out this.Name);
            DbUtils.GetValue(dataRow, "Layout",             out this.Layout);
            DbUtils.GetValue(dataRow, "Description",        out this.Description);
			DbUtils.GetValue(dataRow, "SystemTableField",	out m_systemTableField);
			DbUtils.GetValue(dataRow, "SystemText",			out m_systemText);
			DbUtils.GetValue(dataRow, "KeyDataID",			out m_keyDataID);
			DbUtils.GetValue(dataRow, "InputMode",			out m_inputMode, 0);
			int dataSourceType;
			DbUtils.GetValue(dataRow, "DataSourceType",		out dataSourceType, 0);
			// The raw integer is wrapped rather than kept, so ValueSource exposes a
			// ValueSourceType object.
			m_valueSourceType = new ValueSourceType(dataSourceType);
			DbUtils.GetValue(dataRow, "SystemRefObject",	out m_systemRefObject);
			int inputDataType;
			DbUtils.GetValue(dataRow, "InputDataType",		out inputDataType,	0);
			DbUtils.GetValue(dataRow, "IsAllowModify",		out m_refFlag,		0);
			// Turns the integer code read above into a FormItemImputDataType through GetInstance.
			m_dataType = FormItemImputDataType.GetInstance(inputDataType);
			// An AllowNull value of 1 means nulls are allowed, as the writers store it. A null
			// column reads as 0, so the item becomes not nullable.
			if (DbUtils.GetInt32Value(dataRow["AllowNull"], 0) != 0)
			{
				m_allowNull = true;
			}
			else
			{
				m_allowNull = false;
			}
			DbUtils.GetValue(dataRow, "ReferenceType",		out m_systemRefType,0);
        }

		public bool IsKeyData
		{	
			get
			{
				// Any non-empty KeyDataID read by InitForm marks the item as key data.
				if (this.m_keyDataID == Guid.Empty)
				{
					return false;
				}
				return true;
			}
		}

		public Guid KeyDataID
		{
			get
			{
				return m_keyDataID;
			}
		}

		public int InputMode
		{
			get
			{
				return m_inputMode;
			}
		}

		public int SystemRefType
		{
			get
			{
				return m_systemRefType;
			}
		}

		public Guid SystemRefObject
		{
			get
			{
				return m_systemRefObject;
			}
		}

		public string SystemTableField 
		{
			get 
			{
				return this.m_systemTableField;
			}

			set 
			{
				m_systemTableField = value;
			}

		}

		public string SystemText 
		{ 
			get 
			{
				return this.m_systemText;
			}
		
			set 
			{
				this.m_systemText = value;
			}
		}

		public int RefFlag
		{
			get 
			{
				return this.m_refFlag;
			}

			set 
			{
				this.m_refFlag = value;
			}
		}


		public FormItemImputDataType IuputDataType
		{
			get 
			{
				return this.m_dataType;
			}
		}

		public bool AllowNull
		{
			get 
			{
				return this.m_allowNull;
			}
			set 
			{
				m_allowNull = value;
			}
		}

		public ValueSourceType ValueSource
		{
			get 
			{
				return this.m_valueSourceType;
			}
		}

		// Parent

		public FormItem Parent
        {
            get
            {
                // A cached parent is returned first. A root item (empty ParentId) returns null
                // without calling the factory. Otherwise the parent is fetched by ParentId and
                // cached only if the factory returned a non-null value.
                if (this.m_ParentFormItem != null)
                {
                    return this.m_ParentFormItem;
                }

                if (IsRoot())
                {
                    return null;
                }

                this.m_ParentFormItem = FormItemFactory.Instance.GetFormItem(this.ParentId);
                return m_ParentFormItem;
            }

        }

		// Sub Items

		public FormItemCollection Items
        {
            get
            {
                // Children are loaded once through the factory, which receives this item rather
                // than its Id.
                if (m_SubItems != null)
                {
                    return m_SubItems;
                }

                // Load List from database
                m_SubItems = FormItemFactory.Instance.GetSubFormItems(this);

                return m_SubItems;
            }
        }

		// Form

		public Form  Form 
		{
			get
			{
				return this.m_refForm;
			}

			set
			{
				m_refForm = value;
			}
		}

		// Account attribute

		public FormItemAttributeCollection Attributes 
		{
			get 
			{
				// Attributes are loaded on first read and reused afterwards.
				if (m_Attribute == null)
				{
					m_Attribute = FormItemFactory.Instance.GetAttributes(this);
				}

				return m_Attribute;
			}
		}
				
		#region
		
		// Method
		
		/// <summary>
		/// Is the Root Item ?
		/// </summary>
		/// <returns></returns>
        public bool IsRoot()
        {
            // Only Guid.Empty counts as having no parent. An item whose ParentId points at a
            // missing row is still not a root.
            return (ParentId == Guid.Empty) ? true : false;
        }


        public virtual XmlNode GetNode(XmlDocument xmlDoc)
        {
            // The base version throws, so any item type that reaches AddNode or ExportData must
            // override GetNode.
            throw new Exception("Sub class should override this method!");
        }

        public XmlNode AddNode(XmlDocument xmlDoc)
        {
            XmlNode	childNode = GetNode(xmlDoc);
            // Each child's AddNode first appends the child's node to the document element.
            // AppendChild here then moves that node under this one, because XmlNode.AppendChild
            // removes a node already in the tree before inserting it. For example, root R with
            // child C ends as FORM/R/C, and C is no longer directly under FORM.
            foreach (FormItem childItem in this.Items)
            {
                childNode.AppendChild(childItem.AddNode(xmlDoc));
            }
            // A subtree's top node stays under the document element. Nested nodes are moved again
            // by their parent's loop.
            xmlDoc.DocumentElement.AppendChild(childNode);
            return childNode;
        }

		public bool IsInputControl() 
		{
			// 常用的表单元素是：
			//  Input	tag
			//  selecte tag
			//  Textarea tag
			// 这里返回表单元素
			FormItemType itemType = (FormItemType)this.FormItemType;
			// The stored integer is cast without checking. A value outside the enum falls to
			// default and returns false.
			switch(itemType) 
			{
				case Kingdee.ERP.HRMS.Form.FormItemType.HtmlInputText:
					return true;
				case Kingdee.ERP.HRMS.Form.FormItemType.RadioButton:
					return true;
				case Kingdee.ERP.HRMS.Form.FormItemType.CheckBox: 
					return true;
				case Kingdee.ERP.HRMS.Form.FormItemType.HtmlSelect:
					return true;
				case Kingdee.ERP.HRMS.Form.FormItemType.HtmlTextArea:
					return true;
				default:
					return false;
			}
		}

		// 是否具有活动节点的写权限
		public bool IsAllowEdit(Guid activityId) 
		{
			// FormItemFactory decides for this item and the given activity id, and nothing is
			// cached, so each call asks again.
			return FormItemFactory.Instance.IsAllowEdit(this, activityId);
		}
		
		// 是否具有活动节点的读权限
		public bool IsAllowRead(Guid activityId) 
		{
			// Read permission is resolved the same way as edit permission, through the factory on
			// every call.
			return FormItemFactory.Instance.IsAllowRead(this, activityId);
		}		
		#endregion
	}
    #endregion

    #region WebControl
    /// <summary>
    /// Adds display attributes to FormItem. The data-row constructor fills only the base fields,
    /// through InitForm.
    /// </summary>
    public class WebControl : FormItem
    {
        public string AccessKey;

        public string BackColor;

        public string BoderStyle;

        public string BoderWidth;

        public string ControlStyle;

        public string CssClass;

        public bool Enabled;

        public string Font;

        public string ForeColor;

        public string Height;

        public string Style;

        public int TabIndex;

        public string TagName;

        public string ToolTip;

        public string Width;

        public WebControl()
        {
        }

        public WebControl(DataRow dataRow): base(dataRow)
        {
        }

		private void DoInit() 
		{

			// Looks up the item's web-control row by Id under read-uncommitted isolation.
			string	 sqlCmd = @"
					SELECT * 
						FROM Frm_WebControls 
							WHERE Id = ?
				";

			DataTable itemDataTable;
			DbUtils.RunSelectCommand(sqlCmd, Isolation.ReadUncommited, out itemDataTable,
					DbUtils.MakeGuidInParam("Id", this.Id));

			// When no row matches, the display fields keep their defaults. When several rows
			// match, only the first is read.
			if (itemDataTable.Rows.Count >0)
			{
				DbUtils.GetValue(itemDataTable.Rows[0], "AccessKey",				out AccessKey);
				DbUtils.GetValue(itemDataTable.Rows[0], "BackColor",				out BackColor);
				DbUtils.GetValue(itemDataTable.Rows[0], "BoderStyle",				out BoderStyle);
				DbUtils.GetValue(itemDataTable.Rows[0], "BoderWidth",				out BoderWidth);
				DbUtils.GetValue(itemDataTable.Rows[0], "ControlStyle",				out ControlStyle);
				DbUtils.GetValue(itemDataTable.Rows[0], "CssClass",					out CssClass);
				DbUtils.GetValue(itemDataTable.Rows[0], "Enabled",					out Enabled);
				DbUtils.GetValue(itemDataTable.Rows[0], "Font",						out Font);
				DbUtils.GetValue(itemDataTable.Rows[0], "ForeColor",					out ForeColor);
				DbUtils.GetValue(itemDataTable.Rows[0], "Height",					out Height);
				DbUtils.GetValue(itemDataTable.Rows[0], "Style",					out Style);
				DbUtils.GetValue(itemDataTable.Rows[0], "TabIndex",					out TabIndex);
				DbUtils.GetValue(itemDataTable.Rows[0], "TagName",					out Name);
				DbUtils.GetValue(itemDataTable.Rows[0], "ToolTip",					out Layout);
				DbUtils.GetValue(itemDataTable.Rows[0], "Width",					out Description);
	
			}
		}
    }
    #endregion

    #region CheckBox

    public class CheckBox : WebControl
    {
        public bool Checked;

        public string Text;

        public TextAlign TextAlign;

        public CheckBox()
        {
        }

        public CheckBox(DataRow dataRow) : base(dataRow)
        {
            throw new Exception("TODO");   
        }   

    }
    #endregion

    #region ListControl

    public abstract class ListControl : FormItem
    {
        // Store the item objects in arraylist

        public string DataSource;

        public string DataTextField;
        
        public string DataValueField;
        
        public string DataMember;
        
        public string DataTextFormatString;

        public int	SelectedIndex;

        public ListControlType Type;

        private ListItemCollection	m_items;

        public ListControl()
        {
        }

        public ListControl(DataRow dataRow): base(dataRow)
        {
            throw new Exception("TODO");   
        }

        public ListItemCollection ListItems
        {
            get
            {
                // The list is created empty on first read, so ListItems never returns null.
                if (m_items == null)
                {
                    m_items = new ListItemCollection();
                }
                return m_items;
            }
        }
        
        /// <summary>
        /// The four list kinds a ListControl can report through Type.
        /// </summary>
        public enum ListControlType
        {
            CheckBoxList,
            DropDownList,
            ListBox,
            RadioButtonList
        }

    }
    #endregion

    #region CheckBoxList

    public class CheckBoxList : ListControl
    {
        public int CellPadding;

        public int CellSpacing;

        public int RepeatColumns;

        public RepeatDirection  RepeatDirection;

        public RepeatLayout RepeatLayout;
        
        public TextAlign TextAlign;
        
        public CheckBoxList()
        {
        }

        public CheckBoxList(DataRow dataRow): base(dataRow)
        {
            throw new Exception("TODO");   
        }   
    }
    #endregion

    #region DropDownList

    public class DropDownList : ListControl
    {
        public DropDownList()
        {
        }
        public DropDownList(DataRow dataRow): base(dataRow)
        {
            throw new Exception("TODO");   
        }
    }
    #endregion

    #region FileUpload

    /// <summary>
    /// Adds no members of its own and does not override GetNode.
    /// </summary>
    public class FileUpload : FormItem
    {
        public FileUpload()
        {
        }
     }
    #endregion

}
