/*
 * Drives the work-item engine, Goodway.Workflow.WorkItem, over copies of the seeded definition
 * WFD00001, and checks the rows it leaves in WfFlow, WfTask and WfWorkList. NewFlow inserts a
 * running flow whose first task is finished and whose TD00002 item waits for USR00001. Its
 * overload rewrites who executes TD00003 in the flow's own copy of LogicDefine. Tests submit a
 * DataStore from Info, then use Waiting and NewItem to find the New items the engine dispatched.
 * Submit returns the next TaskDefineId, empty text when the flow does not move on yet, or end when
 * the flow finishes, and throws DbException when it refuses.
 */
using System;
using System.Data;
using System.Threading;
using Goodway.Data;
using Goodway.Project;
using Goodway.Public;
using Goodway.Workflow;
using Xunit;

namespace WorkItem.Tests
{
	/// <summary>Rules of the work-item engine, on copies of the seeded flow FLW00001 (费用报销流程).</summary>
	public class EngineTests
	{
		/// <summary>
		/// The connection is built from the AdminCntString setting of the System section and is
		/// shared with the other test classes of this assembly.
		/// </summary>
		internal static readonly DbAccess Db = new DbAccess(Config.Get("System", "AdminCntString"));
		/// <summary>
		/// Counter for NewFlow's tags; Interlocked keeps the suffix distinct even when two calls
		/// read the same tick value.
		/// </summary>
		private static int seq;

		/// <summary>A new running flow of 费用报销流程 (WFD00001): 填写申请 done by zhangsan, 部门审核 (TD00002) waiting for admin. Returns admin's item.</summary>
		internal static string NewFlow()
		{
			// A tag is the ticks modulo 100000000 plus the counter, for example T12345678_3, so
			// runs against the same database keep making new ids. The flow is F plus the tag and
			// its related record is R plus the tag.
			string tag = "T" + (DateTime.Now.Ticks % 100000000) + "_" + Interlocked.Increment(ref seq);
			// The flow copies Name, System and LogicDefine from WFD00001, so every route and
			// executor the tests rely on comes from that seeded definition. Each flow then holds
			// its own LogicDefine copy, which the overload can rewrite without touching other
			// flows.
			Db.ExecSql("INSERT INTO WfFlow (Id, DefineId, Name, System, RelateId, RelateName, LogicDefine, State) SELECT :p0, Id, Name, System, :p1, '差旅费报销-张三', LogicDefine, 'New' FROM WfDefine WHERE Id='WFD00001'", "F" + tag, "R" + tag);
			// Two records of six fields each, in this order: sequence, task definition id, task
			// name, owner id, owner name, state. Record 1 is the finished first task and record 2
			// the waiting TD00002.
			string[] rows = { "1", "TD00001", "填写申请", "USR00002", "zhangsan", "Finish", "2", "TD00002", "部门审核", "USR00001", "admin", "New" };
			for (int i = 0; i < rows.Length; i += 6)
			{
				// Each record inserts one WfTask row keyed K plus tag plus sequence and one
				// WfWorkList row keyed W plus tag plus sequence. Only the finished row gets Result
				// T, and CreateTime differs by the sequence digit.
				Db.ExecSql("INSERT INTO WfTask (Id, FlowId, TaskDefineId, TaskName, DispatchType, State) VALUES (:p0, :p1, :p2, :p3, 'Single', :p4)", "K" + tag + rows[i], "F" + tag, rows[i + 1], rows[i + 2], rows[i + 5]);
				Db.ExecSql("INSERT INTO WfWorkList (Id, FlowId, FlowName, FlowDefineId, TaskId, TaskName, TaskDefineId, RelateId, RelateName, OwnerUserId, OwnerUserName, CreateTime, Result, State, DispatchType) " +
					"VALUES (:p0, :p1, '费用报销流程', 'WFD00001', :p2, :p3, :p4, :p5, '差旅费报销-张三', :p6, :p7, :p8, :p9, :p10, 'Single')",
					"W" + tag + rows[i], "F" + tag, "K" + tag + rows[i], rows[i + 2], rows[i + 1], "R" + tag, rows[i + 3], rows[i + 4], "2026-12-01 09:0" + rows[i], rows[i] == "1" ? "T" : "", rows[i + 5]);
			}
			// Admin's waiting item comes from the second record.
			return "W" + tag + "2";
		}

