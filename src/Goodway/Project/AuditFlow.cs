/*
 * Submits a work item of an audit task. ExcuteTask loads the item and checks that it still sits on
 * the expected task definition. It then packs the result, the target task and any chosen executors
 * into a DataStore for WorkItem.Submit.
 */
using Goodway.Data;
using Goodway.Workflow;

namespace Goodway.Project
{
	/// <summary>
	/// 项目校审流程：按任务结果办理工作项。
	/// </summary>
	public class AuditFlow
	{
		/// <summary>按流程定义的办理人提交；返回 "end" 表示流程结束</summary>
		public string ExcuteTask(DbAccess db, string workItemId, string taskDefineId, string resultId, string result)
		{
			return ExcuteTask(db, workItemId, taskDefineId, resultId, result, "", "");
		}

		/// <summary>提交给选定的办理人（逗号分隔的 Id 与姓名）；返回 "end" 表示流程结束</summary>
		public string ExcuteTask(DbAccess db, string workItemId, string taskDefineId, string resultId, string result, string executor, string executorName)
		{
			WorkItem workItem = new WorkItem(db, workItemId);
			if (workItem["TaskDefineId"] != taskDefineId)
				throw new DbException(DbResult.AppError, "工作项不在该任务上", taskDefineId);
			DataStore submitInfo = new DataStore();
			submitInfo["Result"] = result;
			submitInfo["ResultId"] = resultId;
			DataList taskExecutor = new DataList();
			// An empty executor adds no items, which leaves Submit to take the executors from the
			// task definition.
			WorkItem.TaskExecutor(resultId, executor, executorName, taskExecutor);
			submitInfo.Add(taskExecutor, "TaskExecutor");
			return workItem.Submit(submitInfo);
		}
	}
}
