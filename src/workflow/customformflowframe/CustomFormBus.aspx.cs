/*
 * Serves the approval page of a custom-form workflow task: Page_Load picks an action from the
 * request and loads the task, saves an advice, submits to the next step, ends the flow or looks up
 * candidate users. Select reads the work item and its flow's XML logic definition, fills in
 * next-step details on each outgoing line, and renders one button per line into the two protected
 * StringBuilders. Every other action wraps a work-item or database call in a result DataStore and
 * turns a DbException into an error result. When the request is not a submit, the DataStore is
 * written out as text and the response ends.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Xml;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Goodway.Web;
using Goodway.Data;
using DataList = Goodway.Data.DataList;
using Goodway.WebService;
using Goodway.Function;
using Goodway.Public;
using Goodway.Workflow;

namespace workflow.customformflowframe
{
	public class CustomFormBus : Goodway.Web.PageBase
	{
		/// <summary>
		/// Every workflow, work-list and user query in this page goes through this connection.
		/// </summary>
		private DbAccess admindbAccess = new DbAccess(Config.Get("System", "AdminCntString"));
		private DbAccess datadbAccess = new DbAccess(Config.Get("System", "MarketCntString"));
		protected System.Web.UI.HtmlControls.HtmlGenericControl title;
		protected System.Web.UI.HtmlControls.HtmlGenericControl FormFrame;
		/// <summary>
		/// Holds buttons for lines of any type except OuterLink. Only Select fills it, through
		/// DrawSingleButton. Each button starts with "&amp;nbsp;".
		/// </summary>
		protected System.Text.StringBuilder buttonStrong = new System.Text.StringBuilder();
		protected System.Text.StringBuilder buttonWeak = new System.Text.StringBuilder();

		private void Page_Load(object sender, System.EventArgs e)
		{
			//缺省为空
			DataStore ds = null;

			// The match ignores case. An unknown action leaves ds null.
			switch(RequestAction.ToLower()) 
			{
				case "default":
				case "query": ds = Select();break;
				case "save": ds = Save();break;
				case "submit": ds = Submit();break;
				case "end": ds = End();break;
                case "getuserlist": ds = GetExecuter(); break;
			}

			//不提交时返回字符串
			if(!IsSubmit)
			{
				// A null result is written as the text "null", so the caller always gets a body.
				// Response.End stops the page, so the ResponseDs assignment below runs only for
				// submits.
				if(ds==null) Response.Write("null");
				else Response.Write(ds.ToString());
				Response.End();
			}

			// On a submit, ResponseDs is never null; it is an empty store when the action was
			// unknown.
			if(ds == null) ResponseDs = new DataStore();
			else ResponseDs = ds;
		}

		private DataStore Select()
		{
			DataStore ds = new DataStore();
			string workItemId = RequestDs["WorkItemId"];
			ds["WorkItemId"] = workItemId;

			//审批人处理
			WorkItem workItem = new WorkItem(admindbAccess, workItemId);
			ds["Advice"] = workItem["Advice"];
			ds["TaskDefineId"] = workItem["TaskDefineId"];
			ds["FlowId"] = workItem["FlowId"];
			ds["ExecUrl"] = workItem["ExecUrl"];
			// RelateId is split on '&'. The first part is the form id, and a second part, if
			// present, chooses which work list is loaded below. For example, "F1&ABCDEFGH" gives
			// FormId F1 and relate part ABCDEFGH.
			string[] relateIdArray = workItem["RelateId"].Split(new char[] {'&'});
			ds["FormId"] = relateIdArray[0];
			WfFlow wfFlow = new WfFlow(admindbAccess, workItem["FlowId"]);
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(wfFlow["LogicDefine"]);
			// Finds the current task's Element by its ID in the flow's LogicDefine XML. Its
			// outgoing lines and parameters drive the buttons.
			XmlNode xmlNode = xmlDoc.SelectSingleNode("//Element[@ID='"
				+ workItem["TaskDefineId"] + "']");
			WfTaskDefine wfTaskDefine = new WfTaskDefine((XmlElement)xmlNode);
			DataList dlLines = wfTaskDefine.OutgoingList;
			DataList dlHis = wfFlow.ExecutorHistroy();
			DataList dlParaList = wfTaskDefine.ParameterList;
			DataItem diLine, diNode;
			for(int i = 0; i < dlLines.GetItemCount(); i++)
			{
				diLine = dlLines.GetItem(i);
				//获取属性
				diLine.SetAttr("Flag", WfTaskDefine.Flag(diLine.GetAttr("Condition")));
				diNode = dlParaList.GetItem("Key", diLine.GetAttr("Flag"));
				if(diNode != null && diNode.GetAttr("DefaultValue").Trim() != "") continue;

				// Gives a string like "u1,u2:n1,n2" of whoever ran the target task earlier in this
				// flow.
				diLine.SetAttr("NextHisUser", GetHisByTaskId(dlHis, diLine.GetAttr("TaskId")));
				// A target of "END", in any case, closes the flow with single dispatch and no next
				// task name.
				if(diLine.GetAttr("TaskId").ToUpper() == "END")
				{
					diLine.SetAttr("DispatchType", "Single");
					diLine.SetAttr("NextName", "");
					diLine.SetAttr("IsEnd", "T");
				}
				else
				{
					wfTaskDefine = wfFlow.GetTaskDefine(diLine.GetAttr("TaskId"));
					XmlNode allowSelectNode = xmlDoc.SelectSingleNode("//Element[@ID='"
						+ diLine.GetAttr("TaskId") + "']/Params/IsAllowSelectUser");
					// IsAllowSelectUser is "F" only when the XML parameter is "F", and "T"
					// otherwise. A non-blank value on the task definition then overrides both.
					if(allowSelectNode != null && allowSelectNode.InnerText.Trim() == "F")
						diLine.SetAttr("IsAllowSelectUser", "F");
					else diLine.SetAttr("IsAllowSelectUser", "T");
					if(wfTaskDefine.IsAllowSelectUser != null
						&& wfTaskDefine.IsAllowSelectUser.Trim() != "")
						diLine.SetAttr("IsAllowSelectUser", wfTaskDefine.IsAllowSelectUser);
					diLine.SetAttr("DispatchType", wfTaskDefine.DispatchType == null ? "Single" : wfTaskDefine.DispatchType);
					// The line's own TaskName takes priority over the target task's name.
					diLine.SetAttr("NextName", diLine.GetAttr("TaskName") == "" ? wfTaskDefine.Name : diLine.GetAttr("TaskName"));
					diLine.SetAttr("ExecutorType", wfTaskDefine.ExecutorType == null ? "" : wfTaskDefine.ExecutorType);
					diLine.SetAttr("Executor", wfTaskDefine.Executor == null ? "" : wfTaskDefine.Executor);
					// A target of type EndTask also marks the line as ending the flow.
					if(wfTaskDefine.Type == "EndTask") diLine.SetAttr("IsEnd", "T");
					else diLine.SetAttr("IsEnd", "F");
				}
				DrawSingleButton(diLine);
			}

			// Each button begins with "&nbsp;", which is 6 characters, so removing the first 6
			// drops the leading separator. The length check passes only once at least one button
			// was appended.
			if(buttonStrong.Length > 10) buttonStrong.Remove(0, 6);
			if(buttonWeak.Length > 10) buttonWeak.Remove(0, 6);
			ds.Add(dlHis, "Result");

			//加载历史流程列表
			DbTable dbTable;
			// When the relate part exists and is exactly 8 characters, work-list rows whose
			// RelateId contains it are loaded. Otherwise the rows of this flow are loaded. Both
			// branches order rows by CreateTime.
			if(relateIdArray.Length > 1 && relateIdArray[1].Length == 8)
			{
				string relateId = relateIdArray[1];
				dbTable = new DbTable(admindbAccess, "WfWorkList(Id,FlowId,TaskId,TaskName,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,ResultName,Advice,State)"
													, " CreateTime", " RelateId like '%" + relateId + "%'");
			}
			else
				dbTable = new DbTable(admindbAccess, "WfWorkList(Id,FlowId,TaskName,TaskId,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,ResultName,Advice,State)"
													, " CreateTime", " FlowId='" + workItem["FlowId"] + "'");
			DataList dlWorkList = dbTable.SelectDataList();
			ds.Add(dlWorkList, "WorkList");
			// Produces a title such as "TaskName(RelateName)".
			ds["TitleName"] = workItem["TaskName"] + "(" + workItem["RelateName"] + ")";

			ds["IsConsignAudit"] = "F";
			// For a consigned item, this walks up the ConsignParentId chain while each parent's
			// DispatchType is Consign. It sets IsConsignAudit to "T" at the first parent whose
			// ConsignType is "2". The first parent is always loaded before any check, and the loop
			// ends only when the chain reaches a non-Consign item.
			if(workItem["ConsignParentId"] != ""
				&& workItem["DispatchType"] == "Consign")
			{
				string parentId = workItem["ConsignParentId"];
				WorkItem parentWorkItem;
				do
				{
					parentWorkItem = new WorkItem(admindbAccess, parentId);
					if(parentWorkItem["ConsignType"] == "2")
					{
						ds["IsConsignAudit"] = "T";
						break;
					}
					parentId = parentWorkItem["ConsignParentId"];
				}
				while(parentWorkItem["DispatchType"] == "Consign");
			}
			return ds;
		}

		//画按钮
		private void DrawSingleButton(DataItem di)
		{
			// OuterLink lines go to the weak group and all others to the strong group. The first
			// ExecuteSubmit argument tells the client which group the button belongs to.
			if(di.GetAttr("Type") == "OuterLink")
			{
				buttonWeak.Append("&nbsp;<BUTTON class=\"jcbutton\" onclick=\"");
				buttonWeak.Append("ExecuteSubmit('Weak','");
				// Arguments are passed in this order: TaskId, Flag, IsEnd, NextHisUser, NextName,
				// DispatchType, Name, ExecutorType, Executor, IsAllowSelectUser. Both branches
				// must keep this same order.
				buttonWeak.Append(di.GetAttr("TaskId"));
				buttonWeak.Append("','");
				buttonWeak.Append(di.GetAttr("Flag"));
				buttonWeak.Append("','");
				buttonWeak.Append(di.GetAttr("IsEnd"));
				buttonWeak.Append("','");
				buttonWeak.Append(di.GetAttr("NextHisUser"));
				buttonWeak.Append("','");
				// Single quotes are removed from the name because every argument sits inside a
				// single-quoted script string.
				buttonWeak.Append(di.GetAttr("NextName").Replace("'", ""));
				buttonWeak.Append("','");
				buttonWeak.Append(di.GetAttr("DispatchType"));
				buttonWeak.Append("','");
				buttonWeak.Append(di.GetAttr("Name"));
				buttonWeak.Append("','");
				buttonWeak.Append(di.GetAttr("ExecutorType"));
				buttonWeak.Append("','");
				buttonWeak.Append(di.GetAttr("Executor"));
				buttonWeak.Append("','");
				buttonWeak.Append(di.GetAttr("IsAllowSelectUser"));
				buttonWeak.Append("');");
				buttonWeak.Append("\" type=\"button\" jctype=\"jcbutton\">");
				buttonWeak.Append(di.GetAttr("Name"));
				buttonWeak.Append("</BUTTON>");
			}
			else
			{
				buttonStrong.Append("&nbsp;<BUTTON class=\"jcbutton\" onclick=\"");
				buttonStrong.Append("ExecuteSubmit('Strong','");
				buttonStrong.Append(di.GetAttr("TaskId"));
				buttonStrong.Append("','");
				buttonStrong.Append(di.GetAttr("Flag"));
				buttonStrong.Append("','");
				buttonStrong.Append(di.GetAttr("IsEnd"));
				buttonStrong.Append("','");
				buttonStrong.Append(di.GetAttr("NextHisUser"));
				buttonStrong.Append("','");
				buttonStrong.Append(di.GetAttr("NextName").Replace("'", ""));
				buttonStrong.Append("','");
				buttonStrong.Append(di.GetAttr("DispatchType"));
				buttonStrong.Append("','");
				buttonStrong.Append(di.GetAttr("Name"));
				buttonStrong.Append("','");
				buttonStrong.Append(di.GetAttr("ExecutorType"));
				buttonStrong.Append("','");
				buttonStrong.Append(di.GetAttr("Executor"));
				buttonStrong.Append("','");
				buttonStrong.Append(di.GetAttr("IsAllowSelectUser"));
				buttonStrong.Append("');");
				buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\">");
				buttonStrong.Append(di.GetAttr("Name"));
				buttonStrong.Append("</BUTTON>");
			}
		}

		private DataStore Save()
		{
			try
			{
				DataStore ds = DbTool.GetResultDs(DbResult.Success);
				string workItemId = RequestDs["WorkItemId", ""];
				string advice = RequestDs["Advice", ""];
				WorkItem workItem = new WorkItem(admindbAccess, workItemId);
				// The advice is stored only while the work item is still New. IsValid tells the
				// client whether it was saved, and the result stays Success either way.
				if(workItem["State"] == "New")
				{
					workItem.SaveAdvice("", "", advice);
					ds["IsValid"] = "T";
				}
				else ds["IsValid"] = "F";
				return ds;
			}
			catch(DbException e)
			{
				return DbTool.GetResultDs(e.Result, e.ErrorMsg);
			}
		}

        /// <summary>
        /// Returns the users behind a comma-separated executor list of a given type, as a list
        /// named UserList. Flag is "False" when nothing is found.
        /// </summary>
        private DataStore GetExecuter()
        {
            try
            {
                DataStore ds = DbTool.GetResultDs(DbResult.Success);
                string executer = RequestDs["Executer", ""];
                string executerType = RequestDs["ExecuterType", ""];
                string sql = "";
                DataList dl = new DataList();
                if (executer.Trim() != "")
                {
                    sql = "";
                    string[] Executers = executer.Split(new char[] { ',' });
                    foreach (string exe in Executers)
                    {
                        // Each id is quoted and its apostrophes doubled, so "a,b'c" becomes
                        // 'a','b''c', with one trailing comma that is removed next.
                        sql = sql + "'" + exe.Replace("'", "''") + "',";
                    }
                    sql = sql.Remove(sql.Length - 1, 1);
                    switch (executerType)
                    {
                        // SysRole and OrgRole both match users through their OgUserProperty
                        // property. SysUser matches user Ids directly. Any other type leaves the
                        // list empty.
                        case "SysRole":
                            sql = "select * from OgUser where Id in (select UserId from OgUserProperty where property in (" + sql + "))";
                            dl = new DbTool(admindbAccess).SelectList(sql);
                            break;
                        case "OrgRole":
                            sql = "select * from OgUser where Id in (select UserId from OgUserProperty where property in (" + sql + "))";
                            dl = new DbTool(admindbAccess).SelectList(sql);
                            break;
                        case "SysUser":
                            sql = "select * from OgUser where Id in (" + sql + ")";
                            dl = new DbTool(admindbAccess).SelectList(sql);
                            break;
                        default:
                            break;
                    }

                }
                else
                {
                    ds["Flag"] = "False";
                }

                // A blank executor string also ends here with an empty list, so Flag is "False" on
                // both paths.
                if (dl.GetItemCount() > 0)
                {
                    dl.SetName("UserList");
                    ds.Add(dl);
                }
                else
                {
                    ds["Flag"] = "False";
                }

                return ds;
            }
            catch (DbException e)
            {
                return DbTool.GetResultDs(e.Result, e.ErrorMsg);
            }
        }
		
		//处理流程提交时,添加审批意见
		private DataStore Submit()
		{
			try
			{
				DataStore ds = DbTool.GetResultDs(DbResult.Success);
				string workItemId = RequestDs["WorkItemId"];
				WorkItem workItem = new WorkItem(admindbAccess, workItemId);

				DataStore datastore = new DataStore();
				// Copies the chosen outcome, the advice and the dispatch type from the request
				// into the store passed to the work item.
				datastore["Result"] = RequestDs["Result"];
				datastore["ResultId"] = RequestDs["ResultId"];
				datastore["ResultName"] = RequestDs["ResultName"];
				datastore["Advice"] = RequestDs["Advice"];
				datastore["DispatchType"] = RequestDs["DispatchType"];

				string executerId = "";
				string executerName = "";
				DataList inExecuters = new DataList();
				DataList dl = RequestDs.Lists("AuditUser");
				// Builds comma lists of AuditUser ids and names. Name is used when UserName is
				// blank. Trailing commas are trimmed before TaskExecutor fills inExecuters for the
				// chosen result.
				for(int i = 0; i < dl.GetItemCount(); i++) 
				{
					executerId = executerId + dl.GetValue(i, "Id") + ",";
					executerName += (dl.GetValue(i, "UserName") == "" ? dl.GetValue(i, "Name") + "," : dl.GetValue(i, "UserName") + ",");
				}
				WorkItem.TaskExecutor(RequestDs["ResultId"], executerId.TrimEnd(new char[]{','}), executerName.TrimEnd(new char[]{','}), inExecuters);
				datastore.Add(inExecuters, "TaskExecutor");

                //意见被打回时是否发送消息
                string sendMessage = RequestDs["SendMessage", "F"];
                if (sendMessage == "T")
                {
                    //审批通知消息：
                    //需发送的用户信息
                    WfFlow wfFlow = new WfFlow(admindbAccess, workItem["FlowId"]);  //获取流程的信息
                    // executerId still ends with a comma, so the current user is appended as the
                    // last id, as in "u1,u2,me".
                    executerId += UserState.UserId;
                    string excuterIdList = wfFlow.ExecutorDistinct(executerId);  //排除相同用户
                    // The rejection notice is sent only when the distinct list is non-empty.
                    if (excuterIdList != "")
                    {
                        MessageClient.EasySendNewMessage(admindbAccess, wfFlow["Name"] + "-" + wfFlow["RelateName"], "", excuterIdList,
                            wfFlow["Name"] + "-" + wfFlow["RelateName"] + " 流程审批被打回，任务已发送到相关人员！意见批示：" + datastore["Advice"],
                            "high", "none", "either",
                            UserState.UserId, UserState.UserName, "");
                    }
                }
                
				string submitResult = "";
				// "Weak" selects Submit_Free, which matches the buttons drawn for OuterLink lines.
				// Any other value uses the normal Submit.
				if(RequestDs["FuncType", ""] == "Weak") 
					submitResult = workItem.Submit_Free(datastore);
				else submitResult = workItem.Submit(datastore);
				// IsFlag is "T" when the submit reports "end", in any case.
				if(submitResult.ToLower().Equals("end")) ds["IsFlag"] = "T";
				else ds["IsFlag"] = "F";
				return ds;
			}
			catch(DbException e)
			{
				return DbTool.GetResultDs(e.Result, e.ErrorMsg);
			}
		}

		private DataStore End()
		{
			try
			{
				string workItemId = RequestDs["WorkItemId"];
				WorkItem workItem = new WorkItem(admindbAccess, workItemId);

				// Ends the whole flow that this work item belongs to.
				workItem.EndFlow();
				return DbTool.GetResultDs(DbResult.Success);
			}
			catch(DbException e)
			{
				return DbTool.GetResultDs(e.Result, e.ErrorMsg);
			}
		}

		/// <summary>
		/// 将任务执行历史表转化为Id:Name格式
		/// </summary>
		/// <param name="hisTable">任务执行历史表</param>
		/// <param name="taskDefineId">任务的ID</param>
		/// <returns></returns>
		private string GetHisByTaskId(DataList hisTable, string taskDefineId)
		{
			StringBuilder sIds = new StringBuilder();
			StringBuilder sNames = new StringBuilder();
			// Selects the history items with this TaskId. Ids and names are joined separately, so
			// two matches give "u1,u2:n1,n2" and no match gives ":".
			ArrayList al = hisTable.GetItems("//Item[@TaskId='" + taskDefineId + "']");
			foreach(DataItem di in al)
			{
				sIds.Append(di.GetAttr("ExecutorId"));
				sIds.Append(",");
				sNames.Append(di.GetAttr("ExecutorName"));
				sNames.Append(",");
			}
			return (sIds.ToString().TrimEnd(new char[]{','}) + ":"
				+ sNames.ToString().TrimEnd(new char[]{','}));
		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so Page_Load is attached before the
			// Load event fires.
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