		/// <summary>A new flow of the project node PRJ00001 whose 领导审批 (TD00003) has these executors.</summary>
		internal static string NewFlow(string executorType, string executor)
		{
			string itemId = NewFlow();
			// Replaces the seeded TD00003 executor block, SysUser with USR00001,USR00002, by the
			// given pair, and places the flow under PRJ00001 for the project-based types. The
			// replace changes nothing unless that exact text is in LogicDefine.
			Db.ExecSql("UPDATE WfFlow SET NodeId='PRJ00001', LogicDefine=replace(LogicDefine, '<ExecutorType>SysUser</ExecutorType><Executor>USR00001,USR00002</Executor>', :p1) WHERE Id=:p0",
				new DbRecord(Db, "WfWorkList", itemId)["FlowId"], "<ExecutorType>" + executorType + "</ExecutorType><Executor>" + executor + "</Executor>");
			return itemId;
		}

		/// <summary>
		/// Result carries the outcome, such as T or F. ResultId names a chosen next task, or is
		/// empty to let the Result pick the route.
		/// </summary>
		internal static DataStore Info(string result, string resultId)
		{
			DataStore info = new DataStore();
			info["Result"] = result;
			info["ResultId"] = resultId;
			return info;
		}

		/// <summary>The New items of the flow at a task: "owner,owner".</summary>
		internal static string Waiting(string flowId, string taskDefineId)
		{
			// Joins the sorted owner ids of New items: rows USR00002 and USR00001 give
			// USR00001,USR00002, and no rows give empty text.
			DataTable t = Db.QueryDataTable("SELECT OwnerUserId FROM WfWorkList WHERE FlowId=:p0 AND TaskDefineId=:p1 AND State='New' ORDER BY OwnerUserId", flowId, taskDefineId);
			string s = "";
			foreach (DataRow r in t.Rows) s += (s == "" ? "" : ",") + r[0];
			return s;
		}

		internal static string NewItem(string flowId, string taskDefineId, string owner)
		{
			// Id of the New item of that owner at that task, taking the first one the query
			// returns.
			return Db.QueryValue("SELECT Id FROM WfWorkList WHERE FlowId=:p0 AND TaskDefineId=:p1 AND OwnerUserId=:p2 AND State='New'", flowId, taskDefineId, owner).ToString();
		}

		[Fact]
		public void ResultChoosesTheRouteAndTheDefinedExecutors()
		{
			// F goes back to 填写申请, to the one who did it (NodeJoin)
			Goodway.Workflow.WorkItem item = new Goodway.Workflow.WorkItem(Db, NewFlow());
			string flowId = item["FlowId"];
			// The item and its WfTask are finished with ResultName 退回. The new item is named 修改申请
			// by the route, not by the task's own name.
			Assert.Equal("TD00001", item.Submit(Info("F", "")));
			Assert.Equal("USR00002", Waiting(flowId, "TD00001"));
			DbRecord done = new DbRecord(Db, "WfWorkList", item["Id"]);
			Assert.Equal("Finish", done["State"]);
			Assert.Equal("退回", done["ResultName"]);
			Assert.Equal("Finish", new DbRecord(Db, "WfTask", item["TaskId"])["State"]);
			Assert.Equal("修改申请", new DbRecord(Db, "WfWorkList", NewItem(flowId, "TD00001", "USR00002"))["TaskName"]);

			// T from there goes to 部门审核, to the role PRO00001 (SysRole)
			Assert.Equal("TD00002", new Goodway.Workflow.WorkItem(Db, NewItem(flowId, "TD00001", "USR00002")).Submit(Info("T", "")));
			Assert.Equal("USR00001", Waiting(flowId, "TD00002"));

			// a result no route has is refused, and the item stays waiting
			Goodway.Workflow.WorkItem audit = new Goodway.Workflow.WorkItem(Db, NewItem(flowId, "TD00002", "USR00001"));
			// Result X matches no route; Submit throws and the TD00002 item stays New.
			Assert.Throws<DbException>(() => audit.Submit(Info("X", "")));
			Assert.Equal("USR00001", Waiting(flowId, "TD00002"));
		}

