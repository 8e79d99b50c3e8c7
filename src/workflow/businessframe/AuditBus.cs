/*
 * Serves an audit-workflow page: Page_Load maps the request action to one handler, and each
 * handler builds a DataStore that is either written straight to the response or handed back
 * through ResponseDs on a submit. Select loads a work item, its PrjAuditInfo form and the flow's
 * XML logic definition, turns each outgoing route into a result entry and an HTML button, and
 * renders a horizontal flow graph, filling the protected button builders and graph fields on the
 * way. Save and Submit record the reviewer's decision; Submit also advances the flow and appends
 * to the form's execution trail, which GetExcuteType later reads back. GetExecuter resolves
 * candidate executors from roles or user ids, while End closes the flow and CheckSign tests for
 * pending signatures. Workflow data comes from the admin database and audit forms and products
 * from the project database.
 */
namespace workflow.businessframe
{	
	using System;
	using System.Collections;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using System.Xml;
	using System.Text;
	using System.Text.RegularExpressions;

	using Goodway.Data;
	using DataList = Goodway.Data.DataList;
	using Goodway.Web;
	using Goodway.Public;
	using Goodway.Function;
	using Goodway.Workflow;
	using Goodway.WebService;
	using Goodway.Project;

	/// <summary>
	/// Page state lives in instance fields, and ASP.NET creates a new page object per request, so
	/// the button builders and graph fields start empty on each call. Select is the only method
	/// here that fills them.
	/// </summary>
	public class AuditBus : PageBase
	{

        /// <summary>
        /// Name of the project-database user/role source used by the PrjRole case, and also the
        /// default view in the PrjRoleSelf case.
        /// </summary>
        const string PrjUserAndRole = "PrjUserAndRole";
        /// <summary>
        /// Executor type for which GetExecuter runs no query, so its user list stays empty and Flag
        /// ends as False.
        /// </summary>
        const string FlowRole="FlowRole";

		#region Page_Load

		/// <summary>
		/// The action is lower-cased before matching, so 'Query' and 'query' behave alike, and an
		/// action matching no case leaves ResultDs null. For non-submit requests the result is
		/// written as text (the literal 'null' when missing) and Response.End stops the page. For
		/// submits, ResponseDs receives an empty DataStore instead of null.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			DataStore ResultDs=null;

			string action=this.RequestAction.ToLower();
			switch(action)
			{
				case "default":
				case "query":
		            ResultDs = Select();										//执行列表任务
		            break;
				case "save":												//保存审批信息
					ResultDs=Save();
					break;
				case "submit":												//提交流程
					ResultDs=Submit();
					break;
				case "end":		                                            //手动关闭流程
					ResultDs=End();
					break;
				case "getuserlist":		                                    //获得理论办理人列表
					ResultDs=GetExecuter();
					break;
				case "gettype":
					ResultDs=GetExcuteType();
					break;
				case "isendsign":
					ResultDs=CheckSign();
					break;
			}

			if(!this.IsSubmit)
			{
				if(ResultDs==null)
					Response.Write("null");
				else
					Response.Write(ResultDs.ToString());
				Response.End();
			}else{
				if(ResultDs==null)
					ResponseDs=new DataStore();
				else
					ResponseDs=ResultDs;
			}
		}

		#endregion

		#region 各种文档处理函数

        /// <summary>
        /// Returns the value of param in url, matched case-insensitively and stopping at the next
        /// '&amp;'. Example: url 'a.aspx?FormId=7&amp;NodeId=N12' with param 'NodeId' matches
        /// 'NodeId=N12' and returns 'N12'. With no match the empty Value splits into one part, so
        /// the result is ''.
        /// </summary>
        private string GetQueryString(string url, string param)
        {
            Regex regex = new Regex(param + "=([^\\&]*)", RegexOptions.IgnoreCase);
            Match match = regex.Match(url);
            if (match.Value.Split('=').Length >= 2)
                return match.Value.Split('=')[1];
            else
                return "";
        }

        /// <summary>
        /// Doubles each single quote so the value can be placed inside a quoted SQL literal, e.g.
        /// O'Neil becomes O''Neil. A null value is returned as null.
        /// </summary>
        private string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

