/*
 * Code-behind for a workflow task page that answers requests according to the action name. The
 * actions load a work item's details, save an advice, submit or end the flow, or list candidate
 * executors. Select reads the flow's XML definition to describe each outgoing path and renders one
 * HTML button per path into buttonStrong. It also gathers the approval history and works out
 * whether the item sits in a consign chain. Submit and GetExecuter read their inputs from
 * RequestDs and work against the admin database, or the project database for project roles,
 * through the WorkItem and WfFlow helpers.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Goodway.WebService;
using Goodway.Data;
using DataList = Goodway.Data.DataList;
using Goodway.Public;
using Goodway.Project;
using Goodway.Web;
using Goodway.Workflow;
using System.Text;
using System.Xml;
using System.Data.Sql;
using System.Data.SqlClient;

 /*          
 ================================================================================
 模块：TaskBus
 创建：2017-4-22 10:08:05
 说明：此类作为表【TaskBus.aspx】的代码后置类
================================================================================
*/

namespace workflow.businessframe
{
	/// <summary>
	/// TaskBus 的摘要说明。
	/// </summary>
	public class TaskBus : PageBase
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl title;
		protected System.Web.UI.HtmlControls.HtmlGenericControl FormFrame;
		/// <summary>
		/// Three connections built from configuration keys: the admin database holds work items,
		/// flows and users, and prjdb is queried only for project roles in GetExecuter.
		/// </summary>
		DbAccess admindbAccess = new DbAccess(Config.Get("System", "AdminCntString"));
		DbAccess datadbAccess = new DbAccess(Config.Get("System", "MarketCntString"));
		DbAccess prjdb = new DbAccess(Config.Get("System", "ProjectCntString"));
        /// <summary>
        /// Accumulates the HTML of the next-step buttons that Select builds through
        /// DrawSingleButton; each button is appended in order of the outgoing list.
        /// </summary>
        protected System.Text.StringBuilder buttonStrong = new System.Text.StringBuilder();
		private void Page_Load(object sender, System.EventArgs e)
		{
			DataStore ds = null;
			// The action name is compared in lower case, so "Save" and "save" both reach Save; an
			// unknown action leaves ds null.
			switch (RequestAction.ToLower())
			{
				case "default":
				case "query":
					ds = Select();
					break;
				case "save":
					ds = Save();
					break;
				case "submit":
					ds = Submit();
					break;
				case "end":
					ds = End();
					break;
				case "getuserlist":
					ds = GetExecuter();
					break;
				default:
					break;
			}
			// When IsSubmit is false the result is written straight out as text ("null" for no
			// result) and Response.End stops the page. Otherwise it is handed to ResponseDs, with
			// an empty DataStore standing in for null.
			if (IsSubmit == false)
			{
				if (ds == null)
				{
					Response.Write("null");
				}
				else
				{
					Response.Write(ds.ToString());
				}
				Response.End();
			}
			else
			{
				if (ds == null)
				{
					ResponseDs = new DataStore();					
				}
				else
				{
					ResponseDs = ds;
				}
			}
		}

