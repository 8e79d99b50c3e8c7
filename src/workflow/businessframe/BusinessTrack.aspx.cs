/*
 * Builds the tracking view for one business record. It loads the work-list rows whose RelateId
 * contains the requested value. It then loads the task definitions and approval details of the
 * flow those rows belong to, and the diagram XML of the definition named by WfId. Results are
 * added to ResponseDs as WorkList, TaskList, FormUrl, TaskDefineId and DefineXml. The approval
 * table is rendered into DetailTableHTML. A DbException at any step goes to ErrorHandle, and
 * ResponseDs keeps only what was added before the failure.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Goodway.Data;
using DataList = Goodway.Data.DataList;
using Goodway.Web;
using Goodway.Public;
using Goodway.Workflow;

namespace workflow.businessframe
{
	/// <summary>
	/// BusinessTrack 的摘要说明。
	/// </summary>
	public class BusinessTrack : PageBase
	{
		private DbAccess dbAccess = new DbAccess(Config.Get("System","AdminCntString"));
		private const string spanTemple="<SPAN style=\"width:50;display\"></SPAN>";
		protected  string DetailTableHTML="";

		private void Page_Load(object sender, System.EventArgs e)
		{
			string relateId = RequestDs["RelateId"];
			// Single quotes are doubled because RelateId is placed inside quoted SQL literals
			// below. A null RelateId becomes "", which gives the pattern '%%' and matches every
			// non-null RelateId.
			string safeRelateId = relateId == null ? "" : relateId.Replace("'","''");
			ResponseDs = new DataStore();

			try
			{
				//获得流程例表信息
				DbTable worklistTable = new DbTable(dbAccess,"WfWorkList(Id,FlowId,TaskName,FlowName,RelateName,RelateType,ExecUrl,OwnerUserName,CreateTime,FinishTime,ResultName,Advice,State)"," CreateTime", " relateid like '%" +  safeRelateId + "%'");
				DataList worklist = worklistTable.SelectDataList();
				ResponseDs.Add(worklist,"WorkList");

				// flowId drives both the WfTask query and WfDetailList further down.
				string flowId=dbAccess.QueryValue("SELECT DISTINCT FlowId FROM WfWorkList WHERE RelateId LIKE '%" + safeRelateId + "%'" ).ToString();

				//获得任务定义信息
				DataTable dt=dbAccess.QueryDataTable("SELECT * FROM WfTask WHERE FlowId='"+flowId.Replace("'","''")+"'");
				DataList tasklist=Goodway.Data.DbTool.DataTableToDataList(dt);
				ResponseDs.Add(tasklist,"TaskList");

				//获得流程正在执行的Url
				if (worklist.GetItemCount()>0)
					ResponseDs["FormUrl"]=worklist.GetItem(0).GetAttr("ExecUrl");
				else
					ResponseDs["FormUrl"]="";

				// TaskDefineId is always sent empty from this page.
				ResponseDs["TaskDefineId"]="";

				//查询出流程正在执行路径定义defineXml串
				string defineId=RequestDs["WfId"];
				// The definition is chosen by the WfId request value, not by the flowId found
				// above.
				DbRecord define=new DbRecord(dbAccess,"WfDefine(LogicDefine)",defineId);
				string logicDefine=define["LogicDefine"];
				DataParam defineXml=new DataParam("DefineXml","");
				// An empty LogicDefine leaves DefineXml empty. Otherwise the stored text is passed
				// through WfConvert.OldToNew before it is loaded as XML.
				if(logicDefine!="")
					defineXml.SetXmlValue(Goodway.Workflow.WfConvert.OldToNew(logicDefine));	
				ResponseDs.Add(defineXml);

				//显示审批意见明细
				WfDetailList detailList=new WfDetailList(flowId);
				// The approval table is kept as an HTML string for the page to output.
				DetailTableHTML=detailList.detailTable.ToString();
			}
			catch (DbException e1)
			{
				ErrorHandle(e1.Result,e1.ErrorMsg);
			}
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
