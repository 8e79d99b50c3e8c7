/*
 * Reads and updates the basic fields of one WfDefine row. Page_Load dispatches on the request
 * action. "default" and "query" load the row named by the FlowId request value as a form called
 * Basic, and "save" writes a posted Basic form back to the row keyed by that form's Id field. Any
 * other action leaves the store null. Save reports success or the database error as a result
 * DataStore instead of calling ErrorHandle.
 */
namespace workflow.customformflowdefine
{
    using Goodway.Data;
    using Goodway.Public;
    using Goodway.Web;
    using System;
	

    public class WfBasic : PageBase
    {
		private DbAccess dbAccess = new DbAccess(Config.Get("System", "AdminCntString"));

		
        private void Page_Load(object sender, EventArgs e)
        {
            DataStore store = null;
			switch(base.RequestAction.ToLower()) 
			{
                case "default":
				case "query":
					store = this.Select();
					break;

				case "save":
					store = this.Save();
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
			DataStore store = new DataStore();

			try	
			{
				string flowId = base.RequestDs["FlowId"];

				// FlowId selects the row, and the whole record is returned as the form named
				// Basic, the same name Save reads back.
				DbRecord record = new DbRecord(this.dbAccess, "WfDefine", flowId);
				
				store.Add(record.ToDataForm("Basic"));
			}
			catch(DbException ex)	
			{
		    	base.ErrorHandle(ex);
			}

			return store;			
		}
		
		
		private DataStore Save() 
		{
			try 
			{	
				DataForm form = base.RequestDs.Forms("Basic");

                // The key comes from the posted form's Id field, not from FlowId, so the client
                // must send Id inside the Basic form. SetData copies the form's values onto the
                // record before Update writes them.
                DbRecord record = new DbRecord(this.dbAccess, "WfDefine", form.GetValue("Id"));
				record.SetData(form);
				record.Update();

				return DbTool.GetResultDs(DbResult.NoError);
			}		
			catch(DbException ex)	
			{
				// The error code and message come back in the normal response store, so the client
				// learns of the failure from the result it reads.
				return DbTool.GetResultDs(ex.Result, ex.ErrorMsg);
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
