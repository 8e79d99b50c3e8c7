/*
 * Serves workflow task requests for one work item. Page_Load reads RequestAction and sends the
 * request to one handler. Select loads the item, its outgoing routes and the flow's work list.
 * Save stores advice while the item is New, Submit advances it and can notify earlier executors,
 * End stops the flow, and GetExecuter resolves candidate users for a node. Each handler reads
 * RequestDs and queries the admin connection, and its DataStore is either written out as text or
 * stored in ResponseDs, depending on IsSubmit.
 */
using System;
using Goodway.Public;
using Goodway.Data;
using Goodway.Web;
using Goodway.Workflow;
using Goodway.WebService;
using Goodway.Project;
using System.Xml;
using System.Collections;
using System.Text;

namespace workflow.businessframe
{
	/// <summary>
	/// Summary description for TaskBusOld.
	/// </summary>
	public partial class TaskBusOld : Goodway.Web.PageBase
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl title;
		protected System.Web.UI.HtmlControls.HtmlGenericControl FormFrame;
		/// <summary>
		/// Connection that every handler uses for work items, flows, users and work lists.
		/// </summary>
		private DbAccess admindbAccess = new DbAccess(Config.Get("System", "AdminCntString"));
		private DbAccess datadbAccess = new DbAccess(Config.Get("System", "MarketCntString"));

		private void Page_Load(object sender, System.EventArgs e)
		{      
			// 在此处放置用户代码以初始化页面
			DataStore resultDs=null;

			// An unrecognised action leaves resultDs null, so the reply below is "null" or an
			// empty DataStore.
			switch(RequestAction.ToLower())
			{      
				case "default":
				case "query":
					resultDs=Select();
					break;
				case "save":
					resultDs=Save();
					break;
				case "submit":   //工作提交(审批) 
					resultDs=Submit();
					break;
				case "end":
					resultDs=End();
					break;
				case "getuserlist": //取得任务人员
					resultDs=GetExecuter();                   
					break;
			}
									
			// Outside a form submit, the store's text is the whole response, and Response.End
			// stops any further page output.
			if (!IsSubmit)
			{
				if(resultDs==null) Response.Write("null");
				else Response.Write(resultDs.ToString());

				Response.End();
			}
			else
			{
				// Null becomes an empty store, so ResponseDs is never left null after a submit.
				if(resultDs==null)  ResponseDs=new DataStore();
				else ResponseDs=resultDs;
			}
		}

