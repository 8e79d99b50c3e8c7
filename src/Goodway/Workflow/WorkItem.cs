/*
 * Handles one WfWorkList row: submitting it on to the next task, ending its flow, and delegating
 * it to another user. The row is read through the indexer, where missing values read as "". The
 * owning WfFlow and WfTask load lazily or up front. Submit settles the route, whether others must
 * still act, and the next executors before writing anything. It then finishes the item, cancels
 * its task's other open items, and either closes the flow or creates the next task with one item
 * per executor. New ids come from IdFactory.
 */
using System;
using System.Data;
using Goodway.Data;
using Goodway.Public;
using Goodway.WebService;

namespace Goodway.Workflow
{
	/// <summary>
	/// 工作项：表 WfWorkList 的一行，即交给一个用户的一个任务（WfTask）。
	/// State：New 待办，Finish 已办，Cancel 同任务他人已办或流程被结束，Consign 已委托他人。
	/// </summary>
	public class WorkItem
	{
		private DbAccess db;
		private DbRecord record;
		private WfFlow flow;
		private DbRecord task;

		/// <summary>
		/// Opens the admin database named in configuration.
		/// </summary>
		public WorkItem(string id) : this(new DbAccess(Config.Get("System", "AdminCntString")), id)
		{
		}

		public WorkItem(DbAccess db, string id)
		{
			this.db = db;
			this.record = new DbRecord(db, "WfWorkList", id);
		}

		/// <summary>loadAll：同时载入所属流程与任务</summary>
		public WorkItem(DbAccess db, string id, bool loadAll) : this(db, id)
		{
			if (loadAll)
			{
				flow = new WfFlow(db, this["FlowId"]);
				task = new DbRecord(db, "WfTask", this["TaskId"]);
			}
		}

		public string this[string name]
		{
			// Null fields become "", so callers compare against "" rather than null.
			get { return record[name] ?? ""; }
		}

		public WfFlow Flow
		{
			// Loaded from FlowId on first use; the loadAll constructor fills it up front.
			get { return flow ?? (flow = new WfFlow(db, this["FlowId"])); }
		}

		/// <summary>工作项所属的任务（WfTask）</summary>
		public DbRecord Task
		{
			get { return task ?? (task = new DbRecord(db, "WfTask", this["TaskId"])); }
		}

		public WfTaskDefine TaskDefine
		{
			get { return Flow.GetTaskDefine(this["TaskDefineId"]); }
		}

		#region 办理
		public void SaveAdvice(string result, string resultId, string advice)
		{
			SaveAdvice(result, resultId, advice, null);
		}

		/// <summary>保存意见；结果各项为空时保留原值</summary>
		public void SaveAdvice(string result, string resultId, string advice, string resultName)
		{
			// Example: SaveAdvice("", "T2", "ok", null) keeps Result and ResultName, sets ResultId
			// to T2 and Advice to ok. A null advice clears Advice to "".
			if (!string.IsNullOrEmpty(result)) record["Result"] = result;
			if (!string.IsNullOrEmpty(resultId)) record["ResultId"] = resultId;
			if (!string.IsNullOrEmpty(resultName)) record["ResultName"] = resultName;
			record["Advice"] = advice ?? "";
			record.Update();
		}

		/// <summary>把下一任务的接收者（逗号分隔的 Id 与姓名）记入 target：Item 的 TaskId、ExecutorId、ExecutorName</summary>
		public static void TaskExecutor(string resultId, string ids, string names, DataList target)
		{
			if (ids == null || ids.Trim() == "") return;
			string[] idArray = ids.Split(',');
			string[] nameArray = (names ?? "").Split(',');
			// Ids and names pair by position. "u1,u2" with "Ann" gives Ann for u1 and an empty
			// name for u2. Every item is tagged with resultId, and Executors later keeps only
			// items tagged with the next task or with nothing.
			for (int i = 0; i < idArray.Length; i++)
			{
				DataItem item = target.AddItem();
				item.SetAttr("TaskId", resultId ?? "");
				item.SetAttr("ExecutorId", idArray[i]);
				item.SetAttr("ExecutorName", i < nameArray.Length ? nameArray[i] : "");
			}
		}