		/// <summary>
		/// Builds the audit view for one work item in a fixed order: saved decision, the
		/// PrjAuditInfo form with its people summary, one result entry and button per outgoing
		/// route, the related work list, the consign-audit flag, the flow graph and an empty picker
		/// list. The logic-definition XML is parsed once, and that document is reused for the start
		/// task, the current task's routes and each target's IsAllowSelectUser setting.
		/// </summary>
		private DataStore Select()
		{
            DataStore ds=new DataStore();

            string workItemId = RequestDs["WorkItemId"];
			ds["WorkItemId"]=workItemId;
	        WorkItem workItem=new WorkItem(admindbAccess,workItemId);

			// 获取工作记录表中的信息			
	        DataForm workItemForm = new DataForm();
		    // The work item's previously saved result id and advice are returned under the
		    // SubmitInfo form.
		    workItemForm.SetValue("Result", workItem["ResultId"]);
		    workItemForm.SetValue("Advice", workItem["Advice"]);
			
			ds.Add(workItemForm, "SubmitInfo");

			ds["TaskDefineId"] = workItem["TaskDefineId"];
		    ds["FlowId"]=workItem["FlowId"];
            ds["ExecUrl"] = workItem["ExecUrl"];
	        // RelateId holds '&'-separated parts: the first is the PrjAuditInfo form id, and an
	        // optional second part that is exactly 8 characters long selects the work-list query
	        // further down. Example: 'F001&T0000012' gives FormId 'F001' and key 'T0000012'.
	        string[] taskArray=workItem["RelateId"].Split('&');
	        ds["FormId"]=taskArray[0];

			//遍历任务审批单（ PrjAuditInfo ） 信息 
			DbRecord rec=new DbRecord(prjdbAccess,"PrjAuditInfo",taskArray[0]);
			DataForm dfm=rec.ToDataForm("DataForm");
			// The form's NodeId is passed as taskId, but GetFlowUser builds its summary from the
			// form id alone.
			string flowUser = GetFlowUser(taskArray[0], dfm.GetValue("NodeId"));
			dfm.SetValue("FlowUser", flowUser);
			ds.Add(dfm); 

            WfFlow flow = new WfFlow(admindbAccess, workItem["FlowId"]);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(flow["LogicDefine"]);
            // A definition without a StartTask element makes SelectSingleNode return null, so this
            // line would throw.
            startTaskId = xmlDoc.DocumentElement.SelectSingleNode("/FlowDrawDefine/Elements/Element [@Type=\"StartTask\"]").Attributes.GetNamedItem("ID").Value;
            AuditFlowDId = workItem["FlowDefineId"];

            //执行url中是否带NodeId 
            nodeId = GetQueryString(workItem["ExecUrl"], "NodeId");
            // When ExecUrl carries a NodeId, it is stored on the flow record and saved.
            // GetExecuter later reads the flow's NodeId for the project-role cases. An absent
            // parameter leaves the stored value untouched and returns '' as NodeId.
            if (nodeId != "")
            {
                flow["NodeId"] = nodeId;
                flow.Update();
            }
	        ds["NodeId"]=nodeId;

        	// Finds the current task's element by ID anywhere in the definition. Its outgoing
        	// routes and parameter list drive the loop below.
        	XmlNode taskNode = xmlDoc.SelectSingleNode("//Element[@ID='" + workItem["TaskDefineId"] + "']");
	        WfTaskDefine taskDefine = new WfTaskDefine(taskNode as XmlElement);
	        DataList list = taskDefine.OutgoingList;

			// Executor history of the flow, looked up per target task to fill NextHisUser as
			// 'ids:names'.
			DataList hisTable = flow.ExecutorHistroy();
			DataList parameterList=taskDefine.ParameterList;

			DataEnum enumResult= new DataEnum();
			DataItem fromNode=null;

			//分析输出流向信息
			for(int i=0;i<list.GetItemCount();i++)
			{
				// Each route is copied into enumResult. After the reassignment below, fromNode
				// refers to the copy, so every later attribute lands on the returned entry and not
				// on the definition's list.
				fromNode=list.GetItem(i);	   //来源内容

				DataItem toNode=enumResult.AddItem(fromNode);
				toNode.SetAttr("Text", list.GetValue(i,"Name"));
				toNode.SetAttr("Value", list.GetValue(i,"TaskId"));
				toNode.SetAttr("Type", list.GetValue(i,"Type"));  //OuterLink 为外部连接
				// Flag is derived from the route Condition by WfTaskDefine.Flag. It is set once
				// from the list value and again from the copied Condition attribute.
				toNode.SetAttr("Flag", WfTaskDefine.Flag(list.GetValue(i,"Condition")));
				toNode.SetAttr("NextHisUser",GetHisByTaskId(hisTable,list.GetValue(i,"TaskId")));
				fromNode=toNode;	//以下属性写到返回的流向上
				fromNode.SetAttr("Flag", WfTaskDefine.Flag(fromNode.GetAttr("Condition")));

				//查询是否有默认值配置
				DataItem parameterNode=parameterList.GetItem("Key", fromNode.GetAttr("Flag") );
				// A route whose Flag names a parameter with a non-blank DefaultValue skips the
				// rest of the loop body, including DrawExecuteButton. It therefore gets no button
				// and none of the dispatch or executor attributes set below.
				if(parameterNode!=null && parameterNode.GetAttr("DefaultValue").Trim()!="")
				{
					continue;
				}

				//获得执行人默认值
				fromNode.SetAttr("NextHisUser",GetHisByTaskId(hisTable,fromNode.GetAttr("TaskId")));

				// The END target is matched case-insensitively and needs no task definition: it
				// becomes a single-dispatch end with an empty next name.
				if (fromNode.GetAttr("TaskId").ToUpper() == "END")
				{
					fromNode.SetAttr("DispatchType","Single");
					fromNode.SetAttr("NextName","");
					fromNode.SetAttr("IsEnd","T");
				}
				else
				{
                    //任务任务是否允许修改人员，默认允许
					taskDefine=flow.GetTaskDefine(fromNode.GetAttr("TaskId"));
                    // IsAllowSelectUser defaults to T and becomes F when the target element's
                    // Params/IsAllowSelectUser text is F. A non-blank value on the task definition
                    // overrides both.
                    taskNode = xmlDoc.SelectSingleNode("//Element[@ID='" + fromNode.GetAttr("TaskId") + "']/Params/IsAllowSelectUser");
                    if (taskNode != null && taskNode.InnerText.Trim() == "F") fromNode.SetAttr("IsAllowSelectUser", "F");
                    else fromNode.SetAttr("IsAllowSelectUser", "T");
                    if (taskDefine.IsAllowSelectUser != null && taskDefine.IsAllowSelectUser.Trim() != "")
                        fromNode.SetAttr("IsAllowSelectUser", taskDefine.IsAllowSelectUser); 
                    //办理方式
                    fromNode.SetAttr("DispatchType", taskDefine.DispatchType == null ? "Single" : taskDefine.DispatchType);                    
					// A non-empty TaskName on the route wins over the target definition's Name.
					fromNode.SetAttr("NextName", (fromNode.GetAttr("TaskName") == "" ? taskDefine.Name: fromNode.GetAttr("TaskName")));
					fromNode.SetAttr("ExecutorType", ( taskDefine.ExecutorType== null ? "" : taskDefine.ExecutorType));
					fromNode.SetAttr("Executor", ( taskDefine.Executor== null ? "" : taskDefine.Executor));
					// A target of type EndTask is marked as an end, the same as the literal END
					// target.
					if(taskDefine.Type=="EndTask")
						fromNode.SetAttr("IsEnd","T");
					else
						fromNode.SetAttr("IsEnd","F");
				}
				// Appends this route's button to buttonWeak for OuterLink routes and to
				// buttonStrong for all others.
				DrawExecuteButton(fromNode);
			}

            ds.Add(enumResult, "Result");

            //待办任务附带相关联的表名，需要从工作列表查询对应的表数据 TaskDefineId
            if (taskArray.Length > 1 && taskArray[1].Length == 8)
            {
                string taskId = taskArray[1];

                // LIKE '%key%' matches the 8-character key anywhere in RelateId, so related rows
                // from any flow are listed, ordered by CreateTime.
                DbTable dT = new DbTable(admindbAccess, "WfWorkList(Id,FlowId,TaskId,TaskName,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,ResultName,Advice,State)", " CreateTime", " RelateId like '%" + SqlText(taskId) + "%'");  
                ds.Add(dT.SelectDataList(), "WorkList");
            }
            else
            {
                // Without a usable key, only the current flow's work-list rows are returned,
                // ordered by CreateTime.
                DbTable dT = new DbTable(admindbAccess, "WfWorkList(Id,FlowId,TaskName,TaskId,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,ResultName,Advice,State)", " CreateTime", " FlowId='" + SqlText(workItem["FlowId"]) + "'");   
                ds.Add(dT.SelectDataList(), "WorkList");
            }
           
            // Example: task name 'Check' with relate name 'Plan A' gives the title 'Check(Plan
            // A)'.
            ds["TitleName"]=workItem["TaskName"] + "(" + workItem["RelateName"] + ")";

            ds["IsConsignAudit"] = "F";
            // Walks up the consign chain starting at the parent. IsConsignAudit becomes T at the
            // first ancestor whose ConsignType is 2, and the walk stops at the first ancestor
            // whose DispatchType is not Consign; the loop ends only through these two exits.
            // Example: parent A (Consign, type 1) with parent B (type 2) gives T.
            if (workItem["ConsignParentId"] != "" && workItem["DispatchType"]=="Consign")
            {
                string parentId = workItem["ConsignParentId"];
                while (true)
                {
                    WorkItem pWorkItem = new WorkItem(admindbAccess, parentId);
                    if (pWorkItem["ConsignType"] == "2")
                    {
                        ds["IsConsignAudit"] = "T";
                        break;
                    }
                    parentId = pWorkItem["ConsignParentId"];
                    if (pWorkItem["DispatchType"] != "Consign")
                        break;
                }
            }
        

            //加载流程图
            FlowGraphHtml = GenerateFlowGraph(flow["LogicDefine"], workItem["TaskDefineId"]);

            //增加一个空list，表示要弹出选择框
            string listXml="<List Name=\"MyList\" ShowTitle=\"true\" MultiSelect=\"false\"></List>";
            // MyList carries no items; only the list itself with its title and single-select
            // attributes is sent.
            DataList myList=new DataList(listXml);
            ds.Add(myList);
	        
            return ds;
		}

