/*
 * Serves the layout definition of a flow. For the default and query actions, Select reads the
 * WfFlow record for FlowId, then the WfDefine record named by its DefineId. It returns DefineXml
 * converted from LayoutDefine, together with the whole definition as form "Basic". A non-submit
 * request gets the DataStore written as raw text, and the response is ended. A submit request
 * receives it as ResponseDs.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Goodway.Web;
using Goodway.Data;
using Goodway.Public;

namespace workflow.businessframe
{
	/// <summary>
	/// FlowLayOut 的摘要说明。
	/// </summary>
	public class FlowLayOut :  PageBase
	{
		private DbAccess dbAccess=new DbAccess(Config.Get("System","AdminCntString"));

		protected System.Web.UI.WebControls.TextBox TextBox1;
		private void Page_Load(object sender, System.EventArgs e)
		{
			DataStore rds=null;
			// Any other action leaves rds null. A non-submit request then gets the text null, and
			// a submit request gets an empty DataStore.
			switch(RequestAction.ToLower())
			{
				case "default":
				case "query":
					rds=Select();
					break;
			}
			
			if(!IsSubmit)
			{
				if(rds==null)
					Response.Write("null");
				else
					Response.Write(rds.ToString());
				// Response.End stops the page, so nothing is written after the raw text.
				Response.End();
			}
			else 
			{
				if(rds==null)
					ResponseDs = new DataStore();
				else
					ResponseDs =rds;
			}
		}
		private DataStore Select()
		{
			DbRecord defineInfo=null;
			DataStore res=new DataStore();

			// 获得表单对应的实体串
			string flowId = RequestDs["FlowId"];
			// FlowId is echoed back in the result.
			res["FlowId"]=flowId;
			DbRecord flowInfo=new DbRecord(dbAccess,"WfFlow",flowId);
			try
			{
				// The flow's DefineId column selects the definition record. A DbException here is
				// passed to ErrorHandle.
				defineInfo=new DbRecord(dbAccess,"WfDefine",flowInfo["DefineId"]);
			}
			catch (DbException e)
			{
				ErrorHandle(e);
			}
			string xml=defineInfo["LayoutDefine"];
			DataParam defineXml = new DataParam("DefineXml","");
			// An empty LayoutDefine leaves DefineXml empty.
			if(xml!="")
				defineXml.SetXmlValue(Goodway.Workflow.WfConvert.OldToNew(xml));

			res.Add(defineXml);
			try
			{
				res.Add(defineInfo.ToDataForm("Basic"));
			}
			catch(DbException e)
			{
				ErrorHandle(e);
				
			}
			return res;
		}

		#region Web 窗体设计器生成的代码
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
			Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