		/// <summary>按结果（Result 为流向条件的标志，ResultId 为目标任务）提交；流程结束时返回 "end"，否则返回下一任务定义 Id，任务还须他人办理时返回 ""</summary>
		public string Submit(DataStore submitInfo)
		{
			return Submit(submitInfo, false);
		}

		/// <summary>自由提交：沿 ResultId 的外部连接（OuterLink）流向，不等同任务的其他办理人</summary>
		public string Submit_Free(DataStore submitInfo)
		{
			return Submit(submitInfo, true);
		}

		private string Submit(DataStore info, bool free)
		{
			// Only a pending item can be submitted. Finished, cancelled or consigned items throw
			// before anything changes.
			if (this["State"] != "New")
				throw new DbException(DbResult.AppError, "工作项不是待办状态", this["Id"]);
			string result = info["Result"] ?? "";
			string resultId = info["ResultId"] ?? "";
			DataItem route = null;
			DataList outgoing = TaskDefine.OutgoingList;
			// Takes the first route that passes both tests. An empty ResultId lets any target
			// match, so then the result flag alone selects the route.
			for (int i = 0; i < outgoing.GetItemCount() && route == null; i++)
			{
				DataItem item = outgoing.GetItem(i);
				if (resultId != "" && item.GetAttr("TaskId") != resultId) continue;
				// A normal submit compares the condition's flag with Result. A free submit ignores
				// the result and takes the first OuterLink route.
				if (free ? item.GetAttr("Type") != "OuterLink" : WfTaskDefine.Flag(item.GetAttr("Condition")) != result) continue;
				route = item;
			}
			if (route == null)
				throw new DbException(DbResult.AppError, "没有与办理结果相符的流向", result + ":" + resultId);

			// 先定下一任务与办理人，被拒的提交不改任何数据
			string nextId = route.GetAttr("TaskId");
			// A target of END in any letter case gives no next task. A task id missing from the
			// definition also gives null, so that submit closes the flow too.
			WfTaskDefine next = nextId.ToUpper() == "END" ? null : Flow.GetTaskDefine(nextId);
			// 串行会签的受托人办完后交回委托人审核；多人办理的任务须全部办完
			bool toConsignor = this["DispatchType"] == "Consign" && new WorkItem(db, this["ConsignParentId"])["ConsignType"] == "2";
			// toConsignor holds when this item is a consignee's and the consignor's item has
			// ConsignType 2. For a Multi task, a normal submit also waits while any other item of
			// the task is New or Consign; a free submit never waits on them.
			bool waits = toConsignor || (!free && Task["DispatchType"] == "Multi" && db.CheckIsExist("SELECT Id FROM WfWorkList WHERE TaskId=@p0 AND Id<>@p1 AND State IN ('New','Consign')", this["TaskId"], this["Id"]));
			// Executors are looked up only when the task really moves to a non-end task. An empty
			// result throws before any update.
			DataTable users = waits || next == null || next.Type == "EndTask" ? null : Executors(info.Lists("TaskExecutor"), nextId, next);
			if (users != null && users.Rows.Count == 0)
				throw new DbException(DbResult.AppError, "下一任务没有办理人", nextId);

			// One local-time string is shared by this item, the cancelled siblings and the
			// finished task.
			string now = Now();
			record["State"] = "Finish";
			record["FinishTime"] = now;
			// A free submit records the route's own flag, since the caller's Result did not pick
			// the route.
			record["Result"] = free ? WfTaskDefine.Flag(route.GetAttr("Condition")) : result;
			record["ResultId"] = route.GetAttr("TaskId");
			// A ResultName in the submit info wins over the route's Name.
			record["ResultName"] = info["ResultName"] ?? route.GetAttr("Name");
			if (info["Advice"] != null) record["Advice"] = info["Advice"];
			record.Update();

			if (toConsignor)
				db.ExecSql("UPDATE WfWorkList SET State='New' WHERE Id=@p0", this["ConsignParentId"]);
			// A waiting submit returns "" after saving only this item, leaving the task and its
			// other items open.
			if (waits)
				return "";
			// Cancels the task's other open items, consignee items included, since those copy this
			// TaskId.
			db.ExecSql("UPDATE WfWorkList SET State='Cancel', FinishTime=@p1 WHERE TaskId=@p0 AND State IN ('New','Consign')", this["TaskId"], now);
			db.ExecSql("UPDATE WfTask SET State='Finish', FinishTime=@p1, Result=@p2 WHERE Id=@p0", this["TaskId"], now, record["Result"]);
			// users is null here only when next is null or an EndTask, because a waiting submit
			// has already returned.
			if (users == null)
			{
				CloseFlow(now);
				return "end";
			}
			// A TaskName on the route overrides the target task's own name.
			CreateTask(next, route.GetAttr("TaskName") == "" ? next.Name : route.GetAttr("TaskName"), users, now);
			return nextId;
		}