		//对人员节点的按钮进行处理
		protected StringBuilder buttonStrong=new StringBuilder();
		/// <summary>
		/// Both builders collect button HTML across all routes of one Select call and are not
		/// cleared between routes.
		/// </summary>
		protected StringBuilder buttonWeak=new StringBuilder();

        /// <summary>
        /// Emits one HTML button whose onclick calls ExecuteSubmit with eleven quoted arguments in
        /// fixed order: mode ('Weak' or 'Strong'), TaskId, Flag, IsEnd, NextHisUser, NextName,
        /// DispatchType, Name, ExecutorType, Executor and IsAllowSelectUser. The client receives
        /// these by position, so reordering any of them changes their meaning. The two branches
        /// differ only in the mode string and the target builder.
        /// </summary>
        private void DrawExecuteButton(DataItem di)
        {         
            if(di.GetAttr("Type")=="OuterLink" )
            {
                buttonWeak.Append("&nbsp;<BUTTON class=\"jcbutton\" onclick=\"");
                buttonWeak.Append("ExecuteSubmit('Weak','");
                buttonWeak.Append(di.GetAttr("TaskId") );
                buttonWeak.Append("','");
                buttonWeak.Append(di.GetAttr("Flag") );
                buttonWeak.Append("','");
                buttonWeak.Append(di.GetAttr("IsEnd") );
                buttonWeak.Append("','");
                buttonWeak.Append(di.GetAttr("NextHisUser") );
                buttonWeak.Append("','");
                // Apostrophes are removed from NextName so the name cannot end its quoted script
                // argument early. The other values are inserted unchanged.
                buttonWeak.Append(di.GetAttr("NextName").Replace("'", "") );
                buttonWeak.Append("','");
                buttonWeak.Append(di.GetAttr("DispatchType") );
                buttonWeak.Append("','");
                buttonWeak.Append(di.GetAttr("Name") );
                buttonWeak.Append("','");
                buttonWeak.Append(di.GetAttr("ExecutorType") );
                buttonWeak.Append("','");
                buttonWeak.Append(di.GetAttr("Executor") );
                buttonWeak.Append("','");
                buttonWeak.Append(di.GetAttr("IsAllowSelectUser") );                                
                buttonWeak.Append("');");
                buttonWeak.Append("\" type=\"button\" jctype=\"jcbutton\">");
                buttonWeak.Append(di.GetAttr("Text"));
                buttonWeak.Append("</BUTTON>");
            }
            else
            {
                buttonStrong.Append("&nbsp;<BUTTON class=\"jcbutton\" onclick=\"");
                buttonStrong.Append("ExecuteSubmit('Strong','");
                buttonStrong.Append(di.GetAttr("TaskId") );
                buttonStrong.Append("','");
                buttonStrong.Append(di.GetAttr("Flag") );
                buttonStrong.Append("','");
                buttonStrong.Append(di.GetAttr("IsEnd") );
                buttonStrong.Append("','");
                buttonStrong.Append(di.GetAttr("NextHisUser") );
                buttonStrong.Append("','");
                buttonStrong.Append(di.GetAttr("NextName").Replace("'", "") );
                buttonStrong.Append("','");
                buttonStrong.Append(di.GetAttr("DispatchType") );
                buttonStrong.Append("','");
                buttonStrong.Append(di.GetAttr("Name") );
                buttonStrong.Append("','");
                buttonStrong.Append(di.GetAttr("ExecutorType") );
                buttonStrong.Append("','");
                buttonStrong.Append(di.GetAttr("Executor") );
                buttonStrong.Append("','");
                buttonStrong.Append(di.GetAttr("IsAllowSelectUser") );                                              
                buttonStrong.Append("');");
                buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\">");
                buttonStrong.Append(di.GetAttr("Text"));
                buttonStrong.Append("</BUTTON>");
            }            
        }
                                 
        /// <summary>
        /// Writes the result and advice to the work item only while its State is New, and then
        /// returns IsValid T. For any other state nothing is written and IsValid is F. A
        /// DbException is turned into an error result instead of propagating.
        /// </summary>
        private DataStore Save()
        {
            try
            {
                DataStore ds = DbTool.GetResultDs(DbResult.Success);
                // A missing WorkItemId becomes an empty string before the work item is loaded.
                string workItemId = RequestDs["WorkItemId"] == null ? "" : RequestDs["WorkItemId"];
	            string result = RequestDs["Result"];
                string resultId = RequestDs["ResultId"];
                string resultName = RequestDs["ResultName"];
	            string advice = RequestDs["Advice"];
                
	            WorkItem workItem=new WorkItem(admindbAccess,workItemId);
                if (workItem["State"] == "New")
                {
                    workItem.SaveAdvice(result,resultId,advice, resultName);
                    ds["IsValid"] = "T";
                }
                else
                    ds["IsValid"] = "F";

                return ds;
            }
            catch (DbException dbe)
            {
                return DbTool.GetResultDs(dbe.Result, dbe.ErrorMsg);
            }
        }
        /// <summary>
        /// Collects the chosen executors, optionally sends a message, advances the task through
        /// AuditFlow.ExcuteTask and appends to the form's execution trail. IsFlag is T when
        /// ExcuteTask reports 'end' in any letter case, and F otherwise.
        /// </summary>
        private DataStore Submit()
        {
            try
            {
                DataStore ds = DbTool.GetResultDs(DbResult.Success);
                string workItemId = RequestDs["WorkItemId"];
                WorkItem workItem=new WorkItem(admindbAccess,workItemId);
                DataStore wds=new DataStore();
                        
                wds["Result"]=RequestDs["Result"];
                wds["ResultId"]=RequestDs["ResultId"];
                wds["Advice"]=RequestDs["Advice"];
                           
                string executor="";
                string executorName="";
                DataList auditUserList = RequestDs.Lists("AuditUser");
                // Builds comma-joined ids and names, using Name when UserName is blank. Example:
                // users (u1, UserName 'A') and (u2, blank UserName, Name 'B') give 'u1,u2,' and
                // 'A,B,'. The trailing commas are trimmed further down.
                for (int i = 0; i < auditUserList.GetItemCount(); i++)
                {
                    executor += auditUserList.GetValue(i,"Id") + ",";
                    executorName += (auditUserList.GetValue(i,"UserName") == "" ? auditUserList.GetValue(i,"Name") : auditUserList.GetValue(i,"UserName")) + ",";
                }
                
                //发消息
                string sendMessage = RequestDs["SendMessage", "F"];
                // SendMessage defaults to F when absent. Receivers come from flow.ExecutorDistinct
                // over the chosen ids plus the current user's id, and an empty result sends
                // nothing. The message body appends the submitted advice.
                if (sendMessage == "T")
                {
                    WfFlow flow = new WfFlow(admindbAccess, workItem["FlowId"]);
					string receiver=flow.ExecutorDistinct(executor + this.UserState.UserId);
                    if(receiver!="")
                    {
                        MessageClient.EasySendNewMessage(admindbAccess, flow["Name"] + "-" +flow["RelateName"], "", receiver, flow["Name"]+"-"+flow["RelateName"]+ " 流程审批被打回，任务已发送到相关人员！意见批示：" + wds["Advice"], "high", "none", "either", this.UserState.UserId,this.UserState.UserName, "");
                    }
                }

                AuditFlow auditflow = new AuditFlow();
                string taskNodeState = "";
                executor = executor.TrimEnd(',');
                executorName = executorName.TrimEnd(',');
                // With no chosen executors, ExcuteTask runs without executor arguments. Otherwise
                // the trimmed id and name lists are passed along.
                if (executor == "")
                {
                    taskNodeState = auditflow.ExcuteTask(admindbAccess, workItemId, RequestDs["TaskDefineId"], RequestDs["ResultId"], RequestDs["Result"]);
                }
                else
                    taskNodeState = auditflow.ExcuteTask(admindbAccess, workItemId, RequestDs["TaskDefineId"], RequestDs["ResultId"], RequestDs["Result"], executor, executorName);
                if (taskNodeState.ToLower().Equals("end"))
                {
                    ds["IsFlag"] = "T";
                }
                else
                    ds["IsFlag"] = "F";

                //更新状态  
                DbRecord dr = new DbRecord(prjdbAccess, "PrjAuditInfo", RequestDs["FormId"]);
                // Each submit appends one entry to both comma-separated trails. Starting from an
                // empty value, submitting task T0000001 with type Pass gives ',T0000001' and
                // ',Pass'. GetExcuteType reads entries back from these trails.
                dr["ExcuteFlowId"] = dr["ExcuteFlowId"] + "," + RequestDs["TaskDefineId"];
                dr["ExcuteState"] = dr["ExcuteState"] + "," + RequestDs["ExcuteType"];
                dr.Update();


                return ds;
            }
            catch (DbException dbe)
            {
                return DbTool.GetResultDs(dbe.Result, dbe.ErrorMsg);
            }
        }

		//手动关闭流程
		private DataStore End()
		{
			try
			{
				DataStore ds=DbTool.GetResultDs(DbResult.Success);

				string workItemId=RequestDs["WorkItemId"];
				WorkItem workItem=new WorkItem(admindbAccess,workItemId);
				// No state check is made before EndFlow, unlike Save. A DbException from closing
				// is returned as an error result.
				workItem.EndFlow();
				return ds;
			}
			catch(DbException dbe){
				return DbTool.GetResultDs(dbe.Result,dbe.ErrorMsg);
			}
		}

		//获取经办人列表
		private DataStore GetExecuter()
		{
			// Resolves candidate users from a comma-separated Executer rule and its ExecuterType.
			// The result carries UserList and Flag True when at least one user is found. Flag is
			// False otherwise, including for a blank rule, FlowRole or an unmatched type.
			try
			{
				DataStore ds=DbTool.GetResultDs(DbResult.Success);

                string executer = RequestDs["Executer"] == null ? "" : RequestDs["Executer"];				//规则
                string executerType = RequestDs["ExecuterType"] == null ? "" : RequestDs["ExecuterType"];	//类型

                string workItemId = RequestDs["WorkItemId"] == null ? "" : RequestDs["WorkItemId"];

                WorkItem workItem = new WorkItem(admindbAccess, workItemId);
                // The flow record supplies NodeId and System for the two project-role cases.
                DbRecord flow=new DbRecord(admindbAccess,"WfFlow",workItem["FlowId"]);
				string sql="";

                DataList userList = new DataList();
				if(executer.Trim()!="")
				{
				string innerSql="";
				string[] roleArray;
				switch(executerType)
				{
						case"SysRole":
							innerSql="";
                            // SysRole and OrgRole build the same query. Each role is quoted and
                            // the trailing comma removed, so 'R1,R2' gives 'R1','R2', selecting
                            // users holding either property.
                            roleArray = executer.Split(',');
							foreach(string role in roleArray) innerSql+="'"+SqlText(role)+"',";
							innerSql =innerSql.Remove(innerSql.Length-1,1);   
						    sql="select * from OgUser where Id in (select UserId from OgUserProperty where property in ("+innerSql+"))";
                            userList = new DbTool(admindbAccess).SelectList(sql);
						break;
						case"OrgRole":
							innerSql="";
                            roleArray = executer.Split(',');
							foreach(string role in roleArray) innerSql+="'"+SqlText(role)+"',";
							innerSql =innerSql.Remove(innerSql.Length-1,1);   
						    sql="select * from OgUser where Id in (select UserId from OgUserProperty where property in ("+innerSql+"))";
                            userList = new DbTool(admindbAccess).SelectList(sql);
						break;
						case"SysUser":
							innerSql="";
							// SysUser rules list user ids directly, quoted and joined the same
							// way.
							string[] userArray=executer.Split(',');
							foreach(string user in userArray) innerSql+="'"+SqlText(user)+"',";
							innerSql =innerSql.Remove(innerSql.Length-1,1);   
							sql="SELECT * from OgUser WHERE Id in ("+innerSql+")";
                            userList = new DbTool(admindbAccess).SelectList(sql);
						break;
					case"PrjRole":
							innerSql="";
                            roleArray = executer.Split(',');
							string innerUserSql="";							
							// The flow's node in PrjTask supplies FullId. A user-role row
							// qualifies when its PathId occurs anywhere inside that FullId.
							DbRecord taskNode=new DbRecord(prjdbAccess,"PrjTask",flow["NodeId"]);
							foreach(string user in roleArray)
							    if(user.IndexOf(".")!=-1)
								{
									// 'Type.Role' entries match both role and node type, while
									// plain entries match the role only. Example: 'Sub.R1,R2'
									// gives (RoleId='R1' AND NodeType='Sub') OR RoleId='R2'.
									string[] typeAndRole=user.Split(new char[]{'.'});
									innerUserSql+="(  RoleId ='"+SqlText(typeAndRole[1])+"' AND NodeType='"+SqlText(typeAndRole[0])+"' ) OR "; 
							    }
								else
									innerUserSql+=" RoleId ='"+SqlText(user)+"' OR ";
							// Drops the four-character ' OR ' left after the last clause.
							if(innerUserSql.IndexOf("OR")!=-1)
								innerUserSql=innerUserSql.Remove(innerUserSql.Length-4,4);  

						sql="SELECT PrjId,NodeId,NodeType,UserId as Id,UserName,RoleId,RoleName,Type FROM "+PrjUserAndRole+" WHERE '"+SqlText(taskNode["FullId"])+"'like '%'+PathId+'%'  AND ("+innerUserSql+") ";
						    userList = new DbTool(this.prjdbAccess).SelectList(sql);
						break;
						case FlowRole:
							break;
						case "PrjRoleSelf":
							string innerSelfSql="";
                            roleArray = executer.Split(',');
                            foreach (string user in roleArray)
                                if (user.IndexOf(".") != -1)
								{
									string[] typeAndRole=user.Split(new char[]{'.'});
									innerSelfSql+="(  RoleId ='"+SqlText(typeAndRole[1])+"' AND NodeType='"+SqlText(typeAndRole[0])+"' ) OR "; 
								}
								else
									innerSelfSql+=" RoleId ='"+SqlText(user)+"' OR ";
							if(innerSelfSql.IndexOf("OR")!=-1)
								innerSelfSql=innerSelfSql.Remove(innerSelfSql.Length-4,4);  

                            string view = "";
                            string viewCondition = "";
                            // Flows whose System is ProjectAuditFlow read from
                            // v_ProductUserAndRole filtered by the flow's Id, and other flows use
                            // PrjUserAndRole. Unlike PrjRole, users must sit on exactly the flow's
                            // NodeId.
                            if (flow["System"].ToString() == "ProjectAuditFlow")
                            {
                                view = "v_ProductUserAndRole";
                                viewCondition = " AND FlowId='"+ SqlText(flow["Id"]) +"' ";
                            }
                            else
                            {
                                view = PrjUserAndRole;
                                viewCondition = "";
                            }

						    sql="SELECT DISTINCT PrjId,NodeId,NodeType,UserId as Id,UserName,RoleId,RoleName FROM "+view+" WHERE NodeId = '"+SqlText(flow["NodeId"]) +"' "+ viewCondition + " AND ("+innerSelfSql+") ";
						    userList = new DbTool(this.prjdbAccess).SelectList(sql);
						break;
					}
				}
                else
                    ds["Flag"] = "False";

                // A non-empty list sets Flag True, overriding any earlier value.
                if (userList.GetItemCount() > 0)
                {
                    userList.SetName("UserList");
                    ds.Add(userList);
                    ds["Flag"] = "True";
                }
                else
                    ds["Flag"] = "False";
				
				return ds;
			}
			catch(DbException dbe){
				return DbTool.GetResultDs(dbe.Result,dbe.ErrorMsg);
			}
		}

		#endregion

		#region 对流程绘图处理

        //通过任务ID得到已经指定的人员
        private string GetHisByTaskId(DataList dl,string taskDefineId)
        {
            // Collects the history rows for taskDefineId and returns ids and names as 'ids:names'.
            // Example: rows (u1,A) and (u2,B) give 'u1,u2:A,B'; no rows give ':'.
            StringBuilder strId=new StringBuilder();
            StringBuilder strName=new StringBuilder();
            ArrayList arr=dl.GetItems("//Item[@TaskId='"+taskDefineId+"']");
            foreach(DataItem di in arr)
            {
                strId.Append(di.GetAttr("ExecutorId"));
                strId.Append(",");
                strName.Append(di.GetAttr("ExecutorName"));
                strName.Append(",");
            }
            return strId.ToString().TrimEnd(',') + ":" + strName.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Renders start, normal and audit task elements in document order as a single table row:
        /// an icon, the bold task name, and an arrow between neighbours. The current task uses icon
        /// suffix _0.png and red text, and the others use _1.png and grey. Icons are located by
        /// task name, so a current task 'Check' loads /workflow/images/audit/Check_0.png.
        /// </summary>
        private string GenerateFlowGraph(string logicDefineXml,string nowTaskId)
        {
            StringBuilder graph=new StringBuilder();

            XmlDocument xmlFlowDefine =new XmlDocument();
            xmlFlowDefine.LoadXml(logicDefineXml);
            XmlNodeList nodeList = xmlFlowDefine.DocumentElement.SelectNodes("/FlowDrawDefine/Elements/Element [@Type=\"StartTask\"  or @Type=\"NormalTask\" or @Type=\"AuditTask\"]");

            graph.Append("<table border=\"0\" cellpadding=\"0\" style=\"BORDER-COLLAPSE: collapse\" width=\"5%\" height=100%><tr>");
            string image;
            string style="";
            for(int i=0;i<nodeList.Count;i++)
            {
                 XmlNode Node = nodeList[i];   // 节点对象;
                 // The name is read from the element's BasicInfo form Name setting. An element
                 // without one makes InnerText throw on a null node.
                 string taskName = xmlFlowDefine.DocumentElement.SelectSingleNode("//Element [@ID='"+ Node.Attributes.GetNamedItem("ID").Value +"']//Setting//DataStore//Forms//Form [@Name='BasicInfo']//Name").InnerText;

                image="/workflow/images/audit/" + taskName +"_";
                if(Node.Attributes.GetNamedItem("ID").Value == nowTaskId)
                {
                    image = image + "0.png";
                    style = "COLOR:red;";
                }
                else
                {
                    image = image + "1.png";
                    style = "COLOR:#747474;";
                }
                graph.Append("<td><img src=\"" + image + "\" style=\"CURSOR:hand\"></td>");
                graph.Append("<td style=\""+ style +"PADDING-TOP:3px\"><nobr style=\"CURSOR:hand\" title=\"\"><b>" + taskName + "</b></nobr></td>");

                // n tasks get n-1 arrows, with none after the last task.
                if(i< nodeList.Count -1)
                    graph.Append("<td><img src='/workflow/images/audit/arrow.png'></td>");

              }
              graph.Append("</tr></table>");

            return graph.ToString();

        }

        /// <summary>
        /// Reads back the trails written by Submit. ExcuteFlowId takes at most 7 characters after
        /// the last comma, ExcuteState everything after the last comma, and SecondTaskId at most 7
        /// characters after the first comma; with no comma, reading starts at index 0. Example:
        /// ',T000001,T000002' and ',Pass,Back' give T000002, Back and T000001.
        /// </summary>
        private DataStore GetExcuteType()
        {
            try
            {
                DataStore ds = DbTool.GetResultDs(DbResult.Success);
                string formId = RequestDs["FormId"];

                //遍历任务审批单（ PrjAuditInfo ） 信息 
                DbRecord rec = new DbRecord(prjdbAccess, "PrjAuditInfo", formId);
                
                string executeSate=rec["ExcuteState"];
                string flowId = rec["ExcuteFlowId"];

                ds["ExcuteFlowId"] = flowId.Substring(flowId.LastIndexOf(',') + 1, Math.Min(7, flowId.Length - flowId.LastIndexOf(',') - 1));
                ds["ExcuteState"] = executeSate.Substring(executeSate.LastIndexOf(',') + 1, executeSate.Length - executeSate.LastIndexOf(',') - 1);

                ds["SecondTaskId"] = flowId.Substring(flowId.IndexOf(',') + 1, Math.Min(7, flowId.Length - flowId.IndexOf(',') - 1));


                return ds;

            }
            catch (DbException dbe)
            {
                return DbTool.GetResultDs(dbe.Result, dbe.ErrorMsg);
            }

        }

        /// <summary>
        /// IsEndSign is F while any product in the form's group still has SignState BeSign. It is T
        /// otherwise, including when the group has no products.
        /// </summary>
        private DataStore CheckSign()
        {
            try
            {
                DataStore ds = DbTool.GetResultDs(DbResult.Success);
                string formId = RequestDs["FormId"];

                //遍历任务审批单（ PrjAuditInfo ） 信息 
                DbRecord rec = new DbRecord(prjdbAccess, "PrjAuditInfo", formId);

                string groupId = rec["GroupId"].ToString();

                string sql = "SELECT Id FROM PrjProduct WHERE GroupId='" + SqlText(groupId) + "' AND SignState='BeSign'";
                if (prjdbAccess.CheckIsExist(sql))
                    ds["IsEndSign"] = "F";
                else
                    ds["IsEndSign"] = "T";

                return ds;

            }
            catch (DbException dbe)
            {
                return DbTool.GetResultDs(dbe.Result, dbe.ErrorMsg);
            }
        }

        /// <summary>
        /// Lists the distinct DesignName, CollateName, AuditName and TrialName values of all
        /// products in the form's group as four labelled, '; '-terminated groups. A role left with
        /// no names after the loop is omitted.
        /// </summary>
        private string GetFlowUser(string itemId, string taskId)
        {            
            //设计人 校核人 审核人 审定人
            string listStr = "";
            //遍历任务审批单（ PrjAuditInfo ） 信息 
            DbRecord rec = new DbRecord(prjdbAccess, "PrjAuditInfo", itemId);
            string groupId = rec["GroupId"].ToString();

            string sql = "SELECT DesignName,CollateName,AuditName,TrialName FROM PrjProduct WHERE GroupId='" + SqlText(groupId) + "'";
            DataList list = DbTool.DataTableToDataList(prjdbAccess.QueryDataTable(sql));
            string designName = "";
            string collateName = "";
            string auditName = "";
            string trialName = "";
            for (int i = 0; i < list.GetItemCount(); i++)
            {
                // The duplicate check splits the running string on commas. Because that string is
                // empty or ends with a comma, the split always contains an empty entry, so blank
                // names are skipped. Example: rows 'A', 'A', 'B' give 'A,B,'.
                if (Array.IndexOf(designName.Split(','), list.GetItem(i).GetAttr("DesignName")) < 0)
                    designName = designName + list.GetItem(i).GetAttr("DesignName")+",";
                if (Array.IndexOf(collateName.Split(','), list.GetItem(i).GetAttr("CollateName")) < 0)
                    collateName = collateName + list.GetItem(i).GetAttr("CollateName") + ",";
                if (Array.IndexOf(auditName.Split(','), list.GetItem(i).GetAttr("AuditName")) < 0)
                    auditName = auditName + list.GetItem(i).GetAttr("AuditName") + ",";
                if (Array.IndexOf(trialName.Split(','), list.GetItem(i).GetAttr("TrialName")) < 0)
                    trialName = trialName + list.GetItem(i).GetAttr("TrialName") + ",";
            }

            if (designName != "")
            {
                // Strips the trailing comma before adding the label, so 'A,B,' becomes 'A,B'.
                designName = designName.Substring(0, designName.Length - 1);
                listStr = listStr + "设计人: " + designName + "; ";
            }
            if (collateName != "")
            {
                collateName = collateName.Substring(0, collateName.Length - 1);
                listStr = listStr + "校核人: " + collateName + "; ";
            }
            if (auditName != "")
            {
                auditName = auditName.Substring(0, auditName.Length - 1);
                listStr = listStr + "审核人: " + auditName + "; ";
            }
            if (trialName != "")
            {
                trialName = trialName.Substring(0, trialName.Length - 1);
                listStr = listStr + "审定人: " + trialName + "; ";
            }

            return listStr;
        }
		#endregion
		


    private DbAccess dbAccessHistory = new DbAccess(
		    Config.Get("System","ProjectHistoryCntString"));
            /// <summary>
            /// Project database: audit forms, tasks, products and the user-role views.
            /// </summary>
            private DbAccess prjdbAccess = new DbAccess(
                        Config.Get("System", "ProjectCntString"));

        /// <summary>
        /// Admin database: work items, flows, work lists, users and messages.
        /// </summary>
        private DbAccess admindbAccess = new DbAccess(
                       Config.Get("System", "AdminCntString"));         
    /// <summary>
    /// Set by Select from ExecUrl, and empty when the URL has no NodeId.
    /// </summary>
    private string nodeId = "";
    /// <summary>
    /// Filled only by Select; every other action leaves these fields at their empty defaults.
    /// </summary>
    protected string FlowGraphHtml = "";     
    protected string startTaskId = "";
    protected string AuditFlowDId = "";    

		#region Web 窗体设计器生成的代码
		/// <summary>
		/// Attaches Page_Load through InitializeComponent before base initialisation runs, so the
		/// handler is registered before the Load event fires.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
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