		/// <summary>
		/// Builds the view model for one work item: its basic fields, per-path button data, flow
		/// history, the work list with filled-in advices, a display title and the consign flag.
		/// </summary>
		private DataStore Select( )
		{
			DataStore ds = new DataStore();
			string workItemId = RequestDs["WorkItemId"];
            ds["WorkItemId"] =workItemId;
			WorkItem workItem = new WorkItem(admindbAccess,workItemId);
			ds["Advice"] = workItem["Advice"];
			ds["TaskDefineId"] = workItem["TaskDefineId"];
			ds["FlowId"] = workItem["FlowId"];
            ds["ExecUrl"] = workItem["ExecUrl"];
//外部表单操作 urlxxx&actionStateParam
            string relateSet = workItem["RelateId"];
            // RelateId holds a form part and an optional second part joined by '&'; the first part
            // is always the FormId, and a second part of exactly eight characters later selects
            // how the work list is filtered.
            string[] formData = relateSet.Split('&');
            ds["FormId"] = formData[0];

			WfFlow flow = new WfFlow(admindbAccess,workItem["FlowId"]);
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(flow["LogicDefine"]);
			// Finds the current task's element in the flow's LogicDefine XML by its ID attribute,
			// so the task definition is read from the flow itself.
			XmlNode xmlNode = xmldoc.SelectSingleNode("//Element[@ID='" + workItem["TaskDefineId"] + "']");
			WfTaskDefine taskDefine = new WfTaskDefine((XmlElement)xmlNode);
 			
			DataList outgoing = taskDefine.OutgoingList;
			
			DataList hisTable = flow.ExecutorHistroy();
   

            DataList parameterList = taskDefine.ParameterList;//设置的参数
			DataItem targetTaskItem=null;
			// For each outgoing path, sets its Flag from the condition, its previous executors and
			// its target settings, then draws its button.
			for(int i=0;i<outgoing.GetItemCount();i++)
			{
				targetTaskItem = outgoing.GetItem(i);
				targetTaskItem.SetAttr("Flag",WfTaskDefine.Flag(targetTaskItem.GetAttr("Condition")));
                // A parameter whose Key equals the path's Flag and has a non-blank DefaultValue
                // hides the button, so that path is still rendered but with display:none.
                DataItem parameter = parameterList.GetItem("Key", targetTaskItem.GetAttr("Flag"));
                bool isDisplay = true;
                if (parameter != null && parameter.GetAttr("DefaultValue").Trim() != "") isDisplay = false;
				targetTaskItem.SetAttr("NextHisUser",GetHisByTaskId(hisTable,targetTaskItem.GetAttr("TaskId")));
				// The pseudo task "END" (any case) has no definition to look up, so it gets Single
				// dispatch, an empty next name and IsEnd "T".
				if(targetTaskItem.GetAttr("TaskId").ToUpper()=="END")
				{
					targetTaskItem.SetAttr("DispatchType","Single");
					targetTaskItem.SetAttr("NextName","");
					targetTaskItem.SetAttr("IsEnd","T");
				}
				else
				{
					// Reuses the taskDefine variable for the target task; from here on it no
					// longer refers to the current task.
					taskDefine = flow.GetTaskDefine(targetTaskItem.GetAttr("TaskId"));
					XmlNode xmlValue = xmldoc.SelectSingleNode("//Element[@ID='" + targetTaskItem.GetAttr("TaskId") + "']/Params/IsAllowSelectUser");
					// IsAllowSelectUser defaults to "T" unless the target's
					// Params/IsAllowSelectUser is "F"; a non-blank value on the task definition
					// then overrides both.
					if(xmlValue != null && xmlValue.InnerText.Trim()=="F")	
						targetTaskItem.SetAttr("IsAllowSelectUser","F");
					else
						targetTaskItem.SetAttr("IsAllowSelectUser","T");
					if(taskDefine.IsAllowSelectUser!=null&&taskDefine.IsAllowSelectUser.Trim()!="")
						targetTaskItem.SetAttr("IsAllowSelectUser",taskDefine.IsAllowSelectUser);
					targetTaskItem.SetAttr("DispatchType",(taskDefine.DispatchType==null) ? "Single" : taskDefine.DispatchType);
					// A name set on the outgoing path wins over the target definition's name.
					targetTaskItem.SetAttr("NextName",(targetTaskItem.GetAttr("TaskName")=="")?taskDefine.Name:targetTaskItem.GetAttr("TaskName"));
					targetTaskItem.SetAttr("ExecutorType",taskDefine.ExecutorType==null? "" :taskDefine.ExecutorType);
                    targetTaskItem.SetAttr("Executor", taskDefine.Executor == null ? "" : taskDefine.Executor);
					if(taskDefine.Type =="EndTask")
						targetTaskItem.SetAttr("IsEnd","T");
					else
						targetTaskItem.SetAttr("IsEnd","F");					
				}
                               
              DrawSingleButton(targetTaskItem, isDisplay);
			}

            // Each button begins with "&nbsp;" (six characters), so this strips the leading space
            // of the first button once any button was drawn.
            if (buttonStrong.Length >10) buttonStrong.Remove(0, 6);

			ds.Add(hisTable,"Result");
            // An eight-character second RelateId part filters the history by a LIKE match on
            // RelateId, which can span several flows; otherwise only this flow's work items are
            // listed.
            if (formData.Length > 1 && formData[1].Length == 8)
                {
                    DbTable his = new DbTable(admindbAccess, "WfWorkList(Id,FlowId,TaskName,TaskId,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,ResultName,Advice,State)", " CreateTime Desc", " RelateId like '%" + formData[1].Replace("'", "''") + "%'");
                    DataList workList = his.SelectDataList();
                    workList.SetName("WorkList");
                    string defaultAdvice = "";
                    for (int i = 0; i < workList.GetItemCount(); i++)
                    {
                        // Any Result containing "F" maps to the disagree text, anything else to
                        // the agree text; the text only fills finished rows whose Advice is empty.
                        defaultAdvice = workList.GetValue(i, "Result");
                        if (defaultAdvice.IndexOf("F") != -1)
                            defaultAdvice = "不同意";
                        else
                            defaultAdvice = "同意";
                        if (workList.GetValue(i, "Advice") == "" && workList.GetValue(i, "State") == "Finish") workList.SetValue(i, "Advice", defaultAdvice);
                    }
                    ds.Add(workList);
                }
                else
                {
                    // Same history query and advice defaulting as above, but limited to the
                    // current FlowId.
                    DbTable his = new DbTable(admindbAccess, "WfWorkList(Id,FlowId,TaskName,TaskId,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,ResultName,Advice,State)", " CreateTime Desc", " FlowId='" + workItem["FlowId"] + "'");
                    DataList workList = his.SelectDataList();
                    workList.SetName("WorkList");
                    string defaultAdvice = "";
                    for (int i = 0; i < workList.GetItemCount(); i++)
                    {
                        defaultAdvice = workList.GetValue(i, "Result");
                        if (defaultAdvice.IndexOf("F") != -1)
                            defaultAdvice = "不同意";
                        else
                            defaultAdvice = "同意";
                        if (workList.GetValue(i, "Advice") == "" && workList.GetValue(i, "State") == "Finish") workList.SetValue(i, "Advice", defaultAdvice);
                    }
                    ds.Add(workList);
                }
            string relName = workItem["RelateName"];
            // Only a single leading dot is removed, so ".Contract A" gives the title
            // "TaskName(Contract A)".
            if (relName.IndexOf(".") == 0) relName = relName.Remove(0, 1);
            ds["TitleName"] = workItem["TaskName"] + "(" + relName + ")";

            //增加转办任务支持
            ds["IsConsignAudit"] = "F";
            // Walks up the consign chain through ConsignParentId while each parent is itself a
            // Consign dispatch; any ancestor with ConsignType "2" marks the item for consign audit
            // and stops the walk.
            if (workItem["ConsignParentId"] != "" && workItem["DispatchType"] == "Consign")
            {
                string parentId = workItem["ConsignParentId"];
                WorkItem parentWorkItem;
                do
                {
                    parentWorkItem = new WorkItem(admindbAccess, parentId);
                    if (parentWorkItem["ConsignType"] == "2")
                    {
                        ds["IsConsignAudit"] = "T";
                        break;
                    }
                    parentId = parentWorkItem["ConsignParentId"];
                }
                while (parentWorkItem["DispatchType"] == "Consign");
            }

			return ds;
		}

        
        /// <summary>
        /// Appends one button whose onclick calls ExecuteSubmit with eleven quoted arguments taken
        /// from the path item. The first argument is 'Weak' for OuterLink paths and 'Strong'
        /// otherwise, the same literal Submit tests in FuncType.
        /// </summary>
        private void DrawSingleButton(DataItem di,bool isShow)
        {
            if (di.GetAttr("Type") == "OuterLink")
            {
                buttonStrong.Append("&nbsp;<BUTTON class=\"jcbutton\" id='" + di.GetAttr("TaskId") + "' onclick=\"");

                buttonStrong.Append("ExecuteSubmit('Weak','"

                    + di.GetAttr("TaskId") + "','"

                    + di.GetAttr("Flag") + "','"

                    + di.GetAttr("IsEnd") + "','"

                    + di.GetAttr("NextHisUser") + "','"

                    + di.GetAttr("NextName").Replace("'","") + "','"

                    + di.GetAttr("DispatchType") + "','"

                    + di.GetAttr("Name") + "','"

                    + di.GetAttr("ExecutorType") + "','"

                    + di.GetAttr("Executor") + "','" 

                    + di.GetAttr("IsAllowSelectUser") + "');");

                // Hidden paths still produce the button, only styled display:none, so the page
                // keeps the same set of ids.
                if (isShow)
                    buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\" >");
                else
                    buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\" style=\"display:none\">");
                