		/// <summary>
		/// Builds the view of a work item: its saved result and advice, one enum entry per outgoing
		/// route, a work list and a title. Nothing is caught here, so any failure propagates out of
		/// Page_Load.
		/// </summary>
		private DataStore Select()
		{
			DataStore resultDs=new DataStore();

			string workItemId=RequestDs["WorkItemId"];
			resultDs["WorkItemId"]=workItemId;
			WorkItem workItem=new WorkItem(this.admindbAccess, workItemId);
			DataForm submitInfo=new DataForm();
			submitInfo.SetValue("Result",workItem["ResultId"]);
			submitInfo.SetValue("Advice",workItem["Advice"]);
			resultDs.Add(submitInfo,"SubmitInfo");
			resultDs["TaskDefineId"]=workItem["TaskDefineId"];			
			resultDs["FlowId"]=workItem["FlowId"];
			resultDs["ExecUrl"] = workItem["ExecUrl"];
			
			// RelateId holds ids separated by '&'. The first is the form id, and a second id of
			// exactly 8 characters changes the work list query below, e.g. 'F1&AB12CD34' gives
			// FormId F1 and filters by AB12CD34.
			string[] formIds= workItem["RelateId"].Split('&');
			resultDs["FormId"]=formIds[0];
			WfFlow wfFlow=new WfFlow(this.admindbAccess,workItem["FlowId"]);
			XmlDocument xmlDocument=new XmlDocument();
			// The raw flow XML is kept so the per-element IsAllowSelectUser param can be read
			// below.
			xmlDocument.LoadXml(wfFlow["LogicDefine"]);
			
			WfTaskDefine wfTaskDefine=wfFlow.FlowDefine.GetTaskDefine(workItem["TaskDefineId"]);
			DataList outgoingList = wfTaskDefine.OutgoingList;  //流程出口列表 当前节点后续流程节点
			
			// Executor history of the whole flow, searched for each outgoing target by
			// GetHisByTaskId.
			DataList hisitems = wfFlow.ExecutorHistroy();
			DataEnum dataEnum=new DataEnum();
			DataItem item=null;
			//当前节点的后续各种流转出口
			for(int i = 0; i < outgoingList.GetItemCount(); i++)
			{
				// The entry's text is the route Name and its value is the target TaskId. The XPath
				// below reads item.GetAttr("TaskId") and so relies on this value.
				item = dataEnum.AddItem(outgoingList.GetValue(i, "Name"), outgoingList.GetValue(i, "TaskId"));//id为Name对应TaskId值
				//itemType:普通，查签节点，沟通节点
				item.SetAttr("Type", outgoingList.GetValue(i, "Type"));
				// Flag is derived from the route's Condition through WfTaskDefine.Flag.
				item.SetAttr("Flag" , WfTaskDefine.Flag(outgoingList.GetValue(i, "Condition")) );
                item.SetAttr("NextHisUser", GetHisByTaskId(hisitems, outgoingList.GetValue(i, "TaskId")));

				// The END target has no task define to look up, so fixed values are set instead.
				// ToUpper makes the match case-insensitive.
				if (outgoingList.GetValue(i, "TaskId").ToUpper() == "END")
				{
					item.SetAttr("DispatchType", "Single");
					item.SetAttr("NextName", "");
					item.SetAttr("IsEnd", "T");
				}
				else
				{
                    // wfTaskDefine is reused for the target node, so from here on it no longer
                    // describes the current task.
                    wfTaskDefine = wfFlow.GetTaskDefine(outgoingList.GetValue(i, "TaskId"));
					
					#region 查询要完成转发功能
                    // Null DispatchType falls back to Single, and null ExecutorType and Executor
                    // fall back to empty.
                    item.SetAttr("DispatchType", wfTaskDefine.DispatchType == null ? "Single" : wfTaskDefine.DispatchType);
					// A non-empty route TaskName wins over the target node's own Name.
					item.SetAttr("NextName" , (outgoingList.GetValue(i, "TaskName") == "" ? wfTaskDefine.Name : outgoingList.GetValue(i, "TaskName")));
					item.SetAttr("ExecutorType", wfTaskDefine.ExecutorType == null ? "" : wfTaskDefine.ExecutorType);
					item.SetAttr("Executor", wfTaskDefine.Executor == null ? "" : wfTaskDefine.Executor);
					// The XML param disables user selection only when its trimmed text is exactly
					// F, and a missing node allows selection. A non-blank IsAllowSelectUser on the
					// task define then overrides that result, e.g. XML F and define T ends as T.
					XmlNode allowSelectNode = xmlDocument.SelectSingleNode("//Element[@ID='" + item.GetAttr("TaskId") +"']/Params/IsAllowSelectUser");
					if ( allowSelectNode != null && allowSelectNode.InnerText.Trim() == "F" )
					{
						item.SetAttr("IsAllowSelectUser", "F");
					}
					else
					{
						item.SetAttr("IsAllowSelectUser", "T");
					}
                    if (wfTaskDefine.IsAllowSelectUser != null && wfTaskDefine.IsAllowSelectUser.Trim() != "")
                    {
                        item.SetAttr("IsAllowSelectUser", wfTaskDefine.IsAllowSelectUser);
                    }
                    // A target whose Type is EndTask is also marked as an end, like the END
                    // pseudo-target.
                    if(wfTaskDefine.Type=="EndTask")
						item.SetAttr("IsEnd", "T");
					else
						item.SetAttr("IsEnd", "F");
					#endregion
				}
			}

			resultDs.Add(dataEnum, "Result");

			//取该流程的所有工作
			string sWhere="";  //合一树形结构数据

			// With an 8-character second id, the list holds every work item whose RelateId
			// contains that id, possibly across flows. Otherwise it holds only this flow's items.
			// Both lists are newest first.
			if(formIds.Length>1 && formIds[1].Length==8)
			{//按业务数据id+表单数据id
				string id=formIds[1];
				sWhere=" relateid like '%"+id+"%'";
				DbTable dbTableMin=new DbTable(this.admindbAccess, "WfWorkList(Id,FlowId,TaskId,TaskName,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,Advice,State)", " CreateTime Desc", sWhere);
				DataList workListMin=dbTableMin.SelectDataList();
				resultDs.Add(workListMin, "WorkList");
			}
			else
			{//按流程id
				sWhere=" FlowId='"+workItem["FlowId"]+"'";
				DbTable dbTableMin=new DbTable(this.admindbAccess, "WfWorkList(Id,FlowId,TaskName,TaskId,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,Advice,State)", " CreateTime Desc", sWhere);
				DataList workListMin=dbTableMin.SelectDataList();
				resultDs.Add(workListMin, "WorkList");
			}

			string relateName=workItem["RelateName"];          
			// Only one leading dot is removed, e.g. '.Contract' becomes 'Contract', while 'A.B'
			// stays unchanged.
			if(relateName.IndexOf(".")==0)relateName=relateName.Remove(0,1);//去掉名称里的前缀.
			resultDs["TitleName"] = workItem["TaskName"]+"("+relateName+")";

			// IsConsignAudit becomes T when a consign ancestor has ConsignType 2. The loop climbs
			// ConsignParentId links and stops at the first type-2 parent, or after a parent whose
			// DispatchType is not Consign.
			resultDs["IsConsignAudit"] = "F";
			if (workItem["ConsignParentId"] != "" && workItem["DispatchType"] == "Consign")
			{
				string strConsignParentId = workItem["ConsignParentId"];
				WorkItem parentWorkItem;
				while(true)
				{
					parentWorkItem = new WorkItem(admindbAccess, strConsignParentId);
					if (parentWorkItem["ConsignType"] == "2")  //串行会签
					{
						resultDs["IsConsignAudit"] = "T";
						break;
					}
					else
					{
						
						// The next parent id is taken before the DispatchType check, so a chain of
						// Consign parents is followed upward.
						strConsignParentId = parentWorkItem["ConsignParentId"];
						if (parentWorkItem["DispatchType"] != "Consign") break;//不是会签继续处理
					}
				}
			}
			
			
			return resultDs;
		}