		/// <summary>结束整个流程</summary>
		public void EndFlow()
		{
			string now = Now();
			// Only a pending item is marked Finish; the flow is closed either way.
			if (this["State"] == "New")
			{
				record["State"] = "Finish";
				record["FinishTime"] = now;
				record.Update();
			}
			CloseFlow(now);
		}

		private void CloseFlow(string now)
		{
			// Cancels every open item of the flow, Consign ones included, then finishes its open
			// tasks and the flow row.
			db.ExecSql("UPDATE WfWorkList SET State='Cancel', FinishTime=@p1 WHERE FlowId=@p0 AND State IN ('New','Consign')", this["FlowId"], now);
			db.ExecSql("UPDATE WfTask SET State='Finish', FinishTime=@p1 WHERE FlowId=@p0 AND State='New'", this["FlowId"], now);
			db.ExecSql("UPDATE WfFlow SET State='Finish', FinishTime=@p1 WHERE Id=@p0", this["FlowId"], now);
		}

		/// <summary>下一任务的办理人（Id、Name）：提交时选定的，否则按任务定义的办理人设置</summary>
		private DataTable Executors(DataList chosen, string nextId, WfTaskDefine next)
		{
			DataTable users = new DataTable();
			users.Columns.Add("Id");
			users.Columns.Add("Name");
			// Chosen executors count only when they are tagged with the next task's id or with no
			// task id.
			for (int i = 0; chosen != null && i < chosen.GetItemCount(); i++)
			{
				DataItem item = chosen.GetItem(i);
				if (item.GetAttr("TaskId") == nextId || item.GetAttr("TaskId") == "")
					users.Rows.Add(item.GetAttr("ExecutorId"), item.GetAttr("ExecutorName"));
			}
			// Chosen users take priority; the definition's Executor setting applies only when none
			// of them count.
			if (users.Rows.Count > 0) return users;

			string[] executors = (next.Executor ?? "").Split(',');
			string marks = "";
			// Example: Executor "a,b" gives marks "@p0,@p1" and args [a, b, FlowId]. The last slot
			// is used only by NodeJoin, and is replaced for SameDept and PrjRole.
			for (int i = 0; i < executors.Length; i++) marks += (i == 0 ? "@p" : ",@p") + i;
			object[] args = new object[executors.Length + 1];
			executors.CopyTo(args, 0);
			args[executors.Length] = this["FlowId"];
			// An ExecutorType not listed here falls through to the empty table, which Submit
			// rejects as having no executor.
			switch (next.ExecutorType)
			{
				case "SysUser":
					return db.QueryDataTable("SELECT Id AS \"Id\", UserName AS \"Name\" FROM OgUser WHERE Id IN (" + marks + ") ORDER BY Id", executors);
				case "SysRole":
				case "OrgRole":
					return db.QueryDataTable("SELECT Id AS \"Id\", UserName AS \"Name\" FROM OgUser WHERE Id IN (SELECT UserId FROM OgUserProperty WHERE Property IN (" + marks + ")) ORDER BY Id", executors);
				case "NodeJoin":
					// Picks the users who finished the listed task definitions earlier in this
					// same flow.
					return db.QueryDataTable("SELECT DISTINCT OwnerUserId AS \"Id\", OwnerUserName AS \"Name\" FROM WfWorkList WHERE TaskDefineId IN (" + marks + ") AND FlowId=@p" + executors.Length + " AND State='Finish'", args);
				case "SameDept":	// 工作项主人所在部门里的角色（"部门.角色"，角色取末 8 位）
					string roles = "";
					for (int i = 0; i < executors.Length; i++)
					{
						roles += (i == 0 ? "" : ",") + "u.Property || '.' || @p" + i;
						// A user qualifies when one of their properties equals one of the owner's
						// properties of the filtered type, plus a dot and the role.
						args[i] = executors[i].Substring(executors[i].Length - 8, 8);
					}
					// Here the last argument is this item's owner instead of the flow id.
					args[executors.Length] = this["OwnerUserId"];
					return db.QueryDataTable("SELECT Id AS \"Id\", UserName AS \"Name\" FROM OgUser WHERE Id IN (SELECT r.UserId FROM OgUserProperty r, OgUserProperty u JOIN OgProperty p ON p.Id = u.Property " +
						"WHERE u.UserId=@p" + executors.Length + " AND p.PropertyType='PTE00001' AND r.Property IN (" + roles + ")) ORDER BY Id", args);
				case "PrjRole":		// 流程所在项目节点及其上级节点的项目角色（"节点类型.角色" 或 "角色"）
				case "PrjRoleSelf":	// 只取本节点的
					DbAccess prjdb = new DbAccess(Config.Get("System", "ProjectCntString"));
					string expr = "";
					for (int i = 0; i < executors.Length; i++)
						expr += (i == 0 ? "" : " OR ") + (executors[i].IndexOf('.') != -1 ? "NodeType || '.' || RoleId=@p" : "RoleId=@p") + i;
					bool self = next.ExecutorType == "PrjRoleSelf";
					// PrjRoleSelf matches the flow's NodeId exactly. PrjRole passes the node's
					// FullId and keeps rows whose FullId occurs inside it.
					args[executors.Length] = self ? Flow["NodeId"] : new DbRecord(prjdb, "DesignProject", Flow["NodeId"])["FullId"];
					return prjdb.QueryDataTable("SELECT DISTINCT UserId AS \"Id\", UserName AS \"Name\" FROM PrjUserAndRole WHERE " +
						(self ? "NodeId=@p" : "@p") + executors.Length + (self ? "" : " LIKE '%' || FullId || '%'") + " AND (" + expr + ") ORDER BY 1", args);
			}
			return users;
		}

