/*
 * Calls the task, trace, audit and consign pages the way their client script does, signed in as
 * USR00001 or USR00002, and checks the DataStore replies and the WfWorkList, WfFlow, WfAudit and
 * WfConsign-side effects. Each test seeds its own flow with EngineTests.NewFlow on the shared
 * database, then posts DataStore XML built from P params plus inline lists and forms. The assembly
 * attribute turns off parallel runs, so the test classes here take turns at the one database.
 */
using System;
using System.Net;
using Goodway.Data;
using Site.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkItem.Tests
{
	/// <summary>The jobs of the task, tracking and consign pages as their client calls them.</summary>
	public class PageTests : IClassFixture<SiteFixture>
	{
		private readonly SiteFixture site;
		/// <summary>
		/// xUnit builds a new instance for each test, so the constructor signs both users in again
		/// and each test gets fresh cookies.
		/// </summary>
		private readonly CookieContainer admin, zhangsan;
		private static readonly DbAccess Db = EngineTests.Db;

		public PageTests(SiteFixture site)
		{
			this.site = site;
			admin = site.SignIn("USR00001");
			zhangsan = site.SignIn("USR00002");
		}

		/// <summary>A DataStore of these params, lists and forms, posted as the pages' client script does.</summary>
		private DataStore Post(CookieContainer user, string page, string xml)
		{
			// Wraps the fragments in a DataStore root, sends them with that user's cookies and
			// parses the reply.
			return new DataStore(site.Send(page, "<DataStore>" + xml + "</DataStore>", user));
		}

		private static string P(string name, string value)
		{
			// The value is inserted as it is, without escaping.
			return "<Param Name='" + name + "'>" + value + "</Param>";
		}

		[Fact]
		public void TaskPagesHandAFlowFromTaskToTaskToItsEnd()
		{
			string itemId = EngineTests.NewFlow();
			string flowId = new DbRecord(Db, "WfWorkList", itemId)["FlowId"];
			// query returns the item's TaskDefineId and a WorkList of the flow's two items. The
			// rendered page offers a Strong submit to TD00003, and getuserlist turns a SysUser id
			// into a user name.
			DataStore reply = Post(admin, "businessframe/TaskBus.aspx", P("Action", "query") + P("WorkItemId", itemId));
			Assert.Equal("TD00002", reply["TaskDefineId"]);
			Assert.Equal(2, reply.Lists("WorkList").GetItemCount());
			Assert.Contains("ExecuteSubmit('Strong','TD00003','T','F'", site.Send("businessframe/TaskBus.aspx?WorkItemId=" + itemId, null, admin));
			Assert.Equal("zhangsan", Post(admin, "businessframe/TaskBus.aspx", P("Action", "getuserlist") + P("Executer", "USR00002") + P("ExecuterType", "SysUser")).Lists("UserList").GetValue(0, "UserName"));

			Assert.Equal("T", Post(admin, "businessframe/TaskBus.aspx", P("Action", "save") + P("WorkItemId", itemId) + P("Advice", "属实"))["IsValid"]);
			// The AuditUser list sends TD00003 to USR00002 alone. IsFlag is F while the flow runs
			// on and T below once it is Finished, and the posted Advice is stored on the item.
			reply = Post(admin, "businessframe/TaskBus.aspx", P("Action", "submit") + P("WorkItemId", itemId) + P("Result", "T") + P("ResultId", "TD00003") + P("ResultName", "同意") + P("Advice", "同意报销") + P("FuncType", "Strong") +
				"<List Name='AuditUser'><Item Id='USR00002' UserName='zhangsan'/></List>");
			Assert.Equal("F", reply["IsFlag"]);
			Assert.Equal("同意报销", new DbRecord(Db, "WfWorkList", itemId)["Advice"]);

			string next = EngineTests.NewItem(flowId, "TD00003", "USR00002");
			// FileBus titles the next item as the task name with the related name in brackets.
			Assert.Equal("领导审批(差旅费报销-张三)", Post(zhangsan, "fileflowframe/FileBus.aspx", P("Action", "query") + P("WorkItemId", next))["TitleName"]);
			// With ResultId TD00009 and an empty AuditUser list, this submit ends the flow.
			reply = Post(zhangsan, "customformflowframe/CustomFormBus.aspx", P("Action", "submit") + P("WorkItemId", next) + P("Result", "T") + P("ResultId", "TD00009") + P("ResultName", "同意") + P("Advice", "") + P("FuncType", "Strong") + "<List Name='AuditUser'/>");
			Assert.Equal("T", reply["IsFlag"]);
			Assert.Equal("Finish", new DbRecord(Db, "WfFlow", flowId)["State"]);

			// the definition routes 领导审批 back to 部门审核 with 'R': the trace grid still ends, and shows the flow's end
			Assert.Contains("flowEnd.gif", site.Send("businessframe/FlowTraceList.aspx?FlowId=" + flowId, null, admin));
			// TaskAdvice shows the advice the first submit stored.
			Assert.Contains("同意报销", site.Send("businessframe/TaskAdvice.aspx?FlowId=" + flowId, null, admin));
		}

		[Fact]
		public void TraceGridKeepsEachStepOfATaskHandledTwiceInARow()
		{
			string itemId = EngineTests.NewFlow();
			string flowId = new DbRecord(Db, "WfWorkList", itemId)["FlowId"];
			// Adds a second New TD00002 item, owned by USR00002, so the same task is handled twice
			// in a row in the grid.
			Db.ExecSql("INSERT INTO WfWorkList (Id, FlowId, TaskId, TaskName, TaskDefineId, OwnerUserId, OwnerUserName, CreateTime, State) VALUES (:p0, :p1, :p2, '部门审核', 'TD00002', 'USR00002', 'zhangsan', '2026-12-01 09:30', 'New')",
				itemId + "b", flowId, itemId + "T");
			// a route straight to END, which has no element of its own
			Db.ExecSql("UPDATE WfFlow SET LogicDefine=replace(LogicDefine, '<Item TaskId=\"TD00001\" Name=\"退回\"', '<Item TaskId=\"END\" Name=\"结束\" Type=\"\" TaskName=\"\" Condition=\"Result=''E''\"/><Item TaskId=\"TD00001\" Name=\"退回\"') WHERE Id=:p0", flowId);
			string grid = site.Send("businessframe/FlowTraceList.aspx?FlowId=" + flowId, null, admin);
			// Both item ids appear quoted in the grid, so neither step is merged into the other.
			Assert.Contains("'" + itemId + "'", grid);
			Assert.Contains("'" + itemId + "b'", grid);
		}

		[Fact]
		public void RoutesWithoutAQuotedConditionStillLoad()
		{
			string itemId = EngineTests.NewFlow();
			// Inserts an OuterLink route to TD00009 with an empty Condition ahead of 退回.
			Db.ExecSql("UPDATE WfFlow SET LogicDefine=replace(LogicDefine, '<Item TaskId=\"TD00001\" Name=\"退回\"', '<Item TaskId=\"TD00009\" Name=\"转出\" Type=\"OuterLink\" TaskName=\"\" Condition=\"\"/><Item TaskId=\"TD00001\" Name=\"退回\"') WHERE Id=:p0",
				new DbRecord(Db, "WfWorkList", itemId)["FlowId"]);
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// Both pages load the route: WfAuditAdvice gives it an empty Result value and
			// TaskBusOld an empty Flag.
			doc.LoadXml(Post(admin, "WfAuditAdvice.aspx", P("Action", "select") + P("ItemId", itemId)).ToString());
			Assert.Equal("", doc.SelectSingleNode("//Enum[@Name='Result']/Item[@Text='转出']/@Value").Value);
			doc.LoadXml(Post(admin, "businessframe/TaskBusOld.aspx", P("Action", "query") + P("WorkItemId", itemId)).ToString());
			Assert.Equal("", doc.SelectSingleNode("//Item[@Value='TD00009']/@Flag").Value);
		}

		[Fact]
		public void AuditAdviceSubmitsByTheChosenResult()
		{
			// Looks up admin's TD00002 item, the same id NewFlow returns.
			string itemId = EngineTests.NewItem(new DbRecord(Db, "WfWorkList", EngineTests.NewFlow())["FlowId"], "TD00002", "USR00001");
			string basic = "<Form Name='Basic'><WorkItemId>" + itemId + "</WorkItemId><Result>F</Result><Advice>票据不全</Advice><Notion>补齐</Notion></Form>";
			// save stores an audit and returns its Id.
			DataStore reply = Post(admin, "WfAuditAdvice.aspx", P("Action", "save") + P("ItemId", itemId) + basic);
			Assert.Equal("0", reply["DbResult"]);
			// Split on quotes, a condition such as Result='F' gives F as its second part, so the
			// second Outgoing route is the F one.
			Assert.Equal("F", reply.Lists("Outgoing").GetValue(1, "Condition").Split('\'')[1]);
			string auditId = reply["Id"];
			// submit with that Id updates the same audit's Notion and submits F, so the item gets
			// 退回 and TD00001 waits for USR00002.
			reply = Post(admin, "WfAuditAdvice.aspx", P("Action", "submit") + P("ItemId", itemId) + P("Id", auditId) + P("Result", "F") + P("Advice", "票据不全") + basic.Replace("补齐", "补齐发票"));
			Assert.Equal("0", reply["DbResult"]);
			Assert.Equal("补齐发票", new DbRecord(Db, "WfAudit", auditId)["Notion"]);
			DbRecord item = new DbRecord(Db, "WfWorkList", itemId);
			Assert.Equal("退回", item["ResultName"]);
			Assert.Equal("USR00002", EngineTests.Waiting(item["FlowId"], "TD00001"));
		}

		[Fact]
		public void AuditBusSubmitsThroughTheAuditFlowAndRecordsTheStep()
		{
			string itemId = EngineTests.NewFlow();
			string formId = new DbRecord(Db, "WfWorkList", itemId)["RelateId"];
			// The form's step record is keyed by the item's RelateId, and its lists start with a
			// comma: here only TD00001 with state 1.
			Db.ExecSql("INSERT INTO PrjAuditInfo (Id, NodeId, GroupId, ExcuteFlowId, ExcuteState) VALUES (:p0, 'PRJ00001', 'GRP00001', ',TD00001', ',1')", formId);
			DataStore reply = Post(admin, "businessframe/AuditBus.aspx", P("Action", "query") + P("WorkItemId", itemId));
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml(reply.ToString());
			// query marks the TD00003 result with DispatchType Multi.
			Assert.Equal("Multi", doc.SelectSingleNode("//Enum[@Name='Result']/Item[@Value='TD00003']/@DispatchType").Value);
			// ExcuteType 2 with an AuditUser list dispatches TD00003 only to USR00002.
			reply = Post(admin, "businessframe/AuditBus.aspx", P("Action", "submit") + P("WorkItemId", itemId) + P("TaskDefineId", "TD00002") + P("Result", "T") + P("ResultId", "TD00003") + P("FormId", formId) + P("ExcuteType", "2") + P("SendMessage", "T") + "<List Name='AuditUser'><Item Id='USR00002' UserName='zhangsan'/></List>");
			Assert.Equal("F", reply["IsFlag"]);
			Assert.Equal("USR00002", EngineTests.Waiting(new DbRecord(Db, "WfWorkList", itemId)["FlowId"], "TD00003"));	// the sender only gets the message
			// After the submit, gettype reports TD00002 and state 2 as plain values, though the
			// seeded row held ,TD00001 and ,1.
			reply = Post(admin, "businessframe/AuditBus.aspx", P("Action", "gettype") + P("FormId", formId));
			Assert.Equal("TD00002", reply["ExcuteFlowId"]);
			Assert.Equal("2", reply["ExcuteState"]);
			// a form not submitted yet has no step recorded
			Db.ExecSql("INSERT INTO PrjAuditInfo (Id, NodeId, GroupId, ExcuteFlowId, ExcuteState) VALUES (:p0, 'PRJ00001', 'GRP00001', '', '')", "N" + formId);
			// A row whose step lists are empty gives an empty ExcuteFlowId.
			reply = Post(admin, "businessframe/AuditBus.aspx", P("Action", "gettype") + P("FormId", "N" + formId));
			Assert.Equal("", reply["ExcuteFlowId"]);
		}

		[Fact]
		public void TaskBusOldMarksAnUrgentViseWithAFormInItsRelateId()
		{
			string itemId = EngineTests.NewFlow();
			string relateId = "OAV00001&" + itemId;
			// Every item of the flow gets the flow name 签报审批流程 and a RelateId of OAV00001, an
			// ampersand and the item id.
			Db.ExecSql("UPDATE WfWorkList SET FlowName='签报审批流程', RelateId=:p1 WHERE FlowId=(SELECT FlowId FROM WfWorkList WHERE Id=:p0)", itemId, relateId);
			DataStore reply = Post(admin, "businessframe/TaskBusOld.aspx", P("Action", "submit") + P("WorkItemId", itemId) + P("Result", "T") + P("ResultId", "TD00003") + "<List Name='AuditUser'/>");
			Assert.Equal("F", reply["IsFlag"]);
			// The smallest CustomSign among the items with that RelateId is T after the submit.
			Assert.Equal("T", Db.QueryValue("SELECT min(CustomSign) FROM WfWorkList WHERE RelateId=:p0", relateId));
		}

		[Fact]
		public void ConsignRulesRefuseASecondEffectiveRuleForAFlow()
		{
			// A fresh definition id keeps rules from earlier runs out of the check.
			string defId = "D" + Guid.NewGuid().ToString("N").Substring(0, 10);
			string rule = "<Form Name='RecData'><Id></Id><FlowDefId>" + defId + "</FlowDefId><FlowDefName>测试" + defId + "</FlowDefName><ConsignorId>USR00002</ConsignorId><ConsignorName>zhangsan</ConsignorName>" +
				"<ConsigneeId>USR00001</ConsigneeId><ConsigneeName>admin</ConsigneeName><IsEffect>T</IsEffect></Form>";
			// The first insert of an effective rule gives Flag T. The same rule again gives Flag
			// F, with a Hint containing 已经被委托.
			Assert.Equal("T", Post(admin, "consign/ConsignBeforeEdit.aspx", P("Action", "insert") + rule)["Flag"]);
			DataStore again = Post(admin, "consign/ConsignBeforeEdit.aspx", P("Action", "insert") + rule);
			Assert.Equal("F", again["Flag"]);
			Assert.Contains("已经被委托", again["Hint"]);
			// The list filtered by the definition holds exactly one rule, and deleting it by Id
			// gives Flag T.
			DataList list = Post(admin, "consign/ConsignBeforeList.aspx", P("Action", "query") + "<Form Name='Query'><FlowDefName>" + defId + "</FlowDefName></Form>").Lists("Default");
			Assert.Equal(1, list.GetItemCount());
			Assert.Equal("T", Post(admin, "consign/ConsignBeforeEdit.aspx", P("Action", "delete") + "<Form Name='RecData'><Id>" + list.GetValue(0, "Id") + "</Id></Form>")["Flag"]);
		}

		[Fact]
		public void ConsignAfterHandsAWorkItemOverAndBack()
		{
			string itemId = EngineTests.NewFlow();
			// CId names the parent item; insert consigns it to USR00002 with type 1 and gives Flag
			// T.
			Assert.Equal("T", Post(admin, "consign/ConsignAfterEdit.aspx", P("Action", "insert") + "<Form Name='RecData'><CId>" + itemId + "</CId><ConsigneeId>USR00002</ConsigneeId><Consignee>zhangsan</Consignee>" +
				"<ConsignorType>1</ConsignorType><ConsignMemo>出差</ConsignMemo><IsOverTimeWarn>F</IsOverTimeWarn><ConsignFinishTime></ConsignFinishTime></Form>")["Flag"]);
			// The child is found through its ConsignParentId.
			string consigned = Db.QueryValue("SELECT Id FROM WfWorkList WHERE ConsignParentId=:p0", itemId).ToString();
			// The consignee sees the child in WorklistSelect and in ConsignAfterList, which points
			// back to the parent through CId, and can open it in TaskBus.
			Assert.NotNull(Post(zhangsan, "consign/WorklistSelect.aspx?IsSingle=T", "").Lists("Default").GetItem("Id", consigned));
			Assert.Equal(itemId, Post(zhangsan, "consign/ConsignAfterList.aspx", P("Action", "query") + P("IsSingle", "T")).Lists("Default").GetItem("Id", consigned).GetAttr("CId"));
			Assert.Equal("部门审核(差旅费报销-张三)", Post(zhangsan, "businessframe/TaskBus.aspx", P("Action", "query") + P("WorkItemId", consigned))["TitleName"]);

			// delete with the child's Id and the parent's CId gives the item back: the parent is
			// New again and the child row is gone.
			Assert.Equal("T", Post(admin, "consign/ConsignAfterEdit.aspx", P("Action", "delete") + "<Form Name='RecData'><Id>" + consigned + "</Id><CId>" + itemId + "</CId></Form>")["Flag"]);
			Assert.Equal("New", new DbRecord(Db, "WfWorkList", itemId)["State"]);
			Assert.False(Db.CheckIsExist("SELECT Id FROM WfWorkList WHERE Id=:p0", consigned));
		}
	}
}