		/// <summary>
		/// Stores result and advice without advancing the flow, and only while State is New. In any
		/// other state, IsValid is F and nothing is written.
		/// </summary>
		private DataStore Save()
		{
			//result
			try
			{
				DataStore resultDs=DbTool.GetResultDs();

				//user-defined
				string workItemId=RequestDs["WorkItemId",""];
				string sResult = RequestDs["Result"];
				string sResultId = RequestDs["ResultId"];
				string sResultName = RequestDs["ResultName"];
				string sAdvice = RequestDs["Advice"];

				//new object
				WorkItem workItem=new WorkItem(this.admindbAccess, workItemId);

				//process
				if(workItem["State"]=="New")
				{
					workItem.SaveAdvice(sResult, sResultId, sAdvice, sResultName);
					resultDs["IsValid"]="T";
				}
				else
				{
					resultDs["IsValid"]="F";
				}

				return resultDs;
			}
			catch(DbException err)
			{
				return DbTool.GetResultDs(err.Result, err.ErrorMsg);
			}
		}	

		/// <summary>
		/// Submits the work item with the chosen result, advice and audit users. IsFlag is T when
		/// the flow reached its end.
		/// </summary>
		private DataStore Submit()
		{
			try
			{
				DataStore resultDs=DbTool.GetResultDs();

				//defined or temp
				string workItemId=RequestDs["WorkItemId"];

				//new object
				WorkItem workItem=new WorkItem(this.admindbAccess, workItemId);

				//defined or temp
				DataStore submitInfo=new DataStore();
				submitInfo["Result"]=RequestDs["Result"];
				submitInfo["ResultId"]=RequestDs["ResultId"];
				submitInfo["Advice"]=RequestDs["Advice"];
				// Selected users' ids and names are joined with commas, and a user with an empty
				// UserName contributes Name instead. E.g. {Id 7, Name A} and {Id 9, UserName B}
				// give '7,9,' and 'A,B,' before TrimEnd.
				string sHisUserId="", sHisUserName="";
				DataList taskExecutor = new DataList();
				DataList AuditUserList = RequestDs.Lists("AuditUser");
				for (int i = 0; i < AuditUserList.GetItemCount(); i++)
				{
					sHisUserId = sHisUserId + AuditUserList.GetValue(i, "Id") + ",";
					sHisUserName += (AuditUserList.GetValue(i, "UserName") == "") ? (AuditUserList.GetValue(i, "Name") + "," ) : (AuditUserList.GetValue(i, "UserName") + ",");
				}
                // The empty list is passed to WorkItem.TaskExecutor with the trimmed ids and
                // names, then attached to submitInfo under TaskExecutor.
                WorkItem.TaskExecutor(RequestDs["ResultId"], sHisUserId.TrimEnd(','), sHisUserName.TrimEnd(','), taskExecutor);

				submitInfo.Add(taskExecutor, "TaskExecutor");
				string sSendMessage=RequestDs["SendMessage", "F"];
				if(sSendMessage == "T")
				{
					WfFlow wfflow = new WfFlow(admindbAccess, workItem["FlowId"]);
					// sHisUserId still ends with a comma here, so '7,9,' plus the current user id
					// U1 gives '7,9,U1'. ExecutorDistinct returns the recipients, and an empty
					// result sends no message.
					sHisUserId += base.UserState.UserId;
					string TargetUserId = wfflow.ExecutorDistinct(sHisUserId);
					if(TargetUserId != "")
					{
						MessageClient.EasySendNewMessage(admindbAccess,
							wfflow["Name"] + "-" + wfflow["RelateName"],
							"", 
							TargetUserId,
							wfflow["Name"] + "-" + wfflow["RelateName"] + " 流程审批被打回，任务已发送到相关人员！意见批示："+ submitInfo["Advice"],
							"high",
							"none",
							"either",
							base.UserState.UserId,base.UserState.UserName,"");
					}
				}
				
				string submitResult="";
				// OuterLink requests go through Submit_Free instead of Submit.
				if(RequestDs["FuncType", "" ] == "OuterLink")
					submitResult = workItem.Submit_Free(submitInfo);
				else
					submitResult=workItem.Submit(submitInfo);

				// Only a submit result of "end", in any letter case, sets IsFlag to T.
				if (submitResult.ToLower().Equals("end") )
				{
					resultDs["IsFlag"]="T";
				}
				else
				{
					resultDs["IsFlag"]="F";
				}

				// For flows whose name contains a certain approval-flow marker, the linked
				// document's urgency is looked up by the first RelateId part. If it is one of two
				// urgent levels, every work list row with the same full RelateId gets CustomSign
				// T, after the submit has already happened.
				if (workItem["FlowName"].IndexOf("签报审批流程") != -1)
				{
					string sql = "select FileUrgency from FENTALOR_BeOfficeAuto..OfficeAutoVise where Id='"+
						workItem["RelateId"].Split('&')[0]+"'";
					string urgency = this.admindbAccess.QueryValue(sql).ToString();
					if (urgency == "急件" || urgency == "特急")
						this.admindbAccess.ExecSql("update WfWorkList set CustomSign='T' where RelateId='" + 
							workItem["RelateId"] + "'");		
				}
				return resultDs;
			}
			catch(DbException err)
			{
				return DbTool.GetResultDs(err.Result, err.ErrorMsg);
			}
		}

