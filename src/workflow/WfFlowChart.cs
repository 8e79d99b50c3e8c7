/*
 * Returns a workflow definition's chart layout and basic fields for the FlowId in the request.
 * Page_Load runs Select only for "default" or "query" actions, in any letter case. A non-submit
 * request writes the result as text, or "null", and ends the response, while a submit passes it
 * back through ResponseDs.
 */
using System;
using System.Web;
using Goodway.Data;
using Goodway.Function;
using Goodway.Project;
using Goodway.Public;
using Goodway.Web;

namespace workflow
{
	public class WfFlowChart : PageBase
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			DataStore ds=null;
			string act=RequestAction.ToLower();

			switch( act )
			{
				case "default":
				case "query":
					ds=Select();
					break;
			}
							
			if(!IsSubmit)
			{
				if( ds == null ) Response.Write("null");
				else Response.Write(ds.ToString());
				Response.End();
			}
			else
			{
				// Unknown actions leave ds null, so ResponseDs gets an empty DataStore.
				if( ds == null )ResponseDs = new DataStore();
				else ResponseDs = ds;
			}

		}

		private DataStore Select()
		{
			DbRecord dr=null;
			DataStore ds=new DataStore();

			//获取参数
			string FlowId=RequestDs["FlowId"];

			ds["FlowId"]=FlowId;

			//获取流程设定内容
			try
			{
				// Reads only the Id and LayoutDefine columns of the WfDefine row keyed by FlowId.
				dr=new DbRecord(dbAccess, "WfDefine(Id,LayoutDefine)",FlowId);
			}
			catch(DbException dbe)
			{
				ErrorHandle(dbe);
			}

			//加入图形定义
			string layout=dr["LayoutDefine"];
			DataParam par = new DataParam("DefineXml","");
			// An empty layout keeps DefineXml as an empty value, with no XML parsed.
			if( layout != "" ) par.SetXmlValue(layout);
			ds.Add(par);

			//获取流程基本信息
			try
			{
				// Reloads the full row so it can be added as the form named "Basic".
				dr=new DbRecord(dbAccess, "WfDefine",FlowId);
				ds.Add(dr.ToDataForm("Basic"));
			}
			catch(DbException dbe)
			{
				ErrorHandle(dbe);
			}

			return ds;
		}
		

		#region Web 窗体设计器生成的代码
    
		private DbAccess dbAccess = new DbAccess(Goodway.Public.Config.Get("System","AdminCntString"));
		
		protected override void OnInit(EventArgs e)
		{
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
