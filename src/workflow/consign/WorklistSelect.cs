/*
 * Returns one page of rows from the vw_RunningWorklist view. The rows are filtered by the posted
 * Query form plus the optional System, Type and IsSingle request values. Page_Load does all the
 * work: it takes the WHERE text from QueryBuilder, appends the extra filters, fetches the page and
 * echoes IsSingle back in the store. The store is written as text on a non-submit request or
 * handed to ResponseDs on a submit.
 */
namespace workflow.consign
{
    using Goodway.Data;
    using Goodway.Public;
    using Goodway.Web;
    using System;
    using System.Web.UI;

    /// <summary>
    /// 工作列表
    /// </summary>
    public class WorklistSelect : PageBase
    {
        /// <summary>
        /// The connection string is read from the AdminCntString entry of the System config section
        /// when the page object is created.
        /// </summary>
        private DbAccess dbAccess = new DbAccess(Config.Get("System", "AdminCntString"));
        /// <summary>
        /// Results are ordered by Id descending. TaskName is matched with LK, and OwnerUserName
        /// uses the default match.
        /// </summary>
        private const string qryTmplXml = "<Form Name='Query' OrderBy='Id:Desc;' PageIndex='RCPP:20'> <TaskName Match='LK'></TaskName><OwnerUserName></OwnerUserName></Form>";

        private void Page_Load(object sender, EventArgs e)
        {
            DataStore store = new DataStore();
            DataForm template = new DataForm(qryTmplXml);
            DataForm form = base.RequestDs.Forms("Query");
            if (form == null)
            {
                form = QueryBuilder.GetDefaultForm(template);
            }
            QueryBuilder builder = new QueryBuilder(template, form);
            string whereString = builder.GetSimpleWhereString();

            // When QueryBuilder yields no condition, " 1=1" gives the string a start, so each
            // clause below can begin with " and ". For example, System "HR" alone gives " 1=1 and
            // (System = 'HR')".
            if (whereString.Trim().Equals(""))	{ whereString += " 1=1"; }
             		
			//业务类别
			string system = base.RequestDs["System", ""];

			//业务类型
			string type = base.RequestDs["Type", ""];
			
			// Single quotes in the value are doubled before it is placed inside the literal, so
			// O'Neil becomes 'O''Neil'.
			if (system != "") { whereString = whereString + " and (System = '" + system.Replace("'", "''") + "')"; }
			if (type != "") { whereString = whereString + " and (Type = '" + type.Replace("'", "''") + "')"; }

			//是否只显示自己的
			string isSingle = base.RequestDs["IsSingle", ""];
			// The owner filter needs both IsSingle equal to exactly "T" and a non-null UserState;
			// otherwise the list is not narrowed to the current user.
			if (isSingle == "T" && base.UserState != null) 
				whereString = whereString + " and OwnerUserId = '" + base.UserState.UserId + "'"; 
			
			// The raw IsSingle value, an empty string when it is not posted, is returned with the
			// results.
			store["IsSingle"] = isSingle;
             
            try
            {
                DataList list = null;
                DbTable table = new DbTable(this.dbAccess, "vw_RunningWorklist", builder.GetOrderByString(), whereString);
                PageIndex pageIndex = builder.GetPageIndex();
                list = table.SelectDataList(pageIndex);
                list.SetName("Default");
                form.SetAttr("PageIndex", pageIndex.ToString());
                store.Add(form);
                store.Add(list);
            }
            catch (DbException ex)
            {
                // A DbException raised before the Add calls leaves the store without the form and
                // the list.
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
