/*
 * Serves a paged, filtered list of rows from the WfConsign table. Page_Load picks the work from
 * the request action, and only "default" and "query" are handled, so any other action leaves the
 * result null. Select merges the posted Query form with a fixed template and builds WHERE and
 * ORDER BY text through QueryBuilder. It then fetches one page and returns the query form,
 * carrying its page index, together with the list. The result is written out as text and the
 * response ended, or it is handed to ResponseDs when the request is a submit.
 */
namespace workflow.consign
{
    using Goodway.Data;
    using Goodway.Public;
    using Goodway.Web;
    using System;
    using System.Web.UI;

    public class ConsignBeforeList : PageBase
    {
        /// <summary>
        /// Each page instance builds its DbAccess from the AdminCntString value in the System
        /// config section.
        /// </summary>
        private DbAccess dbAccess = new DbAccess(Config.Get("System", "AdminCntString"));
        /// <summary>
        /// The template lists the fields QueryBuilder may turn into conditions. CreateTimeStart and
        /// CreateTimeEnd both map through InnerName to the ConsignTime column, with Match values FR
        /// and TO, and FlowDefName uses LK matching.
        /// </summary>
        private const string qryTmplXml = "<Form Name='Query' OrderBy='Id:Desc;' PageIndex='RCPP:15'> <ConsignorName></ConsignorName><ConsigneeName></ConsigneeName><IsEffect></IsEffect><FlowDefName Match='LK'></FlowDefName><CreateTimeStart InnerName='ConsignTime' Match='FR'></CreateTimeStart><CreateTimeEnd InnerName='ConsignTime' Match='TO'></CreateTimeEnd></Form>";
        
        public ConsignBeforeList()
        {
            this.IsCancelLogin = true;
        }

        private void Page_Load(object sender, EventArgs e)
        {
            DataStore store = null;
            switch (base.RequestAction.ToLower())
            {
                case "default":
                case "query":
                    store = this.Select();
                    break;
            }
            if (!base.IsSubmit)
            {
                if (store == null) base.Response.Write("null"); else base.Response.Write(store.ToString());
                base.Response.End();
            }
            else
            {
                // On a submit the caller reads ResponseDs, so an unhandled action gets an empty
                // DataStore instead of null.
                if(store == null)base.ResponseDs = new DataStore(); else base.ResponseDs = store;
                return;
            }
        }
        private DataStore Select()
        {
            DataStore store = new DataStore();
            DataList list = null;
            DataForm template = new DataForm(qryTmplXml);
            DataForm form = base.RequestDs.Forms("Query");
            
            // With no posted Query form, a default form derived from the template is used, so the
            // first request still returns a page.
            if (form == null)
            {
                form = QueryBuilder.GetDefaultForm(template);
            }
            QueryBuilder builder = new QueryBuilder(template, form);
            string whereString = builder.GetSimpleWhereString();
            try
            {
                DbTable table = new DbTable(this.dbAccess, "WfConsign", builder.GetOrderByString(), whereString);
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
                // A DbException raised before the two Add calls leaves the returned store with
                // neither form nor list.
                base.ErrorHandle(ex.Result, ex.ErrorMsg);
            }
            return store;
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
