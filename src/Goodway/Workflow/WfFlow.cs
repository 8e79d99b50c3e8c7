/*
 * Wraps a running flow row and the definition XML copied onto it. FlowDefine parses LogicDefine on
 * first use and caches it, so repeated GetTaskDefine calls share one parsed document.
 * ExecutorHistroy and GetTaskIdea both query WfWorkList. The idea query gets its where clause and
 * order from a fixed template through QueryBuilder and always adds the finished-state condition.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using Goodway.Data;

namespace Goodway.Workflow
{
	/// <summary>
	/// 运行中的流程（表 WfFlow 的一行）。LogicDefine 为发布时复制过来的流程定义 XML。
	/// </summary>
	public class WfFlow : DbRecord
	{
		/// <summary>
		/// FlowId and Result match exactly, task and owner names match by LIKE, and rows are
		/// ordered by finish time.
		/// </summary>
		private const string ideaTmplXml = "<Form Name='Query' OrderBy='FinishTime:Asc;'><FlowId></FlowId><TaskName Match='LK'></TaskName><OwnerUserName Match='LK'></OwnerUserName><Result></Result></Form>";
		private DbAccess db;
		private WfFlowDefine flowDefine;

		public WfFlow(DbAccess db, string flowId) : base(db, "WfFlow", flowId)
		{
			this.db = db;
		}

		/// <summary>本流程的定义</summary>
		public WfFlowDefine FlowDefine
		{
			get
			{
				// A LogicDefine that is not well-formed XML makes LoadXml throw here, on first
				// access.
				if (flowDefine == null) flowDefine = new WfFlowDefine(this["LogicDefine"]);
				return flowDefine;
			}
		}

		public WfTaskDefine GetTaskDefine(string taskDefineId)
		{
			return FlowDefine.GetTaskDefine(taskDefineId);
		}

		/// <summary>各任务的历史办理人：Item 的 TaskId（任务定义）、ExecutorId、ExecutorName</summary>
		public DataList ExecutorHistroy()
		{
			// Grouping gives one row per task and owner. Ordering by the earliest CreateTime lists
			// them in the order they first took part.
			DataTable dt = db.QueryDataTable("SELECT TaskDefineId AS \"TaskId\", OwnerUserId AS \"ExecutorId\", OwnerUserName AS \"ExecutorName\" FROM WfWorkList WHERE FlowId=@p0 GROUP BY TaskDefineId, OwnerUserId, OwnerUserName ORDER BY MIN(CreateTime)", this["Id"]);
			return DbTool.DataTableToDataList(dt);
		}

		/// <summary>去掉逗号分隔的用户 Id 中的重复项与空项（不区分大小写）</summary>
		public string ExecutorDistinct(string ids)
		{
			Hashtable seen = new Hashtable(StringComparer.OrdinalIgnoreCase);
			string result = "";
			foreach (string id in (ids ?? "").Split(','))
			{
				string s = id.Trim();
				// Example: " a, B,A,,b " gives "a,B". The first spelling of each id is kept.
				if (s == "" || seen.ContainsKey(s)) continue;
				seen[s] = s;
				result += (result == "" ? "" : ",") + s;
			}
			return result;
		}

		/// <summary>办理意见查询的缺省条件：流程 Id</summary>
		public static DataForm GetTaskIdeaQueryForm(string flowId)
		{
			DataForm form = QueryBuilder.GetDefaultForm(new DataForm(ideaTmplXml));
			form.SetValue("FlowId", flowId ?? "");
			return form;
		}

		/// <summary>流程中已办理工作项的意见</summary>
		public static DataList GetTaskIdea(DbAccess db, DataForm query)
		{
			QueryBuilder builder = new QueryBuilder(new DataForm(ideaTmplXml), query);
			string where = builder.GetSimpleWhereString();
			where = (where.Trim() == "" ? "" : where + " AND ") + "State='Finish'";
			return new DbTable(db, "WfWorkList(Id,FlowId,TaskName,OwnerUserId,OwnerUserName,FinishTime,Result,ResultName,Advice)", builder.GetOrderByString(), where).SelectDataList();
		}
	}

	/// <summary>流程定义 XML：FlowDrawDefine/Elements/Element</summary>
	public class WfFlowDefine
	{
		private XmlDocument doc = new XmlDocument();

		public WfFlowDefine(string defineXml)
		{
			doc.LoadXml(defineXml);
		}

		/// <summary>Id 为 taskDefineId 的任务，没有时为 null</summary>
		public WfTaskDefine GetTaskDefine(string taskDefineId)
		{
			// Quotes are removed because the id sits inside a quoted XPath literal. The first
			// matching Element anywhere in the document is returned.
			XmlElement element = (XmlElement)doc.SelectSingleNode("//Element[@ID='" + (taskDefineId ?? "").Replace("'", "") + "']");
			return element == null ? null : new WfTaskDefine(element);
		}
	}
}