                buttonStrong.Append("&nbsp;" + di.GetAttr("Name")+"&nbsp;");
                buttonStrong.Append("</BUTTON>");
            }
            else //内部工作表单系统
            {
                buttonStrong.Append("&nbsp;<BUTTON class=\"jcbutton\" id='" + di.GetAttr("TaskId") + "' onclick=\"");

                buttonStrong.Append("ExecuteSubmit('Strong','"

                    + di.GetAttr("TaskId") + "','"

                    + di.GetAttr("Flag") + "','"

                    + di.GetAttr("IsEnd") + "','"

                    + di.GetAttr("NextHisUser") + "','"

                    + di.GetAttr("NextName").Replace("'", "") + "','"

                    + di.GetAttr("DispatchType") + "','"

                    + di.GetAttr("Name") + "','"

                    + di.GetAttr("ExecutorType") + "','"

                    + di.GetAttr("Executor") + "','" 

                    + di.GetAttr("IsAllowSelectUser") + "');");

                if (isShow)
                    buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\" >");
                else
                    buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\" style=\"display:none\">");
                
                buttonStrong.Append("&nbsp;" + di.GetAttr("Name")+"&nbsp;");
                buttonStrong.Append("</BUTTON>");
            }
        }

        /// <summary>
        /// Splits a name into four-character chunks joined by "&lt;br&gt;". Example "ABCDEFGHIJ":
        /// i=4 gives "ABCD&lt;br&gt;", i=8 gives "EFGH&lt;br&gt;", i=12 takes the remaining two as
        /// "IJ". An eight-character name ends with one extra empty chunk.
        /// </summary>
        private string ButtonName(string szName)
        {
            string szValue="";
            int i = 0;
            while (i <= szName.Length)
            {
                i += 4;
                if(i<szName.Length)
                    szValue+=szName.Substring(i-4,4)+"<br>";
                else
                    szValue+=szName.Substring(i-4,4-(i-szName.Length));
            }
            return szValue;
        }

        /// <summary>
        /// Stores the advice only while the work item is still in state "New" and reports that with
        /// IsValid "T"/"F"; database errors come back as a result DataStore instead of propagating.
        /// </summary>
        private DataStore Save()
		{
			try
			{
				string workItemId = RequestDs["WorkItemId",""];
                string advice = RequestDs["Advice", ""];
				
				WorkItem workItem = new WorkItem(admindbAccess,workItemId);				
				DataStore ds = DbTool.GetResultDs(DbResult.Succeed);
				if(workItem["State"]== "New")
				{
					workItem.SaveAdvice("","",advice);
					ds["IsValid"] = "T";
				}
				else
					ds["IsValid"] = "F";
					
				return ds;
			}
			catch(DbException ex)
			{
				return DbTool.GetResultDs(ex.Result, ex.ErrorMsg);
			}
		}
		
		/// <summary>
		/// Resolves the comma-separated Executer value into users according to ExecuterType. Flag
		/// "False" is returned when Executer is blank or nothing is found; otherwise the users come
		/// back as "UserList".
		/// </summary>
		private DataStore GetExecuter( )
		{
			try
			{
				DataStore ds = DbTool.GetResultDs(DbResult.Succeed);
				string ExecuterString = RequestDs["Executer",""];
				string ExecuterType = RequestDs["ExecuterType",""];
                string FlowId = RequestDs["FlowId", ""];     
                string sql = "";
                DataList userDl = new DataList();
				if(ExecuterString.Trim()!="")
				{
					switch(ExecuterType)
					{
					    // SysRole and OrgRole run the same query: users holding any of the listed
					    // properties. Each value is quoted with single quotes doubled, and the
					    // trailing comma is removed.
					    case "SysRole":
						    string strCriteria="";
						    string[] strP = ExecuterString.Split(',');//一个或者多个
                            foreach (string s in strP)
                                strCriteria += "'" + s.Replace("'", "''") + "',";
						    strCriteria=strCriteria.Remove(strCriteria.Length-1,1);
						    sql = "select * from OgUser where Id in (select UserId from OgUserProperty where property in (" + strCriteria + "))";
						    userDl = new DbTool(admindbAccess).SelectList(sql);
						    break;
					    case "OrgRole":
						    strCriteria="";
						    strP = ExecuterString.Split(',');//一个或者多个
                            foreach (string s in strP)
                                strCriteria += "'" + s.Replace("'", "''") + "',";
						    strCriteria=strCriteria.Remove(strCriteria.Length-1,1);
						    sql = "select * from OgUser where Id in (select UserId from OgUserProperty where property in ("+strCriteria+"))";
						    userDl=new DbTool(admindbAccess).SelectList(sql);
						    break;
					    case "SysUser":
						    strCriteria="";
						    strP = ExecuterString.Split(',');//一个或者多个
						    foreach (string s in strP)
                                strCriteria += "'" + s.Replace("'", "''") + "',";
						    strCriteria=strCriteria.Remove(strCriteria.Length-1,1);
						    sql = "select * from OgUser where Id in ("+strCriteria+")";
						    userDl=new DbTool(admindbAccess).SelectList(sql);
						    break;
					    // Each entry is cut to its last eight characters (entries must be at least
					    // that long or Substring throws) and prefixed by every department-level
					    // property of the current user, giving "Property.suffix" values.
					    case "SameDept": //交部门同事
						    strP = ExecuterString.Split(',');
						    for(int k=0;k<strP.Length;k++)//属性位数替换：BE00000c->BE00000007 
                                strP[k] = strP[k].Substring(strP[k].Length - 8, 8);
						    
						    DataNode node=base.UserState.UserProp;
                            string deptCriteria ="";
						    for(int i=0;i<node.GetItemCount();i++)
						    {
							    DataItem item=node.GetItem(i);
							    if(item.GetAttr("PropertyType")=="PTE00001") //部门级别
							    {
								    for(int j=0;j<strP.Length;j++)
									    deptCriteria+="'"+item.GetAttr("Property")+"."+strP[j].Replace("'", "''")+"',";
							    }
						    }
						    deptCriteria = deptCriteria.TrimEnd(',');
						    // With no department-level property the criteria stay empty, no query
						    // runs and the empty list yields Flag "False".
						    if(deptCriteria!="")
						    {
							    sql="select * from OgUser where Id in (select UserId from OgUserProperty where property in ("+deptCriteria+"))";
							    userDl=new DbTool(admindbAccess).SelectList(sql);
						    }
						    break;
					    case "NodeJoin"://相关任务上的同事
						    // Here Executer is a task definition id: returns the owners of that
						    // task's work items in the given flow.
						    sql = "select OwnerUserId Id,OwnerUserName Name from WfWorkList where FlowId = '"+FlowId.Replace("'", "''")+"' AND TaskDefineId ='"+ExecuterString.Replace("'", "''")+"'";
						    userDl=new DbTool(admindbAccess).SelectList(sql);
						    break;
                        case "PrjRole":
                            WfFlow flow = new WfFlow(admindbAccess, FlowId);
                            string expr = "";
                            // Each entry is either "NodeType.RoleId" or a bare RoleId, OR-joined.
                            // For "Dept.R1,R2" this gives "(  RoleId ='R1' AND NodeType='Dept' )
                            // OR  RoleId ='R2'" after the trailing " OR " (four characters) is
                            // removed.
                            string[] sp = ExecuterString.Split(',');
                            DbRecord pNode = new DbRecord(prjdb, "DesignProject", flow["NodeId"]);
                            foreach (string s in sp)
                                if (s.IndexOf(".") != -1)
                                {
                                    string[] nt = s.Split('.');
                                    expr = expr + "(  RoleId ='" + nt[1].Replace("'", "''") + "' AND NodeType='" + nt[0].Replace("'", "''") + "' ) OR ";
                                }
                                else
                                    expr = expr + " RoleId ='" + s.Replace("'", "''") + "' OR ";
                            if (expr.IndexOf("OR") != -1)
                                expr = expr.Remove(expr.Length - 4, 4);
                            
                            // Matches role rows whose FullId occurs inside the FullId of the
                            // design-project node the flow belongs to, rather than only that node.
                            sql = "SELECT PrjId,NodeId,NodeType,UserId as Id,UserName,RoleId,RoleName,Type FROM PrjUserAndRole WHERE '" + pNode["FullId"] + "'like '%'+FullId+'%'  AND (" + expr + ") ";
                            userDl = new DbTool(prjdb).SelectList(sql);
                            break;
                        case "PrjRoleSelf"://玉律本项目
                            flow = new WfFlow(admindbAccess, FlowId);
                            expr = "";
                            sp = ExecuterString.Split(',');
                            foreach (string s in sp)
                                if (s.IndexOf(".") != -1)
                                {
                                    string[] nt = s.Split('.');
                                    expr = expr + "(  RoleId ='" + nt[1].Replace("'", "''") + "' AND NodeType='" + nt[0].Replace("'", "''") + "' ) OR ";
                                }
                                else
                                    expr = expr + " RoleId ='" + s.Replace("'", "''") + "' OR ";
                            if (expr.IndexOf("OR") != -1)
                                expr = expr.Remove(expr.Length - 4, 4);

                            // Same role expression as PrjRole, but limited to rows on the flow's
                            // own NodeId.
                            sql = "SELECT PrjId,NodeId,NodeType,UserId as Id,UserName,RoleId,RoleName,Type FROM PrjUserAndRole WHERE NodeId = '" + flow["NodeId"].ToString() + "'  AND (" + expr + ") ";
                            userDl = new DbTool(prjdb).SelectList(sql);
                            break;
					    default:
						    break;
					}
				}
				else                
					ds["Flag"] = "False";
				if(userDl.GetItemCount()>0)
				{
					userDl.SetName("UserList");
					ds.Add(userDl);
				}
				else
					ds["Flag"]="False";
				
				return ds;
			}
			catch(DbException ex)
			{
				return DbTool.GetResultDs(ex.Result, ex.ErrorMsg);
			}
		}

		
		/// <summary>
		/// Collects the result, advice and chosen next users from the request and optionally
		/// messages the flow's participants. It then submits the work item in weak or strong mode
		/// and reports IsFlag "T" when the submission ended the flow.
		/// </summary>
		private DataStore Submit()
		{
			//由task的提交信息得到用户的最终任务分解，自动生成工作项
			try
			{
                
				DataStore ds = DbTool.GetResultDs(DbResult.Succeed);
				string workItemId = RequestDs["WorkItemId"];
				WorkItem workItem = new WorkItem(admindbAccess,workItemId);
				
				DataStore submitInfo = new DataStore();
				submitInfo["Result"] = RequestDs["Result"];
				submitInfo["ResultId"] = RequestDs["ResultId"];
				submitInfo["ResultName"] = RequestDs["ResultName"];
				submitInfo["Advice"] = RequestDs["Advice"];
                submitInfo["DispatchType"] = RequestDs["DispatchType"];
				

                string userId = "";
                string userName = "";

				DataList taskExecutor = new DataList();
				DataList list =  RequestDs.Lists("AuditUser");
				// Builds comma lists of ids and names from AuditUser, preferring UserName and
				// falling back to Name; the trailing commas are trimmed when passed to
				// TaskExecutor.
				for(int i=0;i<list.GetItemCount();i++)
				{
					userId += list.GetValue(i,"Id") +",";
					userName += (list.GetValue(i,"UserName")=="")?list.GetValue(i,"Name")+",":list.GetValue(i,"UserName") + ",";					
				}
				string resultId = RequestDs["ResultId"];
				WorkItem.TaskExecutor(resultId,userId.TrimEnd(','),userName.TrimEnd(','),taskExecutor);//记录下一节点任务接收者ID,姓名

                submitInfo.Add(taskExecutor, "TaskExecutor");

               //向下一步人员发出提醒信息
                string sendMessage = RequestDs["SendMessage", "F"];
                if (sendMessage == "T")
                {
                    //获得该工作流程的参与者以便发出消息提醒通知
                    WfFlow flow = new WfFlow(admindbAccess, workItem["FlowId"]);
                    // userId still ends with a comma here, so the current user becomes the last
                    // entry: "u1,u2," becomes "u1,u2,me", or just "me" when no users were chosen.
                    userId += base.UserState.UserId;//基于需要投递ID
                    //去除重复用户(采用设置无重复Key值的哈希表可以进行不区分大小写的自动去重功能)
                    string flowUserId = flow.ExecutorDistinct(userId);
                    if (flowUserId != "") //不为空
                    {
                        Goodway.WebService.MessageClient.EasySendNewMessage(admindbAccess,
                            flow["Name"] + "-" + flow["RelateName"],//消息标题
                            "",//发件人ID
                            flowUserId,//收件人ID
                            flow["Name"] + "-" + flow["RelateName"] + " 流程审批被打回，任务已发送到相关人员！意见批示：" + submitInfo["Advice"],//消息内容
                            "high", "none", "either", base.UserState.UserId, base.UserState.UserName, "");
                    }
                }                          
                string isEnd = "";
                // FuncType "Weak" matches the 'Weak' first argument of OuterLink buttons and uses
                // Submit_Free; any other value uses the normal Submit.
                if (RequestDs["FuncType", ""] == "Weak")
                    isEnd = workItem.Submit_Free(submitInfo);
                else
                    isEnd = workItem.Submit(submitInfo);


				// The returned marker is compared case-insensitively with "end".
				if(isEnd.ToLower().Equals("end"))
					ds["IsFlag"]="T";
				else
					ds["IsFlag"]="F";
				//根据人的信息提交任务，不建议在此直接开始任务，而是在提交任务后在首页开始，并转入表单进行处理
				return ds;			
			}
			catch(DbException ex)
			{
				return DbTool.GetResultDs(ex.Result, ex.ErrorMsg);
			}
		}

		/// <summary>
		/// Ends the whole flow for the given work item and returns the standard success result, or
		/// the database error result.
		/// </summary>
		private DataStore End( )
		{
			try
			{
				string workItemId = RequestDs["WorkItemId"];
				WorkItem workItem = new WorkItem(admindbAccess,workItemId);
				workItem.EndFlow();
				return DbTool.GetResultDs(DbResult.Succeed);
			}
			catch(DbException ex)
			{
				return DbTool.GetResultDs(ex.Result, ex.ErrorMsg);
			}
		}
		/// <summary>
		/// Returns "id1,id2:name1,name2" for the history rows whose TaskId equals the given id.
		/// With no rows the result is just ":", and the ids and names stay in matching order.
		/// </summary>
		private string GetHisByTaskId(DataList hisTable, string taskDefineId)
		{
			StringBuilder sbId = new StringBuilder();
			StringBuilder sbName = new StringBuilder();
			ArrayList items = hisTable.GetItems("//Item[@TaskId='"+taskDefineId+"']");
			foreach (DataItem tempItem in items)
			{
				sbId.Append(tempItem.GetAttr("ExecutorId"));
				sbId.Append(",");
				sbName.Append(tempItem.GetAttr("ExecutorName"));
				sbName.Append(",");
			}
			return sbId.ToString().TrimEnd(',')+":"+sbName.ToString().TrimEnd(',');
		}
        #region Web窗体设计器生成的代码
        override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			// InitializeComponent runs first so that Page_Load is attached to Load before the base
			// class initialises.
			base.OnInit(e);
		}
		
		/// <summary>
		///		设计器支持所需的方法 - 不要使用代码编辑器修改
		///		此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