		[Fact]
		public void ChosenExecutorsReplaceTheDefinedOnes()
		{
			Goodway.Workflow.WorkItem item = new Goodway.Workflow.WorkItem(Db, NewFlow());
			// TaskExecutor adds a chosen executor for TD00003 to the list, which is sent as
			// TaskExecutor. Only USR00002 then waits, though the definition names both users.
			DataStore info = Info("T", "TD00003");
			DataList executors = new DataList();
			Goodway.Workflow.WorkItem.TaskExecutor("TD00003", "USR00002", "zhangsan", executors);
			info.Add(executors, "TaskExecutor");
			Assert.Equal("TD00003", item.Submit(info));
			Assert.Equal("USR00002", Waiting(item["FlowId"], "TD00003"));
			// a done item cannot be submitted again
			Assert.Throws<DbException>(() => new Goodway.Workflow.WorkItem(Db, item["Id"]).Submit(Info("T", "")));
		}

		[Fact]
		public void SubmitRefusedForWantOfExecutorsChangesNothing()
		{
			// USR09999 matches no user, so TD00003 has no executors and Submit throws. The item
			// and its WfTask both stay New, which is what lets the retry below succeed.
			string itemId = NewFlow("SysUser", "USR09999");
			Goodway.Workflow.WorkItem item = new Goodway.Workflow.WorkItem(Db, itemId);
			Assert.Throws<DbException>(() => item.Submit(Info("T", "")));
			Assert.Equal("New", new DbRecord(Db, "WfWorkList", itemId)["State"]);
			Assert.Equal("New", new DbRecord(Db, "WfTask", item["TaskId"])["State"]);
			// the user chooses someone and submits again
			DataStore info = Info("T", "");
			DataList executors = new DataList();
			Goodway.Workflow.WorkItem.TaskExecutor("TD00003", "USR00002", "zhangsan", executors);
			info.Add(executors, "TaskExecutor");
			// The retry loads a new WorkItem and passes the chosen executor with an empty
			// ResultId.
			Assert.Equal("TD00003", new Goodway.Workflow.WorkItem(Db, itemId).Submit(info));
		}

		[Theory]
		[InlineData("SameDept", "PRO00001", "USR00001")]		// 技术部 (the owner admin's department).系统管理员
		[InlineData("PrjRole", "Task.ROL00002", "USR00002")]	// a role of the flow's project node or a node above it
		[InlineData("PrjRoleSelf", "ROL00001", "USR00001")]
		public void DepartmentAndProjectExecutorsAreResolved(string executorType, string executor, string expected)
		{
			// Each case puts one executor type and executor on TD00003 under PRJ00001 and expects
			// exactly one waiting owner.
			Goodway.Workflow.WorkItem item = new Goodway.Workflow.WorkItem(Db, NewFlow(executorType, executor));
			Assert.Equal("TD00003", item.Submit(Info("T", "")));
			Assert.Equal(expected, Waiting(item["FlowId"], "TD00003"));
		}

		[Fact]
		public void MultiTaskWaitsForAllThenTheFlowEnds()
		{
			Goodway.Workflow.WorkItem item = new Goodway.Workflow.WorkItem(Db, NewFlow());
			string flowId = item["FlowId"];
			Assert.Equal("TD00003", item.Submit(Info("T", "")));
			// By default TD00003 is dispatched to both users.
			Assert.Equal("USR00001,USR00002", Waiting(flowId, "TD00003"));

			// The first of the two to finish gets empty text and the flow stays New. The second
			// gets end, the flow is Finished, and no New item is left.
			Assert.Equal("", new Goodway.Workflow.WorkItem(Db, NewItem(flowId, "TD00003", "USR00001")).Submit(Info("T", "TD00009")));
			Assert.Equal("USR00002", Waiting(flowId, "TD00003"));
			Assert.Equal("New", new DbRecord(Db, "WfFlow", flowId)["State"]);

			Assert.Equal("end", new Goodway.Workflow.WorkItem(Db, NewItem(flowId, "TD00003", "USR00002")).Submit(Info("T", "TD00009")));
			Assert.Equal("Finish", new DbRecord(Db, "WfFlow", flowId)["State"]);
			Assert.False(Db.CheckIsExist("SELECT Id FROM WfWorkList WHERE FlowId=:p0 AND State='New'", flowId));
		}

