/*
 * Holds one form definition read from a database row and exposes its items and several per-kind
 * data tables, fetched from FormFactory and HtmlInputControlFactory. The item collections are
 * requested again on every access. Each data table is fetched once per instance by the form's Id
 * and kept for later calls. ExportData walks the root items and lets each one append itself and
 * its descendants under a FORM element, and ToXml returns that document's inner XML. Parse builds
 * an empty Form and hands the XML document to LoadSchema.
 */
namespace Kingdee.ERP.HRMS.Form {
	using System;
	using System.Data;
	using Kingdee.ERP.HRMS.Data;
	using System.Xml;
    using System.ComponentModel;

	[Serializable]
	public class Form
	{
        #region Fields

        public Guid 				Id;

        public string				Name;

        public string				Description;

        public string				Layout;

        public bool                 IsValid;

		// Cached data tables for browser

        private EventHandlerList _events;

        /// <summary>
        /// Each cached table starts null and is filled on the first read of its property. It is
        /// never refreshed afterwards, so a long-lived Form keeps serving that first snapshot.
        /// </summary>
        private DataTable _allItemDataTable = null;

        private DataTable _allLiteralDataTable = null;

        private DataTable _allHtmlGenericDataTable = null;

        private DataTable _allInputTextDataTable = null;

        private DataTable _allTextAreaDataTable = null;

        private DataTable _allFormItemAttributesDataTable = null;

		private DataTable _allHtmlInputControlDataTable = null;

		#endregion
        
        #region Constructors

        public Form()
        {
        }

		public Form(DataRow dataRow)
		{
            DbUtils.GetValue(dataRow, "Id", out Id);
			DbUtils.GetValue(dataRow, "Name", out Name);
			DbUtils.GetValue(dataRow, "Description", out Description);
            DbUtils.GetValue(dataRow, "Layout", out Layout);
            // IsValid is stored as an integer, and only exactly 1 gives true. A stored 0 or 2, or
            // the fallback 0 passed to GetValue, all give false.
            int i;
            DbUtils.GetValue(dataRow, "IsValid", out i, 0);
            IsValid = (i == 1);
        }

        #endregion

        private void OnInit() {

        }

		// Create sub items, for internal use
        private void CreateChildItems()
        {
        }

		/// <summary>
		/// Not cached: every read asks FormFactory again, so callers that use it in a loop should
		/// keep the result.
		/// </summary>
		public FormItemCollection AllItems
		{
			get
			{
                return FormFactory.Instance.GetAllItemList(this);
			}
		}

		/// <summary>
		/// Only the top-level items. ExportData starts from these and relies on AddNode to reach
		/// their descendants.
		/// </summary>
		public FormItemCollection Items 
		{
			get 
			{
                return FormFactory.Instance.GetRootItemList(this);
			}
		}


		public DataTable  AllItemsDataTable 
		{
			get 
			{
				if (_allItemDataTable == null) 
					_allItemDataTable = FormFactory.Instance.GetAllItemDataTable(this.Id);
				return _allItemDataTable; 
			}
		}

		public DataTable AllLiteralDataTable 
		{
			get 
			{
				if (_allLiteralDataTable == null)
					_allLiteralDataTable = FormFactory.Instance.GetAllLiteralDataTable(this.Id);
				return _allLiteralDataTable;
			}
		}

		public DataTable AllHtmlGenericDataTable 
		{
			get 
			{
				if (_allHtmlGenericDataTable == null)
					_allHtmlGenericDataTable = FormFactory.Instance.GetAllHtmlGenericDataTable(this.Id); 
				return _allHtmlGenericDataTable; 
			}
		}

		public DataTable AllInputTextDataTable 
		{
			get 
			{
				if (_allInputTextDataTable == null)
					_allInputTextDataTable = FormFactory.Instance.GetAllInputTextDataTable(this.Id);
				return _allInputTextDataTable;
			}
		}

		public DataTable AllTextAreaDataTable 
		{
			get 
			{
				if (_allTextAreaDataTable == null)
					_allTextAreaDataTable = FormFactory.Instance.GetAllTextAreaDataTable(this.Id);
				return _allTextAreaDataTable; 
			}
		}

        public DataTable AllFormItemAttributesDataTable
		{
			get
			{
                if (_allFormItemAttributesDataTable == null)
                    _allFormItemAttributesDataTable = FormFactory.Instance.GetAllFormItemAttributesDataTable(this.Id);
                return _allFormItemAttributesDataTable;
			}
		}

		public DataTable AllHtmlInputControlDataTable
		{
			get
			{
				// Unlike the other tables, this one is requested with the Form itself rather than
				// only its Id.
				if (_allHtmlInputControlDataTable == null)
					_allHtmlInputControlDataTable = HtmlInputControlFactory.Instance.GetFormItemDataTable(this);
				return _allHtmlInputControlDataTable;
			}
		}

        public string ToXml()
        {
            // Builds a fresh document on every call, so the items are read again through Items
            // each time.
            return this.ExportData().InnerXml;
        }
        
        #region Xml Methods

        #region Static Methods

		/// <summary>
		/// Parse the Form from XML String
		/// </summary>
		/// <param name="frmXml">表单Xml Schema定义文件</param>
		/// <returns>返回与表单Xml定义文件想至对象对Form的实例</returns>
        public static Form Parse(string frmXml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver set, LoadXml fetches no external DTDs or entities that the text
            // refers to.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(frmXml);
            return Parse(xmlDoc);
        }

		/// <summary>
		/// Parse the Form from XmlDocument
		/// </summary>
		/// <param name="xmlDoc">表单Xml Schema定义文件</param>
		/// <returns>返回与表单Xml定义文件想至对象对Form的实例</returns>
        public static Form Parse(XmlDocument xmlDoc)
        {
            Form form = new Form();

            form.LoadSchema(xmlDoc);

            return form;
        }
        #endregion

        private void LoadSchema(XmlDocument xmlDoc)
        {
        }

        private void LoadData(XmlDocument xmlDoc)
        {
        }

        public XmlDocument ExportData()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The FORM root must exist before any item is added, because AddNode appends to the
            // document element.
            xmlDoc.LoadXml("<FORM></FORM>");
            
            foreach (FormItem item in this.Items)
            {
                item.AddNode(xmlDoc);
            }

            return xmlDoc;
        }

        public void ImportData(XmlDocument xmlDoc)
        {
            throw new Exception("TODO");
        }
        #endregion

        private EventHandlerList Events
        {
            get
            {
                // The list is created on first access only.
                if (_events == null)
                    _events = new EventHandlerList();
                return _events;
            }
        }
    }
}