		/// <summary>
		/// Ends the whole flow through the work item, and on success returns the default result
		/// store.
		/// </summary>
		private DataStore End()
		{
			try
			{
				//defined or temp
				string workItemId=RequestDs["WorkItemId"];
				
				//new object
				WorkItem workItem=new WorkItem(this.admindbAccess, workItemId);

				//process
				workItem.EndFlow();

				return DbTool.GetResultDs();

			}
			catch(DbException err)
			{
				return DbTool.GetResultDs(err.Result, err.ErrorMsg);
			}
		}

		/// <summary>
		/// Resolves candidate users from the comma-separated Executer and from ExecuterType. Flag
		/// is False when Executer is blank or nothing matches, and an unknown type leaves the list
		/// empty.
		/// </summary>
		private DataStore GetExecuter()
		{
			//箭头方向找处理人,或文件上传的找处理人
			try
			{
				DataStore resultDs=DbTool.GetResultDs();

				//defined or temp
				string sExecuter=RequestDs["Executer",""];
				string sExecuterType=RequestDs["ExecuterType",""];
                string FlowId = RequestDs["FlowId", ""];
				
				//processing
				string sSql="";

				#region 找处理人
				DataList dataList=new DataList();
				if(sExecuter.Trim()!="")
				{
					//条件Index 转成数据库能处理的语法。
					string sFilterIndex="";
					// Each entry is quoted and its apostrophes doubled for an IN clause, e.g. a,b
					// becomes 'a','b'.
					string[] sFilterArray=sExecuter.Split(',');
					foreach(string s in sFilterArray)	sFilterIndex = sFilterIndex +"'"+ SqlQuote(s) + "',";
					sFilterIndex = sFilterIndex.Remove(sFilterIndex.Length-1, 1);
					switch(sExecuterType)
					{
						//--按系统角色: 从角色关系定义实体中查找
						//	<Executer>8421dc954c49457b9d631a137b99ddb5</Executer>
						//	<ExecuterType>SysRole</ExecuterType>
						case "SysRole":
							// SysRole and OrgRole run the same query: users holding any of the
							// given property values.
							sSql="select * from OgUser where Id in (select UserId from OgUserProperty where property in ("+ sFilterIndex +"))";
							dataList=(new DbTool(this.admindbAccess)).SelectList(sSql);
							break;
							//--按组织角色: 从角色关系定义实体中查找
							//	<Executer>f972ca17eb284a23bf7c2df489cd3a6d.00000001</Executer>
							//	<ExecuterType>OrgRole</ExecuterType>
						case "OrgRole":
							sSql="select * from OgUser where Id in (select UserId from OgUserProperty where property in ("+ sFilterIndex +"))";
							dataList=(new DbTool(this.admindbAccess)).SelectList(sSql);
							break;
							//--按人员身份: 按人员关系定义实体中定义的用户
							//	<Executer>027ccf4c54f04b18bb5076009a222fc0</Executer>
							//	<ExecuterType>SysUser</ExecuterType>
						case "SysUser":
							sSql="select * from OgUser where Id in ("+ sFilterIndex +")";
							dataList=(new DbTool(this.admindbAccess)).SelectList(sSql);
							break;
							//--在职本部门：表单关系定义的机构匹配.后4位。
							//	<Executer>02010200</Executer>
							//	<ExecuterType>SameDept</ExecuterType>
						case "SameDept":
							// Only the last 8 characters of each entry are kept, so a shorter
							// entry throws. Each code is paired with every PTE00001 property of
							// the current user as 'property.code', e.g. P1 and x02010200 give
							// 'P1.02010200'.
							string[] execList=sExecuter.Split(',');
							for(int i=0;i<execList.Length;i++)
							{
								execList[i]=execList[i].Substring(execList[i].Length-8,8);
							}
							sFilterIndex="";
							for(int i=0;i<base.UserState.UserProp.GetItemCount();i++)
							{
								DataItem item=base.UserState.UserProp.GetItem(i);
								if(item.GetAttr("PropertyType")=="PTE00001")
								{
									for(int j=0;j<execList.Length;j++)
									{
                                        sFilterIndex += "'" + SqlQuote(item.GetAttr("Property")) + "." + SqlQuote(execList[j]) + "',";
									}
								}
							}
							sFilterIndex=sFilterIndex.TrimEnd(',');
							sSql="select * from OgUser where Id in (select UserId from OgUserProperty where property in ("+sFilterIndex +"))";
							dataList=(new DbTool(this.admindbAccess)).SelectList(sSql);
							break;

							//--前面节点的后继节点：从作业表取出
							//	<Executer>TD00000420</Executer>
							//	<ExecuterType>NodeJoin</ExecuterType>
						case "NodeJoin":
							//汇集前面
							sSql="select "+
								" OwnerUserId Id,OwnerUserName Name from WfWorkList where FlowId = '"+
                                SqlQuote(FlowId)+
								"' AND TaskDefineId ='"+SqlQuote(sExecuter)+"'" ;
							// Owners of work items for that task define in the given flow.
							dataList=(new DbTool(this.admindbAccess)).SelectList(sSql);
							// The loop deletes rows from the end down to index 1, so only the
							// first row returned is kept.
							for(int i=dataList.GetItemCount()-1;i>0;i--)
							{
								dataList.Remove(i);
							}
							break;
						default:
							break;
					}
				}
				else
				{
					resultDs["Flag"]="False";
				}

				// Only a non-empty list is added, named UserList. A blank Executer also lands here
				// with Flag False.
				if(dataList.GetItemCount() > 0)//只存给用户。
				{
					
					dataList.SetName("UserList");
					resultDs.Add(dataList);
				}
				else
				{
					resultDs["Flag"]="False";
				}
				return resultDs;
				#endregion
			}
			catch(DbException err)
			{
				return DbTool.GetResultDs(err.Result, err.ErrorMsg);
			}


		}

		//获取环节历史处理人
		private string GetHisByTaskId(DataList hisTable, string taskDefineId)
		{
			// Collects history rows whose TaskId equals taskDefineId and returns 'ids:names', each
			// comma-joined in the same order, e.g. '7,9:A,B'. With no match, the result is ':'.
			StringBuilder sbId = new StringBuilder();
			StringBuilder sbName = new StringBuilder();
			ArrayList ar = hisTable.GetItems("//Item[@TaskId='" + taskDefineId + "']");
			foreach(DataItem item in ar)
			{
				sbId.Append(item.GetAttr("ExecutorId"));
				sbId.Append(",");
				sbName.Append(item.GetAttr("ExecutorName"));
				sbName.Append(",");
			}
            return sbId.ToString().TrimEnd(',') + ":" + sbName.ToString().TrimEnd(',');
		}

		private static string SqlQuote(string value)
		{
			// Doubles single quotes for use inside a SQL literal, and turns null into an empty
			// string.
			return value == null ? "" : value.Replace("'", "''");
		}

		#region Web 窗体设计器生成的代码

		override protected void OnInit(EventArgs e)
		{


			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			// InitializeComponent has already attached Page_Load to Load, so the handler is in
			// place before the Load event is raised.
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
