/*
 * Returns the task opinions of a flow. The response holds the opinions as list "Default", the
 * query form that produced them, and a "Result" enum. That enum merges the submit and reject types
 * with one extra reject entry. A DbException is passed to ErrorHandle.
 */
using System;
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
	/// TaskAdvice 的摘要说明。
	/// </summary>
	public class TaskAdvice : PageBase
	{
		private DbAccess dbAccess = new DbAccess(Config.Get("System","AdminCntString"));
		private void Page_Load(object sender, System.EventArgs e)
		{
			string flowId = RequestDs["FlowId"];
			ResponseDs = new DataStore();

			try
			{
				// A posted "Query" form takes precedence. Without one, WfFlow builds a default
				// form from FlowId. The form is sent back so the client can reuse it.
				DataForm queryForm=RequestDs.Forms("Query");
				if(queryForm==null)
					queryForm=WfFlow.GetTaskIdeaQueryForm(flowId);
				
				DataList taskIdea=WfFlow.GetTaskIdea(dbAccess,queryForm);
				taskIdea.SetName("Default");
				ResponseDs.Add(taskIdea);
				ResponseDs.Add(queryForm);

				DataEnum SubmitType=DbEnum.Get(dbAccess,"WorkFlow.SubmitType");
				DataEnum RejectType=DbEnum.Get(dbAccess,"WorkFlow.RejectType");
				// The extra reject entry with value F is added before the merge. Result therefore
				// has one more item than the plain SubmitType and RejectType pair.
				RejectType.AddItem("不同意","F");
				// The enums are merged by joining their XML and loading it into a new DataEnum,
				// with submit items first.
				string xml=SubmitType.GetXmlValue();
				xml+=RejectType.GetXmlValue();
				SubmitType=new DataEnum();
				SubmitType.SetXmlValue(xml);
				ResponseDs.Add(SubmitType,"Result");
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