		[Fact]
		public void FreeSubmitTakesTheChosenRouteWithoutWaiting()
		{
			Goodway.Workflow.WorkItem item = new Goodway.Workflow.WorkItem(Db, NewFlow());
			string flowId = item["FlowId"];
			item.Submit(Info("T", ""));
			string itemId = NewItem(flowId, "TD00003", "USR00001");
			// Submit_Free with an empty Result and ResultId TD00009 ends the flow at once, though
			// USR00002 never acted. That item is cancelled and the submitted one gets ResultName
			// 办结.
			Assert.Equal("end", new Goodway.Workflow.WorkItem(Db, itemId).Submit_Free(Info("", "TD00009")));
			Assert.Equal("办结", new DbRecord(Db, "WfWorkList", itemId)["ResultName"]);
			Assert.Equal("Finish", new DbRecord(Db, "WfFlow", flowId)["State"]);
			Assert.Equal("Cancel", Db.QueryValue("SELECT State FROM WfWorkList WHERE FlowId=:p0 AND TaskDefineId='TD00003' AND OwnerUserId='USR00002'", flowId));
		}

		[Fact]
		public void EndFlowClosesEveryWaitingItem()
		{
			Goodway.Workflow.WorkItem item = new Goodway.Workflow.WorkItem(Db, NewFlow());
			// EndFlow finishes the item and the flow and leaves no New WfTask.
			item.EndFlow();
			Assert.Equal("Finish", new DbRecord(Db, "WfWorkList", item["Id"])["State"]);
			Assert.Equal("Finish", new DbRecord(Db, "WfFlow", item["FlowId"])["State"]);
			Assert.False(Db.CheckIsExist("SELECT Id FROM WfTask WHERE FlowId=:p0 AND State='New'", item["FlowId"]));
		}

		[Fact]
		public void AdviceIsSavedAndKeptBySubmit()
		{
			Goodway.Workflow.WorkItem item = new Goodway.Workflow.WorkItem(Db, NewFlow());
			// SaveAdvice stores the advice and the result name. A later call with empty result and
			// result id replaces only Advice and keeps ResultName and ResultId.
			item.SaveAdvice("T", "TD00003", "情况属实", "同意");
			DbRecord row = new DbRecord(Db, "WfWorkList", item["Id"]);
			Assert.Equal("情况属实", row["Advice"]);
			Assert.Equal("同意", row["ResultName"]);
			new Goodway.Workflow.WorkItem(Db, item["Id"]).SaveAdvice("", "", "已核对");
			Assert.Equal("同意", new DbRecord(Db, "WfWorkList", item["Id"])["ResultName"]);
			Assert.Equal("TD00003", new DbRecord(Db, "WfWorkList", item["Id"])["ResultId"]);
			// AuditFlow submits without advice: the saved one stays
			Assert.Equal("TD00003", new AuditFlow().ExcuteTask(Db, item["Id"], "TD00002", "TD00003", "T"));
			Assert.Equal("已核对", new DbRecord(Db, "WfWorkList", item["Id"])["Advice"]);
			// This call, for the item now waiting at TD00003 but naming TD00002 and TD00009,
			// throws DbException.
			Assert.Throws<DbException>(() => new AuditFlow().ExcuteTask(Db, NewItem(item["FlowId"], "TD00003", "USR00001"), "TD00002", "TD00009", "T"));
		}

		[Fact]
		public void HistoryListsTheExecutorsOfEachTask()
		{
			Goodway.Workflow.WorkItem item = new Goodway.Workflow.WorkItem(Db, NewFlow());
			// After one submit the history lists USR00002 for TD00001 and two entries for TD00003.
			item.Submit(Info("T", ""));
			WfFlow flow = new WfFlow(Db, item["FlowId"]);
			DataList history = flow.ExecutorHistroy();
			Assert.Equal("zhangsan", ((DataItem)history.GetItems("//Item[@TaskId='TD00001']")[0]).GetAttr("ExecutorName"));
			Assert.Equal(2, history.GetItems("//Item[@TaskId='TD00003']").Count);
			// ExecutorDistinct drops empty entries and repeats that differ only in case, keeping
			// the first spelling: USR00001,,usr00001,USR00002, gives USR00001,USR00002.
			Assert.Equal("USR00001,USR00002", flow.ExecutorDistinct("USR00001,,usr00001,USR00002,"));
		}
	}
}
