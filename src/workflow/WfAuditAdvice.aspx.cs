/*
 * Handles the audit-advice form of one workflow item and answers with a DataStore. Page_Load first
 * runs Outgoing: when ItemId is given, it adds the task state, the outgoing routes and a Result
 * list that maps each route name to its flag. The action then loads the WfAudit record, saves it,
 * or saves it and submits the item. The shared myStore collects all of this, becomes ResponseDs,
 * and is also written out as text when the request is not a submit.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Goodway.Web;
using Goodway.Function;
using Goodway.WebService;
using Goodway.Public;
using Goodway.Data;
using DataList = Goodway.Data.DataList;
using Goodway.Workflow;

namespace workflow
{
	/// <summary>
	/// 办理意见的窗体
	/// </summary>
	public class WfAuditAdvice : PageBase
	{
        /// <summary>
        /// Connection for WfAudit records and work items, read from AdminCntString in the System
        /// section of the configuration.
        /// </summary>
        DbAccess myAccess = new DbAccess(Config.Get("System","AdminCntString"));
        DataStore myStore = new DataStore();

		private void Page_Load(object sender, System.EventArgs e)
		{
			this.Outgoing();
			switch(this.RequestAction.ToLower())
			{
				case "select":
				case "default":
					this.Select();
					break;
				case "save":
					this.Save();
					break;
				case "submit":
					// Submit runs after Save, so the advice record is stored before the item moves
					// on. Each of the two calls adds its own result parameter.
					this.Save();
					this.Submit();
					break;
				default:
					break;
			}
			this.ResponseDs = myStore;

			if (!this.IsSubmit)
			{
				Response.Write(myStore.ToString());
				Response.End();
			}
		}
		
		#region private functions

		/// <summary>
		/// 按流程定义预置处理意见分类
		/// </summary>
		private void Outgoing()
		{
			if(this.RequestDs["ItemId"]==null || this.RequestDs["ItemId"]=="")
				return;
			WorkItem workitem = new WorkItem(this.RequestDs["ItemId"]);
			DataList dl = workitem.TaskDefine.OutgoingList;
			myStore.Add(new DataParam("State",workitem.Task["State"]));
			myStore.Add(dl);

			string condition="";
			DataEnum de = new DataEnum();
			// Each outgoing route becomes one enum entry, with its Name as the text and its
			// Condition, reduced by WfTaskDefine.Flag, as the value.
			for(int i=0;i<dl.GetItemCount();i++)
			{
				condition = dl.GetItem(i).GetAttr("Condition");
				condition = WfTaskDefine.Flag(condition);
				de.AddItem(dl.GetItem(i).GetAttr("Name"),condition);
			}
			de.SetName("Result");
			myStore.Add(de);
		}

		///<summary>
		///选择表单数据集
		/// </summary>
		private void Select()
		{
			try
			{	
				String id=RequestDs["Id"];
				DataForm basic = null;
				// A missing or empty Id gives an empty form named Basic. Otherwise the WfAudit row
				// with that Id is loaded into the form.
				if(id==""||id==null)
				{
					basic = new DataForm();
					basic.SetName("Basic");
				}
				else
				{
					DbRecord rd = new DbRecord(myAccess,"WfAudit",id);
					basic=rd.ToDataForm("Basic");
				}
				myStore.Add(basic);
				myStore["Id"]=id;
				myStore["FlowId"]=RequestDs["FlowId"];
				myStore["ItemId"]=RequestDs["ItemId"];
			}
			catch(DbException e)
			{
				this.ErrorHandle(e);
			}			
		}

		/// <summary>
		/// 提交流转下一个活动
		/// </summary>
		private void Submit()
		{
			try
			{
				WorkItem workitem = new WorkItem(RequestDs["ItemId"]);
				DataStore dstore = new DataStore();
				DataParam dpResult = new DataParam("Result",RequestDs["Result"]);
				DataParam dpAdvice = new DataParam("Advice",RequestDs["Advice"]);
				DataParam dpNotion = new DataParam("Notion",RequestDs["Notion"]);
				dstore.Add(dpResult);
				dstore.Add(dpAdvice);
				dstore.Add(dpNotion);

				workitem.Submit(dstore);
				String flowid = workitem.Flow["Id"].ToString();
				myStore.Add(DbTool.GetResultParam(0));
			}
			catch(DbException e)
			{
				// A DbException is reported as result code 2 with its message instead of being
				// thrown.
				myStore.Add(DbTool.GetResultParam(2,e.Message));
			}
		}

		/// <summary>
		/// 保存表单数据集
		/// </summary>
		private void Save()
		{		
			try
			{				
				DataForm basic = RequestDs.Forms("Basic");
				DbRecord rd = null;
                String WorkItemId = basic.GetValue("WorkItemId");
				String id=RequestDs["Id"];
				// Without an Id, the new WfAudit row takes its key from IdFactory under
				// System.WfAudit, and that new Id is echoed back in myStore.
				if(id==""||id==null)
				{
					rd = new DbRecord(myAccess,"WfAudit");
					id = IdFactory.Get("System.WfAudit");
				}
				else
					rd = new DbRecord(myAccess,"WfAudit",id);
				
				rd.SetData(basic);
				rd.Update(id);
				myStore["Id"]=id;
				myStore.Add(DbTool.GetResultParam(0));
			}
			catch(DbException e)
			{
				myStore.Add(DbTool.GetResultParam(2,e.Message));
			}
		}		
		#endregion

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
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
