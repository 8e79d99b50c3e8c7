/*
 * Loads and saves the layout definition XML held in the LayoutDefine column of a WfDefine row. For
 * "default" or "query", Select returns the FlowId, the layout as an XML parameter named DefineXml,
 * and the full row as a Basic form. For "save", Save writes a posted DefineXml back to the row
 * named by FlowId. The DefineXml name is used in both directions, so the parameter the client
 * receives is the one it posts back.
 */
namespace workflow.customformflowdefine
{
    using Goodway.Data;
    using Goodway.Public;
    using Goodway.Web;
    using System;
	
    
    public class WfLayout : PageBase
    {
		private DbAccess dbAccess = new DbAccess(Config.Get("System", "AdminCntString"));

		protected System.Web.UI.WebControls.TextBox TextBox1;
	
	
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
			DbRecord defineRecord = null;
			DataStore store = new DataStore();
			
			string flowId = base.RequestDs["FlowId"];
			// FlowId is echoed in the store, so the client has it for the later save request.
			store["FlowId"] = flowId;
			
			try	
			{
				defineRecord = new DbRecord(this.dbAccess, "WfDefine(Id,LayoutDefine)", flowId);
			}
			catch(DbException ex)	
			{
		    	base.ErrorHandle(ex);
			}
			
			//初始化布局
			string layoutDefine = defineRecord["LayoutDefine"];
			
			DataParam defineXml = new DataParam("DefineXml", "");
			// An empty LayoutDefine leaves DefineXml with an empty value, and only non-empty text
			// is set as XML, so a flow without a layout still returns the parameter.
			if (layoutDefine != "") defineXml.SetXmlValue(layoutDefine);
			
			store.Add(defineXml);
			
			try	
			{				
				//记录信息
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
				string defineXml = base.RequestDs.Params("DefineXml").GetXmlValue();

	     		DbRecord defineRecord = new DbRecord(this.dbAccess, "WfDefine(Id,LayoutDefine)", base.RequestDs["FlowId"]);	     
				// Update runs only when the posted XML differs from the stored text, so posting an
				// unchanged layout writes nothing and still reports NoError.
				if (defineRecord["LayoutDefine"] != defineXml)
				{
					defineRecord["LayoutDefine"] = defineXml;
					defineRecord.Update();
				}
					
				return DbTool.GetResultDs(DbResult.NoError);
			}		
			catch(DbException ex)	
			{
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
