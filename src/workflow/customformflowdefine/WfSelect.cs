/*
 * Returns one page of WfDefine rows to choose from. The rows are narrowed by the posted Query
 * form, the optional System and Type request values, and a fixed Type of CustomFormFlow. Page_Load
 * builds the WHERE text step by step and prefixes " And " only when earlier text exists. It then
 * fetches Id, Name, FlowKey and State for one page and returns the query form together with the
 * list. The Mode request value, "Single" when absent, is kept in the public _mode field.
 */
namespace workflow.customformflowdefine
{
    using Goodway.Data;
    using Goodway.Public;
    using Goodway.Web;
    using System;

    public class WfSelect : PageBase
    {
		/// <summary>
		/// Results are ordered by Id descending. Name is matched with LK, and FlowKey uses the
		/// default match.
		/// </summary>
		private const string qryTmplXml = "<Form Name='Query' OrderBy='Id:Desc;' PageIndex='RCPP:100'> <Name Match='LK'></Name><FlowKey></FlowKey></Form>";
		private DbAccess dbAccess = new DbAccess(Config.Get("System", "AdminCntString"));
		public string _mode = "";
		


        protected WfSelect()
        {
            this.IsCancelLogin = true;
        }

        
        private void Page_Load(object sender, EventArgs e)
        {
            DataStore store = new DataStore();
			
			// The second indexer argument supplies "Single" when no Mode value is posted.
			_mode = base.RequestDs["Mode", "Single"];
			
            DataForm template = new DataForm(qryTmplXml);
            DataForm form = base.RequestDs.Forms("Query");
			
            if (form == null)
            {
                form = QueryBuilder.GetDefaultForm(template);
            }
			
            QueryBuilder builder = new QueryBuilder(template, form);
            string whereString = builder.GetSimpleWhereString();

			//类型
			string system = ((base.RequestDs["System"]==null) ? "" : base.RequestDs["System"]);
			string type = ((base.RequestDs["Type"]==null) ? "" : base.RequestDs["Type"]);

			//定义类型
			string flowType = ((base.RequestDs["Type"]==null) ? "" : base.RequestDs["Type"]);

			if (!system.Equals(""))
			{
				// A clause is joined with " And " only when text already exists, so the first
				// condition has no leading keyword. For example, System "A" with an empty query
				// gives "(System = 'A') And (Type = 'CustomFormFlow')".
				if (!whereString.Trim().Equals("")) whereString += " And ";
				whereString = whereString + "(System = '" + system.Replace("'", "''") + "')";
			}
			
			if (!type.Equals(""))
			{
				if (!whereString.Trim().Equals("")) whereString += " And ";
				whereString = whereString + "(Type = '" + type.Replace("'", "''") + "')";
			}

			if (!whereString.Trim().Equals("")) whereString += " And ";
			// The CustomFormFlow condition is always added last, whatever else was given.
			whereString += "(Type = 'CustomFormFlow')";

            try
            {
				DataList list = null;
				DbTable table = new DbTable(this.dbAccess, "WfDefine(Id,Name,FlowKey,State)", builder.GetOrderByString(), whereString);
                PageIndex pageIndex = builder.GetPageIndex();
                list = table.SelectDataList(pageIndex);
                list.SetName("Default");
                // The page index is written back onto the form, so the client receives the paging
                // state together with the rows.
                form.SetAttr("PageIndex", pageIndex.ToString());
                store.Add(form);
                store.Add(list);
            }
            catch (DbException ex)
            {
                base.ErrorHandle(ex.Result, ex.ErrorMsg);
            }
            if (!base.IsSubmit)
            {
                if (store == null) base.Response.Write("null"); else base.Response.Write(store.ToString());
                base.Response.End();
            }
            else
            {
                if (store == null) base.ResponseDs = new DataStore(); else base.ResponseDs = store;
                return;
            }
        }

		
		#region Web Form 设计器生成的代码
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }		
		#endregion
	}
}