		private void CreateTask(WfTaskDefine define, string taskName, DataTable users, string now)
		{
			// The task id is taken first because every work item below refers to it.
			string taskId = IdFactory.Get("System.WfTask");
			DbRecord newTask = new DbRecord(db, "WfTask");
			newTask["FlowId"] = this["FlowId"];
			newTask["TaskDefineId"] = define.Id;
			newTask["TaskName"] = taskName;
			// The task's dispatch type comes from the definition, Single when unset; each work
			// item itself is always Single.
			newTask["DispatchType"] = define.DispatchType ?? "Single";
			newTask["State"] = "New";
			newTask["CreateTime"] = now;
			newTask.Update(taskId);
			foreach (DataRow user in users.Rows)
			{
				DbRecord item = new DbRecord(db, "WfWorkList");
				// Flow, relation and URL columns are copied from the submitting item, so the new
				// items carry the same flow and relation.
				foreach (string col in new string[] { "FlowId", "FlowName", "FlowDefineId", "RelateId", "RelateName", "RelateType", "ExecUrl" })
					item[col] = this[col];
				item["TaskId"] = taskId;
				item["TaskName"] = taskName;
				item["TaskDefineId"] = define.Id;
				item["OwnerUserId"] = user["Id"].ToString();
				item["OwnerUserName"] = user["Name"].ToString();
				item["DispatchType"] = "Single";
				item["State"] = "New";
				item["CreateTime"] = now;
				string itemId = IdFactory.Get("System.WfWorkList");
				item.Update(itemId);
				// 按事先的委托设置转给受托人
				DataTable rule = db.QueryDataTable("SELECT ConsigneeId, ConsigneeName, ConsignMemo FROM WfConsign WHERE FlowDefId=@p0 AND ConsignorId=@p1 AND IsEffect='T'", this["FlowDefineId"], user["Id"].ToString());
				// Only the first effective rule for this definition and user is applied, with a
				// notification and type 1. Type 1 means the consignee's submit does not reopen the
				// owner's item.
				if (rule.Rows.Count > 0)
					new WorkItem(db, itemId).CreateConsign(true, rule.Rows[0][0].ToString(), rule.Rows[0][1].ToString(), "1", rule.Rows[0][2].ToString(), "F", "");
			}
		}
		#endregion

