/*
 * Serves the document-flow frame for one work item. Page_Load routes the request action to Select,
 * Save, Submit, End or GetExecuter, and each returns a DataStore that is either written straight
 * to the response or handed to ResponseDs. Select reads the work item, the flow's LogicDefine XML
 * and the executor history, builds one HTML button per outgoing route into buttonStrong, and
 * attaches the flow's work list. GetExecuter returns candidate users for a route, Save stores a
 * draft advice, Submit moves the item on and can notify earlier executors, and End closes the
 * flow.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;
using System.Text;
using Goodway.Web;
using Goodway.Data;
using DataList = Goodway.Data.DataList;
using Goodway.Public;
using Goodway.Function;
using Goodway.WebService;

using Goodway.Workflow;

namespace workflow.fileflowframe
{
	/// <summary>
	/// 公文流转Frame
	///
	/// 按钮的状态控制
	/// </summary>
	public class FileBus : PageBase
	{
        protected HtmlGenericControl title;

        /// <summary>
        /// Connection used by every database call in this page, read from AdminCntString in the
        /// System section of the configuration.
        /// </summary>
        private DbAccess admindbAccess = new DbAccess(Config.Get("System", "AdminCntString"));
        private DbAccess datadbAccess = new DbAccess(Config.Get("System", "MarketCntString"));
        /// <summary>
        /// HTML for the route buttons, appended by DrawSingleButton during Select. ASP.NET creates
        /// a new page object for each request, so the text starts empty every time.
        /// </summary>
        protected StringBuilder buttonStrong = new StringBuilder();

		private void Page_Load(System.Object sender, System.EventArgs e)
		{
			DataStore myStore=null;
			string doAction=this.RequestAction.ToLower();

			// Actions are matched in lower case. Any action not listed leaves myStore null, which
			// the branches below turn into the text "null" or an empty DataStore.
			switch (doAction)
			{
				case "default":
				case "query":
					myStore = Select();
					break ;
				case "save":
					myStore = Save();
					break ;
				case "submit":
					myStore = Submit();
					break;
                case "end":
                    myStore = End();
                    break;
                case "getuserlist":
                    myStore = GetExecuter();
                    break;
			}

			// Without IsSubmit the store is written as text and Response.End stops the page, so
			// nothing after this block runs for that request.
			if (!this.IsSubmit)
			{
				if (myStore==null) Response.Write("null");
				else Response.Write(myStore.ToString());
				Response.End();
			}
			else
			{
                if (myStore == null) ResponseDs = new DataStore();
                else            //输出
                    ResponseDs = myStore;
			}
		}

		DataStore Select()
        {
            DataStore myStore = new DataStore();
            // The work item is loaded by the WorkItemId parameter, and its Advice, TaskDefineId,
            // FlowId and ExecUrl are copied into the result.
            string workItemId = RequestDs["WorkItemId"];
            myStore["WorkItemId"] = workItemId;

            WorkItem workItem = new WorkItem(this.admindbAccess, workItemId);
            myStore["Advice"] = workItem["Advice"];
            myStore["TaskDefineId"] = workItem["TaskDefineId"];
            myStore["FlowId"] = workItem["FlowId"];
            myStore["ExecUrl"] = workItem["ExecUrl"];


            // RelateId is split on '&'. The first part is returned as FormId, and a second part of
            // exactly 8 characters switches the work-list query below. For example, "F01&12345678"
            // gives FormId "F01" and relate code "12345678".
            string[] relateIdArr = workItem["RelateId"].Split('&');
            myStore["FormId"] = relateIdArr[0];
            WfFlow wfFlow = new WfFlow(this.admindbAccess, workItem["FlowId"]);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(wfFlow["LogicDefine"]);
            // Finds the Element in the flow's LogicDefine XML whose ID equals the current
            // TaskDefineId. Its definition supplies the outgoing routes and the parameter list
            // used below.
            XmlNode node = doc.SelectSingleNode("//Element[@ID='" + workItem["TaskDefineId"] + "']");
            WfTaskDefine taskDefine = new WfTaskDefine((XmlElement)node);
            DataList dl = taskDefine.OutgoingList;
            // The executor history of this flow. GetHisByTaskId filters it for each route, and it
            // is also returned as a whole.
            DataList hisTable = wfFlow.ExecutorHistroy();

            DataList pl = taskDefine.ParameterList;

            DataItem di = null;
            for (int i = 0; i < dl.GetItemCount(); i++)
            {
                di = dl.GetItem(i);        //获得TastId

                // Flag is the route's Condition passed through WfTaskDefine.Flag. It goes into the
                // button and serves as the key into the parameter list.
                di.SetAttr("Flag", WfTaskDefine.Flag(di.GetAttr("Condition")));


                // A route is hidden only when the current task has a parameter whose Key equals
                // the Flag and whose DefaultValue is non-blank. With no such parameter, or a blank
                // default, the button shows.
                DataItem item = pl.GetItem("Key", di.GetAttr("Flag"));        //存储流程选择的默认值信息
                bool isShow = true;
                if (item != null)   //处理选中的情况
                    if (item.GetAttr("DefaultValue").Trim() != "") isShow = false;


                // NextHisUser holds the "ids:names" text for the route's target task.
                di.SetAttr("NextHisUser", GetHisByTaskId(hisTable, di.GetAttr("TaskId")));  //获得{TaskId}的历史审批人列表

                // A TaskId of END, in any letter case, is a terminal route with no task definition
                // to read. It gets Single dispatch, an empty next name and IsEnd set to T.
                if (di.GetAttr("TaskId").ToUpper() == "END")               //结束节点
                {
                    di.SetAttr("DispatchType", "Single");
                    di.SetAttr("NextName", "");
                    di.SetAttr("IsEnd", "T");
                }
                else                                    //任务节点
                {
                    // The target task's definition replaces taskDefine for the rest of this pass.
                    // dl was taken from the current task before the loop, so the loop itself is
                    // not affected.
                    taskDefine = wfFlow.GetTaskDefine(di.GetAttr("TaskId"));
                    // IsAllowSelectUser starts as F only when the target element's
                    // Params/IsAllowSelectUser text is F, and as T otherwise. A non-blank
                    // IsAllowSelectUser on the task definition then overrides either value.
                    XmlNode IsAllowSelectUserNode = doc.SelectSingleNode("//Element[@ID='" + di.GetAttr("TaskId") + "']/Params/IsAllowSelectUser");

                    if (IsAllowSelectUserNode != null && IsAllowSelectUserNode.InnerText.Trim()=="F") di.SetAttr("IsAllowSelectUser", "F");
                    else di.SetAttr("IsAllowSelectUser", "T");

                    if (taskDefine.IsAllowSelectUser != null && taskDefine.IsAllowSelectUser.Trim()!="") di.SetAttr("IsAllowSelectUser", taskDefine.IsAllowSelectUser);

                    // Missing definition values fall back: DispatchType to Single, ExecutorType
                    // and Executor to empty, and NextName to the task's Name when the route has no
                    // TaskName of its own.
                    di.SetAttr("DispatchType", (taskDefine.DispatchType == null) ? "Single" : taskDefine.DispatchType);

                    di.SetAttr("NextName", (di.GetAttr("TaskName") == "") ? taskDefine.Name : di.GetAttr("TaskName"));
                    di.SetAttr("ExecutorType", (taskDefine.ExecutorType == null) ? "" : taskDefine.ExecutorType);
                    di.SetAttr("Executor", (taskDefine.Executor == null) ? "" : taskDefine.Executor);
                    

                    // A target task of type EndTask is marked as an end route, the same as the END
                    // id.
                    if (taskDefine.Type == "EndTask") 
                    {
                        di.SetAttr("IsEnd", "T");
                    }
                    else
                    {
                        di.SetAttr("IsEnd", "F");
                    }
                }
                // Hidden routes still get a button, only with display:none, so there is one button
                // for every outgoing route.
                DrawSingleButton(di, isShow);
            }
            // Each button's text begins with the six characters "&nbsp;", so removing six
            // characters from the start drops the space before the first button. The length test
            // skips this when nothing, or too little, was written.
            if (buttonStrong.Length > 10) buttonStrong.Remove(0,6);      //对弱退特殊处理

            // The history list is returned under the name Result.
            myStore.Add(hisTable, "Result");
            if (relateIdArr.Length > 1 && relateIdArr[1].Length == 8)
            {
                string relateId = relateIdArr[1];
                // Mixed case: the WfWorkList rows whose RelateId contains the 8-character code,
                // newest first. Rows from different flows that share the code are listed together.
                DbTable workListTable = new DbTable(this.admindbAccess,
                    "WfWorkList(Id,FlowId,TaskId,TaskName,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,ResultName,Advice,State)",
                    " CreateTime Desc",
                    " RelateId like '%" + SqlEscape(relateId) + "%'");
                DataList dataReturn = workListTable.SelectDataList();
                dataReturn.SetName("WorkList");
                //处理混合类业务 

                string defaultAdvice = "";
                // For each row a fallback advice is chosen from Result: any "F" in it gives
                // "阅并驳回", and anything else, including an empty Result, gives "阅". It is written
                // only to rows whose State is Finish and whose Advice is empty.
                for(int i=0;i<dataReturn.GetItemCount();i++)
                {
                    defaultAdvice = dataReturn.GetValue(i, "Result");
                            if (defaultAdvice.IndexOf("F") != -1)
                                defaultAdvice = "阅并驳回";
                            else  defaultAdvice = "阅"; 

                    if (dataReturn.GetValue(i, "Advice") == "" && dataReturn.GetValue(i, "State") == "Finish")
                    {
   
                            dataReturn.SetValue(i, "Advice", defaultAdvice);
                    }
                    
                }
                myStore.Add(dataReturn);
            }//混合类
            else
            {
                // Without an 8-character relate code, the work list is every WfWorkList row of
                // this flow instance, newest first.
                DbTable workListTable = new DbTable(this.admindbAccess,
                    "WfWorkList(Id,FlowId,TaskName,TaskId,FlowName,RelateName,OwnerUserName,CreateTime,FinishTime,Result,ResultName,Advice,State)",
                    " CreateTime Desc",
                    " FlowId='" + SqlEscape(workItem["FlowId"]) + "'");
                DataList dataReturn = workListTable.SelectDataList();
                dataReturn.SetName("WorkList");
                //流程实例里面的阅并驳回显示
                string defaultAdvice = "";
                // Finished rows with no advice get the same fallback text as in the branch above.
                for (int i = 0; i < dataReturn.GetItemCount(); i++)
                {
                    defaultAdvice = dataReturn.GetValue(i, "Result");
                    if (defaultAdvice.IndexOf("F") != -1)
                        defaultAdvice = "阅并驳回";
                    else defaultAdvice = "阅";

                    if (dataReturn.GetValue(i, "Advice") == "" && dataReturn.GetValue(i, "State") == "Finish")
                    {

                        dataReturn.SetValue(i, "Advice", defaultAdvice);
                    }

                }
                myStore.Add(dataReturn);
                
            }
            string relateName = workItem["RelateName"];
            // One leading dot is dropped from RelateName. For example, TaskName "Review" with
            // RelateName ".Contract A" gives the title "Review(Contract A)".
            if (relateName.IndexOf(".") == 0) relateName = relateName.Remove(0, 1);
            myStore["TitleName"] = workItem["TaskName"] + "(" + relateName + ")";
            // IsConsignAudit stays F unless this item was dispatched by Consign from a parent. In
            // that case the parent chain is walked upward, and the flag becomes T at the first
            // ancestor whose ConsignType is "2".
            myStore["IsConsignAudit"] = "F";
            //处理送审标记
            if (workItem["ConsignParentId"] != "" && workItem["DispatchType"] == "Consign")
            {
                string parentId = workItem["ConsignParentId"];
                WorkItem parentWorkItem;
                // Each pass loads one ancestor. The walk stops at a ConsignType "2" match, or
                // after an ancestor that was not itself dispatched by Consign.
                do
                {
                    parentWorkItem = new WorkItem(this.admindbAccess, parentId);
                    if (parentWorkItem["ConsignType"] == "2")
                    {
                        myStore["IsConsignAudit"] = "T";
                        break;
                    }
                    parentId = parentWorkItem["ConsignParentId"];
                } while (parentWorkItem["DispatchType"] == "Consign");
            }
            return myStore;
        }

        /// <summary>
        /// 每一个按钮的布局
        /// 外部链接按钮以Weak方式提交，其余按钮以Strong方式提交
        /// </summary>
        /// <param name="di">按钮信息项</param>
        /// <param name="isShow">按钮是否显示</param>
        void DrawSingleButton(DataItem di, bool isShow)
        {
            // OuterLink routes pass Weak as the first ExecuteSubmit argument, and all other routes
            // pass Strong. The ten arguments that follow are, in order: TaskId, Flag, IsEnd,
            // NextHisUser, NextName, DispatchType, Name, ExecutorType, Executor and
            // IsAllowSelectUser, each in single quotes.
            if (di.GetAttr("Type") == "OuterLink")       //外部链接
            {
                buttonStrong.Append("&nbsp;<BUTTON class=\"jcbutton\" id='" + di.GetAttr("TaskId") + "' onclick=\"");
                buttonStrong.Append("ExecuteSubmit('Weak','");
                buttonStrong.Append(di.GetAttr("TaskId") + "','");
                buttonStrong.Append(di.GetAttr("Flag") + "','");
                buttonStrong.Append(di.GetAttr("IsEnd") + "','");
                buttonStrong.Append(di.GetAttr("NextHisUser") + "','");
                // Apostrophes are stripped from NextName because it sits inside a single-quoted
                // JavaScript argument. The other values are inserted as they are.
                buttonStrong.Append(di.GetAttr("NextName").Replace("'", "") + "','");
                buttonStrong.Append(di.GetAttr("DispatchType") + "','");
                buttonStrong.Append(di.GetAttr("Name") + "','");
                buttonStrong.Append(di.GetAttr("ExecutorType") + "','");
                buttonStrong.Append(di.GetAttr("Executor") + "','");
                buttonStrong.Append(di.GetAttr("IsAllowSelectUser") + "');");

                // A hidden button still carries its full onclick call; only style display:none is
                // added.
                if (isShow)
                    buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\" >");
                else
                    buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\" style=\"display:none\">");
                buttonStrong.Append("&nbsp;" + di.GetAttr("Name") + "&nbsp;");
                buttonStrong.Append("</BUTTON>");
            }
            else     //内部规则控制
            {
                buttonStrong.Append("&nbsp;<BUTTON class=\"jcbutton\" id='" + di.GetAttr("TaskId") + "' onclick=\"");
                buttonStrong.Append("ExecuteSubmit('Strong','");
                buttonStrong.Append(di.GetAttr("TaskId") + "','");
                buttonStrong.Append(di.GetAttr("Flag") + "','");
                buttonStrong.Append(di.GetAttr("IsEnd") + "','");
                buttonStrong.Append(di.GetAttr("NextHisUser") + "','");
                buttonStrong.Append(di.GetAttr("NextName").Replace("'", "") + "','");
                buttonStrong.Append(di.GetAttr("DispatchType") + "','");
                buttonStrong.Append(di.GetAttr("Name") + "','");
                buttonStrong.Append(di.GetAttr("ExecutorType") + "','");
                buttonStrong.Append(di.GetAttr("Executor") + "','");
                buttonStrong.Append(di.GetAttr("IsAllowSelectUser") + "');");

                if (isShow)
                    buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\" >");
                else
                    buttonStrong.Append("\" type=\"button\" jctype=\"jcbutton\" style=\"display:none\">");
                buttonStrong.Append("&nbsp;" + di.GetAttr("Name") + "&nbsp;");
                buttonStrong.Append("</BUTTON>");
            }
        }

        /// <summary>
        /// 按钮名称处理
        /// </summary>
        /// <param name="szName">名称</param>
        /// <returns></returns>
        private string ButtonName(string szName)
        {
            // Cuts the name into 4-character pieces joined by "<br>". "ABCDEFGHIJ" gives
            // "ABCD<br>EFGH<br>IJ", "ABCDEFGH" gives "ABCD<br>EFGH", and an empty name gives an
            // empty string. A null name throws on Length.
            string name = "";
            int len = 0;
            while (len <= szName.Length)
            {
                len = len + 4;
                if (len < szName.Length)
                    name = name + szName.Substring(len - 4, 4) + "<br>";
                else
                    name += szName.Substring(len - 4, 4 - (len - szName.Length));
            }
            return name;
        }

		/// <summary>
		/// 保存办理意见
		/// </summary>
        DataStore Save()
        {
            try
            {
                DataStore resultStore = DbTool.GetResultDs(0);
                string workitemid = RequestDs["WorkItemId", ""];//取流程id          
                string advice = RequestDs["Advice", ""];//取处理意见        
                WorkItem workitem = new WorkItem(this.admindbAccess, workitemid);
                // Advice is saved only while the work item's State is New. In any other state
                // nothing is written and IsValid is F, still with result code 0.
                if (workitem["State"] == "New")
                {
                    workitem.SaveAdvice("", "", advice);
                    resultStore["IsValid"] = "T";
                }
                else
                    resultStore["IsValid"] = "F";
                return resultStore;    
            }
            catch (DbException e)
            {
                // A database error becomes a result store carrying the exception's Result code and
                // ErrorMsg. GetExecuter, Submit and End end with the same pattern.
                return DbTool.GetResultDs(e.Result, e.ErrorMsg);
            }
        }

		/// <summary>
		/// 获取办理人
		/// 区分角色用户
		/// 都加逗号分隔
		/// </summary>
        DataStore GetExecuter()
        {
            try
            {
                DataStore resultStore = DbTool.GetResultDs(0);
                string taskExecutor = RequestDs["Executer", ""];
                string executerType = RequestDs["ExecuterType", ""];
                string flowId = RequestDs["FlowId", ""];
                string selectSql = "";
                DataList selectList = new DataList();
                // An empty Executer skips every query and sets Flag to False.
                if (taskExecutor.Trim() != "")
                {
                    string criteria = "";                                  //对执行人处理  办理人用,分割
                    // Each executor is escaped and quoted, then the trailing comma is removed. For
                    // example, "u1,o'k" gives 'u1','o''k'.
                    foreach (string str in taskExecutor.Split(','))
                        criteria += "'" + SqlEscape(str) + "',";
                    criteria = criteria.Remove(criteria.Length - 1, 1);
                    switch (executerType)
                    {
                        // SysRole and OrgRole run the same query: users who hold any of the listed
                        // values as a property in OgUserProperty.
                        case "SysRole":
                            selectSql = "select * from OgUser where Id in (select UserId from OgUserProperty where property in ("
                                        + criteria + "))";
                            selectList = new DbTool(this.admindbAccess).SelectList(selectSql);
                            break;
                        case "OrgRole":
                            selectSql = "select * from OgUser where Id in (select UserId from OgUserProperty where property in ("
                                        + criteria + "))";
                            selectList = new DbTool(this.admindbAccess).SelectList(selectSql);
                            break;
                        case "SysUser":
                            // SysUser treats the list as user ids.
                            selectSql = "select * from OgUser where Id in (" + criteria + ")";
                            selectList = new DbTool(this.admindbAccess).SelectList(selectSql);
                            break;
                        // SameDept keeps the last 8 characters of each executor entry. Every entry
                        // must have at least 8 characters or Substring throws, and that exception
                        // is not a DbException, so the catch below does not take it.
                        case "SameDept":   //取得指定节点部门关联的人办角色 
                            string[] orgNodeIdString = taskExecutor.Split(',');  //角色列表类似"OgRole.DEPT30.0003"                     
                            foreach (int i in Enumerable.Range(0, orgNodeIdString.Length))  // 角色列表改成8位"DEPT30
                                orgNodeIdString[i] = orgNodeIdString[i].Substring(orgNodeIdString[i].Length - 8, 8);
                            criteria = "";
                            // Every property of the current user with PropertyType PTE00001 is
                            // paired with every 8-character code as Property.code; a property R1
                            // with code 12345678 gives 'R1.12345678'. With no such property the
                            // criteria stay empty and no query runs.
                            foreach (int i in Enumerable.Range(0, this.UserState.UserProp.GetItemCount()))   //拼装用户的角色列表
                            {
                                DataItem item = this.UserState.UserProp.GetItem(i);
                                if (item.GetAttr("PropertyType") == "PTE00001")  //是角色类型的字符串
                                {
                                    for (int j = 0; j < orgNodeIdString.Length; j++)   //匹配关联部门
                                        criteria = criteria + "'" + SqlEscape(item.GetAttr("Property")) + "." + SqlEscape(orgNodeIdString[j]) + "',";  //角色属性列表
                                }
                            }
                            criteria = criteria.TrimEnd(',');
                            if (criteria != "")      //存在关联部门的角色
                            {
                                selectSql = "select * from OgUser where Id in (select UserId from OgUserProperty where property in ("
                                            + criteria + "))";
                                selectList = new DbTool(this.admindbAccess).SelectList(selectSql);
                            }
                            break;
                        // NodeJoin lists the owners of this flow's work-list rows whose
                        // TaskDefineId equals the whole Executer text, renamed to Id and Name.
                        case "NodeJoin":
                            selectSql = "select OwnerUserId Id,OwnerUserName Name from WfWorkList where FlowId = " + "'"
                                        + SqlEscape(flowId) + "' AND TaskDefineId ='" + SqlEscape(taskExecutor) + "'";
                            selectList = new DbTool(this.admindbAccess).SelectList(selectSql);
                            break;
                    }
                }
                else
                {
                    resultStore["Flag"] = "False";
                }
                // An unknown executor type, a skipped SameDept query or an empty result all leave
                // no users, which sets Flag to False. Otherwise the users are returned as
                // UserList.
                if (selectList.GetItemCount() > 0)
                {
                    selectList.SetName("UserList");
                    resultStore.Add(selectList);
                }
                else
                {
                    resultStore["Flag"] = "False";
                }
                return resultStore;
            }
            catch (DbException e)
            {
                return DbTool.GetResultDs(e.Result, e.ErrorMsg);
            }
        }

        /// <summary>
        /// 提交办理信息
        /// 根据所选任务执行下一步操作
        /// </summary>
        DataStore Submit()
        {
            try
            {
                DataStore resultStore = DbTool.GetResultDs(0);
                //获取流程实例号
                string workItemId = RequestDs["WorkItemId"];
                WorkItem workitem = new WorkItem(this.admindbAccess, workItemId);
                // Only these five request values are passed to the work item, plus the
                // TaskExecutor list built below.
                DataStore ds = new DataStore();
                ds["Result"] = RequestDs["Result"];
                ds["ResultId"] = RequestDs["ResultId"];
                ds["ResultName"] = RequestDs["ResultName"];
                ds["Advice"] = RequestDs["Advice"];
                ds["DispatchType"] = RequestDs["DispatchType"];
                //由得到的用户信息取得指定用户的备案信息存到TaskExecutor
                string userId = "";//流程实例所关联的用户ID
                string userName = "";//关联的用户的用户名
                DataList taskExecutor = new DataList();
                DataList userData = RequestDs.Lists("AuditUser");

                // AuditUser rows are joined into comma lists, with each name taken from UserName
                // or, when that is empty, from Name. Rows {u1, UserName Li} and {u2, Name Wang}
                // give "u1,u2," and "Li,Wang,", which are trimmed before use.
                foreach (int i in Enumerable.Range(0, userData.GetItemCount()))
                {
                    userId = userId + userData.GetValue(i, "Id") + ",";
                    userName += userData.GetValue(i, "UserName")==""? userData.GetValue(i, "Name") + ",": userData.GetValue(i, "UserName") + ",";
                }

                //将userId和userName存到taskExecutor
               
               WorkItem.TaskExecutor(RequestDs["ResultId"],
                                userId.TrimEnd(','),
                                userName.TrimEnd(','),
                                taskExecutor);

               // TaskExecutor was filled by the static WorkItem.TaskExecutor call above, from the
               // chosen ResultId and the joined users.
               ds.Add(taskExecutor, "TaskExecutor");  

                //退回时发送消息
                string SendMessage = RequestDs["SendMessage", "F"];

                if (SendMessage == "T")
                {
                    WfFlow wfFlow = new WfFlow(this.admindbAccess, workitem["FlowId"]);
                  
                    // The current user's id is appended to the list, which still ends in a comma,
                    // giving for example "u1,u2,me", or just "me" when no user was chosen.
                    // ExecutorDistinct turns that into the recipient list, and no message is sent
                    // when it comes back empty.
                    userId += this.UserState.UserId;
                    String executorDistinck = wfFlow.ExecutorDistinct(userId);  //排除已处理人
                    
                   
                    if (executorDistinck != "")
                    {
                        // The message is sent as the current user at high importance, with the
                        // flow name and relate name as the title and the submitted advice in the
                        // body.
                        MessageClient.EasySendNewMessage(this.admindbAccess,
                                                        wfFlow["Name"] + "-" + wfFlow["RelateName"],//标题
                                                        "",//发件备注
                                                        executorDistinck,//收件人
                                                        wfFlow["Name"] + "-" + wfFlow["RelateName"] + " 流程审批被打回，任务已发送到相关人员！意见批示：" + ds["Advice"],//消息详细
                                                        "high",//重要级别
                                                        "none",
                                                        "either",
                                                        this.UserState.UserId,
                                                        this.UserState.UserName,
                                                        "");

                    }
                }
                //执行下一个任务
                string EndFlag="";
                // FuncType Weak uses Submit_Free, and any other value, including a missing one,
                // uses the normal Submit. This is the same Weak/Strong split that the buttons
                // carry.
                if (RequestDs["FuncType", ""] == "Weak")
                    EndFlag = workitem.Submit_Free(ds);
                else
                    EndFlag = workitem.Submit(ds);

                // IsFlag is T only when the submit call returns end in any letter case, which
                // marks that the flow finished.
                if (EndFlag.ToLower().Equals("end")) resultStore["IsFlag"] = "T";
                else resultStore["IsFlag"] = "F";

                return resultStore;
            }
            catch (DbException e)
            {
                return DbTool.GetResultDs(e.Result, e.ErrorMsg);
            }
        }

        DataStore End()
        {
            try
            {
                //获取流程实例号
                string workItemId = RequestDs["WorkItemId"];
                WorkItem workitem = new WorkItem(this.admindbAccess, workItemId);
                // Ends the whole flow of this work item; success returns code 0.
                workitem.EndFlow();

                return DbTool.GetResultDs(0);
            }
            catch (DbException e)
            {
                return DbTool.GetResultDs(e.Result, e.ErrorMsg);
            }
        }

        private string GetHisByTaskId(DataList dl, string taskDefineId)
        {
            StringBuilder executorIds = new StringBuilder();
            StringBuilder executors = new StringBuilder();

            // Picks the history items whose TaskId equals the route's task id and joins their ids
            // and names into "ids:names", such as "u1,u2:Li,Wang". With no match the result is
            // ":".
            ArrayList arr = dl.GetItems("//Item[@TaskId='" + taskDefineId + "']");

            foreach (DataItem di in arr)
            {
                executorIds.Append(di.GetAttr("ExecutorId"));
                executorIds.Append(",");
                executors.Append(di.GetAttr("ExecutorName"));
                executors.Append(",");
            }
            return executorIds.ToString().TrimEnd(',') + ":" + executors.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Doubles single quotes for use inside SQL string literals, so O'Neil becomes O''Neil. A
        /// null value is returned unchanged.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

		#region Web 窗体设计器生成的代码
		/// <summary>
		/// InitializeComponent runs before base.OnInit so Page_Load is attached to Load before that
		/// event fires.
		/// </summary>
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
