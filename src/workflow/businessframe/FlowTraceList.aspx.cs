/*
 * Shows the approval trace of a flow and answers URL lookups for it. The default and query actions
 * render the WfDetailList of FlowId into DetailTableHTML. The geturl action returns a success
 * result that carries the flow's RelateType as URL. Button1 opens FlowLayOut.aspx for the same
 * FlowId.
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
	/// FlowTraceList 的摘要说明。
	/// </summary>
	public class FlowTraceList : PageBase
	{		
		private DbAccess admindbAccess = new DbAccess(Config.Get("System","AdminCntString"));
		private const string spanTemple="<SPAN style=\"width:50;display\"></SPAN>";
		protected  string DetailTableHTML="";
		protected System.Web.UI.WebControls.Button Button1;

		
		private void Page_Load(object sender, System.EventArgs e)
		{
			DataStore rds=null;
			// Default and query leave rds null. A submit request then gets an empty DataStore and
			// the rendered page. A non-submit request gets only the text null.
			switch(RequestAction.ToLower())
			{
				case "default":
				case "query":
					Select();
					break;
				case "geturl":
					rds = GetURL();
					break;
			}

			if(!IsSubmit)
			{ 
				if(rds==null)
					Response.Write("null");
				else
					Response.Write(rds.ToString());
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

		private void Select()
		{
			// FlowId is read from the HTTP request here, while GetURL reads it from RequestDs.
			WfDetailList detailList=new WfDetailList(Request["FlowId"]);
			DetailTableHTML=detailList.detailTable.ToString();
		}

		private DataStore GetURL()
		{
			// The result starts as a success result, and URL is filled from the RelateType column
			// of the WfFlow record.
			DataStore data = Goodway.Data.DbTool.GetResultDs(DbResult.SUCCESS);
			DbRecord flow=new DbRecord(admindbAccess,"WfFlow",RequestDs["FlowId"]);
			data["URL"]=flow["RelateType"];

			return data;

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
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Button1_Click(object sender, System.EventArgs e)
		{
			// The FlowId request value is appended as-is to the redirect URL.
			Response.Redirect("FlowLayOut.aspx?FlowId="+Request["FlowId"]);		
		}
	}
}