		#region 委托
		/// <summary>把本待办工作项委托给受托人：新建受托人的工作项（DispatchType=Consign），本项转为 Consign；返回新工作项 Id，不能委托时返回 ""</summary>
		public string CreateConsign(bool notify, string consigneeId, string consignee, string consignType, string memo, string isOverTimeWarn, string finishTime)
		{
			// Returns "" instead of throwing when the item is not pending, no consignee is given,
			// or the consignee is the owner.
			if (this["State"] != "New" || (consigneeId ?? "") == "" || consigneeId == this["OwnerUserId"]) return "";
			string id = IdFactory.Get("System.WfWorkList");
			DbRecord item = new DbRecord(db, "WfWorkList");
			// TaskId is copied, so the consignee's item belongs to the same task and is cancelled
			// along with it.
			foreach (string col in new string[] { "FlowId", "FlowName", "FlowDefineId", "TaskId", "TaskName", "TaskDefineId", "RelateId", "RelateName", "RelateType", "ExecUrl" })
				item[col] = this[col];
			item["OwnerUserId"] = consigneeId;
			item["OwnerUserName"] = consignee ?? "";
			item["DispatchType"] = "Consign";
			item["ConsignParentId"] = this["Id"];
			item["ConsignMemo"] = memo ?? "";
			item["IsOverTimeWarn"] = isOverTimeWarn ?? "";
			item["ConsignFinishTime"] = finishTime ?? "";
			item["State"] = "New";
			item["CreateTime"] = Now();
			item.Update(id);
			// Moving the owner's item out of New keeps Submit from finishing it while the
			// consignment stands. With ConsignType 2, the consignee's submit sets the owner's item
			// back to New.
			record["State"] = "Consign";
			record["ConsignType"] = consignType ?? "";
			record.Update();
			// The message goes from the owner to the consignee and names the task, the related
			// object and the memo.
			if (notify)
				MessageClient.EasySendNewMessage(db, this["FlowName"] + "-" + this["RelateName"], this["OwnerUserId"], consigneeId,
					this["OwnerUserName"] + " 委托您办理：" + this["TaskName"] + "(" + this["RelateName"] + ") " + (memo ?? ""),
					"high", "none", "either", this["OwnerUserId"], this["OwnerUserName"], "");
			return id;
		}

		/// <summary>修改委托（consignId 为受托人的工作项）</summary>
		public void UpdateConsign(string consignId, string consigneeId, string consignee, string consignType, string memo, string isOverTimeWarn, string finishTime)
		{
			DbRecord item = new DbRecord(db, "WfWorkList", consignId);
			// Only a still-pending consignee item that points back at this item can be changed.
			if (item["ConsignParentId"] != this["Id"] || item["State"] != "New")
				throw new DbException(DbResult.AppError, "委托已办理或不属于该工作项", consignId);
			item["OwnerUserId"] = consigneeId ?? "";
			item["OwnerUserName"] = consignee ?? "";
			item["ConsignMemo"] = memo ?? "";
			item["IsOverTimeWarn"] = isOverTimeWarn ?? "";
			item["ConsignFinishTime"] = finishTime ?? "";
			item.Update();
			record["ConsignType"] = consignType ?? "";
			record.Update();
		}

		/// <summary>收回委托：删去未办理的受托工作项，本项回到待办</summary>
		public void RollbaceConsign()
		{
			if (this["State"] != "Consign")
				throw new DbException(DbResult.AppError, "工作项没有委托", this["Id"]);
			// Deleting no rows means the consignee's item is no longer pending, so the owner's
			// item stays in Consign.
			if (db.ExecSql("DELETE FROM WfWorkList WHERE ConsignParentId=@p0 AND DispatchType='Consign' AND State='New'", this["Id"]) == 0)
				throw new DbException(DbResult.AppError, "受托人已办理，不能收回", this["Id"]);
			record["State"] = "New";
			record["ConsignType"] = "";
			record.Update();
		}
		#endregion

		private static string Now()
		{
			// Local time, in the same format DbTool.Text uses for dates.
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
