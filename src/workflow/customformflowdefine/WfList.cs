/*
 * Manages the custom form flow definitions in WfDefine and their states. Page_Load maps the
 * request action to one handler: "query" lists rows of Type CustomFormFlow along with the System
 * enumeration, and "addnew" creates a row in state Create. "delete" removes a row unless it is in
 * state Publish, "publish" copies LayoutDefine into LogicDefine and sets Publish, and "pause"
 * moves a published row to Pause. An unknown action leaves the store null. Every handler except
 * Select reports its outcome as a result store built by DbTool.
 */
namespace workflow.customformflowdefine
{
    using Goodway.Data;
    using Goodway.Public;
    using Goodway.Web;
    using System;
    
    public class WfList : PageBase
    {
		private DbAccess dbAccess = new DbAccess(Config.Get("System", "AdminCntString"));
		
		/// <summary>
		/// The template sorts by Name ascending and sets no PageIndex, and Select fetches the whole
		/// matching list with FetchList instead of a single page.
		/// </summary>
		private const string qryTmplXml = "<Form Name='Query' OrderBy='Name:Asc;'> <System></System><Type></Type><Name Match='LK'></Name><FlowKey Match='LK'></FlowKey><State></State><Grade></Grade></Form>";


        public WfList()
        {
            base.AllowLog = true;
        }
        

        private void Page_Load(object sender, EventArgs e)
        {
            DataStore store = null;
			
			switch(base.RequestAction.ToLower()) 
			{
                case "default":
				case "query":
					store = Select();
					break;

				case "addnew":
					store = AddNew();
					break;

				case "delete":
					store = Delete();
					break;

				case "publish":
					store = Publish();
					break;

				case "pause":
					store = Pause();
					break;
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
		
		
		private DataStore Select() 
		{
			DataForm template = new DataForm(qryTmplXml);
			DataForm form = base.RequestDs.Forms("Query");
			
			if (form == null)
			{
				form = QueryBuilder.GetDefaultForm(template);
			}
			
			QueryBuilder builder = new QueryBuilder(template, form);
			string whereString = builder.GetSimpleWhereString();
			// The fixed Type condition is always appended, joined with AND only when QueryBuilder
			// produced a condition, so an empty query yields just "(Type = 'CustomFormFlow')".
			if (whereString != "") whereString += " AND ";
			whereString += "(Type = 'CustomFormFlow')";
			
			DataStore store = new DataStore();
			// The form is added before the query runs, so it is returned even when the fetch
			// fails.
			store.Add(form);
			
			try	
			{
				DbTable table = new DbTable(this.dbAccess, "WfDefine(Id,IsTmpl,System,Type,Name,FlowKey,State,Grade,Description)", builder.GetOrderByString(), whereString);
				
				table.FetchList();
				DataList list = table.ToDataList("Default");
				store.Add(list);
		
				//系统分类信息
				DataEnum enumer = DbEnum.Get(this.dbAccess, "System.System");
				// The System.System enumeration is returned under the name System, alongside the
				// list.
				enumer.SetName("System");
				store.Add(enumer);
			}
			catch(DbException ex)	
			{
		    	base.ErrorHandle(ex.Result, ex.ErrorMsg);
			}
			
			return store;			
		}
		
		
		private DataStore AddNew() 
		{
			try	
			{
				DbRecord record = new DbRecord(this.dbAccess, "WfDefine");
				// The new row takes its Name from the FlowName request value, and its Type and
				// starting state Create are fixed.
				record["Name"] = base.RequestDs["FlowName"];
				record["State"] = "Create";
				record["Type"] = "CustomFormFlow";
				
				// The id is drawn from IdFactory before Update, so the same value can be returned
				// to the client as FlowId.
				String flowId = IdFactory.Get("System.WfFlowDefine");
				record.Update(flowId);
				
				DataStore store = DbTool.GetResultDs(DbResult.NoError);
				store["FlowId"] = flowId;
				
				return store;
			}		
			catch(DbException ex)	
			{
			   	return DbTool.GetResultDs(ex.Result, ex.ErrorMsg);
			}
		}
		
		
		private DataStore Delete() 
		{
			DbRecord record = null;
			string flowId = base.RequestDs["FlowId"];

			try	
			{
				record = new DbRecord(this.dbAccess, "WfDefine(Id,Name,State)", flowId);
				
				// A row in state Publish is refused by throwing a DbException with AppError, a
				// message and the row's name. The catch below turns it into the result store like
				// any database error, including the name from UserInfo.
				if (record["State"] == "Publish") throw new DbException(DbResult.AppError, "已经发布的流程定义不允许删除！", "Name:" + record["Name"]);
				
				record.Delete();
			}	
			catch(DbException ex)	
			{
				return DbTool.GetResultDs(ex.Result, ex.ErrorMsg, ex.UserInfo.ToString());
			}
			return DbTool.GetResultDs(DbResult.NoError);
		}
		

		private DataStore Publish() 
		{
			DbRecord record = null;
			string flowId = base.RequestDs["FlowId"];

			try	
			{
				record = new DbRecord(this.dbAccess, "WfDefine(Id,State,LayoutDefine,LogicDefine)", flowId);
				// A row already in state Publish is left as it is, so a repeated publish does not
				// overwrite LogicDefine. Otherwise the current layout is copied into LogicDefine
				// and the state is set, both in one Update.
				if (record["State"] != "Publish") 
				{
					record["LogicDefine"] = record["LayoutDefine"];
					record["State"] = "Publish";
					
					record.Update();
				}
			}	
			catch(DbException ex)	
			{
			   	return DbTool.GetResultDs(ex.Result, ex.ErrorMsg, ex.UserInfo.ToString());
			}
			return DbTool.GetResultDs(DbResult.NoError);
		}
		
		
		private DataStore Pause() 
		{
			DbRecord record = null;
			string flowId = base.RequestDs["FlowId"];

			try	
			{
				record = new DbRecord(this.dbAccess, "WfDefine(Id,State,LayoutDefine,LogicDefine)", flowId);
				// Only a row in state Publish moves to Pause. Rows in Create or Pause are left
				// unchanged, and the call still reports NoError.
				if (record["State"] == "Publish") 
				{
					record["State"] = "Pause";
					
					record.Update();
				}
			}		
			catch(DbException ex)	
			{
				return DbTool.GetResultDs(ex.Result, ex.ErrorMsg, ex.UserInfo.ToString());
			}
			return DbTool.GetResultDs(DbResult.NoError);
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
