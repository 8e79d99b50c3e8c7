/*
 * Keeps the table Wf_ProcessOverReceivers, which records the receivers of a workflow process. Each
 * row has a generated ID, the process and receiver IDs, a receiver type and a condition string.
 * Each static method builds a new component and hands off to an instance method marked
 * AutoComplete, which runs under the class's Required COM+ transaction. Inserts first check for a
 * matching row and return Guid.Empty instead of adding a duplicate. Rows can be deleted by primary
 * key, by process, or through a list of keys handled one at a time.
 */
using System;
using System.Data;
using System.EnterpriseServices;
using System.Collections;
using Kingdee.ERP.HRMS.Common;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Base.Workflow
{
	/// <summary>
	/// 存储[已发送人员]的数据访问组件
	/// </summary>
	[TransactionAttribute(TransactionOption.Required)]
	public class ProcessOverReceiverDacc : BaseRule
	{
		/// <summary>
		/// 存储[已发送人员]的数据访问组件
		/// </summary>
		public ProcessOverReceiverDacc()
		{
		}
		#region static方法
		// processID：Workflow_Process的ID　;　receiverID 接收者ID
		public static bool RecordIsExist(Guid processID, Guid receiverID, int type, string condition)
		{
			// Both IDs must be non-empty, so an empty one throws before any query runs.
			if (processID == Guid.Empty || receiverID == Guid.Empty)
				throw new ArgumentException("//TODO");
			// A row counts as present only when all four columns match. The parameters below are
			// supplied in the same order as the ? placeholders.
			string sqlCmd = @"
                            SELECT * 
                              FROM Wf_ProcessOverReceivers 
                                WHERE ProcessID = ? 
                                  AND ReceiverID = ?
                                  AND ReceiverType = ?
                                  AND Condition = ?";
			DataSet ds;
			new DbInfo().RunSelectCommand(sqlCmd, out ds,
				DbUtils.MakeGuidInParam("ProcessID", processID),
				DbUtils.MakeGuidInParam("ReceiverID", receiverID),
				DbUtils.MakeInt32InParam("ReceiverType", type),
				DbUtils.MakeNVarCharInParam("Condition", condition,50));
			// A null DataSet is treated as an error instead of being read as "no record".
			if (ds == null)
				throw new Exception("dataSet is null");
			// One or more matching rows give true.
			if (ds.Tables[0].Rows.Count != 0)
				return true;
			return false;
		}
		/// <summary>
		/// This is a looser check on process and receiver only, so a row with any type or condition
		/// makes it return true.
		/// </summary>
		public static bool RecordIsExistX(Guid processID, Guid receiverID)
		{
			if (processID == Guid.Empty || receiverID == Guid.Empty)
				throw new ArgumentException("//TODO");
			string sqlCmd = @"
                            SELECT * 
                              FROM Wf_ProcessOverReceivers 
                                WHERE ProcessID = ? 
                                  AND ReceiverID = ?";
			DataSet ds;
			new DbInfo().RunSelectCommand(sqlCmd, out ds,
				DbUtils.MakeGuidInParam("ProcessID", processID),
				DbUtils.MakeGuidInParam("ReceiverID", receiverID));
			if (ds == null)
				throw new Exception("dataSet is null");
			if (ds.Tables[0].Rows.Count != 0)
				return true;
			return false;
		}
		/// <summary>
		/// The new instance makes the insert go through the instance method and its AutoComplete
		/// transaction attribute.
		/// </summary>
		public static Guid CreateRecord(Guid processID, Guid receiverID, int type,string condition)
		{
			ProcessOverReceiverDacc dacc = new ProcessOverReceiverDacc();
			return dacc.CreateRecordX(processID, receiverID, type, condition);
		}
		[AutoComplete]
		public Guid CreateRecordX(Guid processID, Guid receiverID, int type, string condition)
		{
			if (processID == Guid.Empty || receiverID == Guid.Empty)
				throw new ArgumentException("//TODO");
			// If the same process, receiver, type and condition already exist, nothing is inserted
			// and Guid.Empty is returned, so callers can tell a skipped insert from a new ID.
			if (RecordIsExist(processID, receiverID, type, condition))
				return Guid.Empty;
			string sqlCmd;
			// This ID becomes the inserted primary key and is also the value returned.
			Guid id = Guid.NewGuid();
			sqlCmd = @"
					INSERT INTO Wf_ProcessOverReceivers
						(ID,ProcessID,ReceiverID,ReceiverType,Condition)
					VALUES (?, ?, ?, ?, ?)
				";
			RunCommand(sqlCmd,
				DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("ProcessID", processID),
				DbUtils.MakeGuidInParam("ReceiverID", receiverID),
				DbUtils.MakeInt32InParam("ReceiverType", type),
				DbUtils.MakeNVarCharInParam("Condition", condition, 50)
				);
			return id;
		}
		[AutoComplete]
		public Guid CreateRecordX(Guid processID, Guid receiverID, int type, string condition,int FIsCanViewBill)
		{
			if (processID == Guid.Empty || receiverID == Guid.Empty)
				throw new ArgumentException("//TODO");
			// The duplicate check ignores FIsCanViewBill. An existing row with the same four
			// values but another flag value still stops the insert.
			if (RecordIsExist(processID, receiverID, type, condition))
				return Guid.Empty;
			string sqlCmd;
			Guid id = Guid.NewGuid();
			sqlCmd = @"
					INSERT INTO Wf_ProcessOverReceivers
						(ID,ProcessID,ReceiverID,ReceiverType,Condition,FIsCanViewBill)
					VALUES (?, ?, ?, ?, ?, ?)
				";
			RunCommand(sqlCmd,
				DbUtils.MakeGuidInParam("Id", id),
				DbUtils.MakeGuidInParam("ProcessID", processID),
				DbUtils.MakeGuidInParam("ReceiverID", receiverID),
				DbUtils.MakeInt32InParam("ReceiverType", type),
				DbUtils.MakeNVarCharInParam("Condition", condition, 50),
				 DbUtils.MakeInt32InParam("FIsCanViewBill", FIsCanViewBill)
				);
			return id;
		}
		// 参数为主键
		public static void DeleteRecord(Guid id)
		{
			ProcessOverReceiverDacc dacc = new ProcessOverReceiverDacc();
			dacc.DeleteRecordX(id);
		}
		/// <summary>
		/// 删除指定主键的接收人记录
		/// </summary>
		/// <param name="id"></param>
		[AutoComplete]
		public void DeleteRecordX(Guid id)
		{
			// An empty key is silently skipped, while the create methods throw on empty IDs.
			if (id != Guid.Empty)
			{
				string sqlCmd = @"
						DELETE Wf_ProcessOverReceivers 
						WHERE ID = '" + id.ToString() + "'";
				base.RunCommand(sqlCmd);
			}
		}
		public static void DeleteRecordOfProcess(Guid processId)
		{
			ProcessOverReceiverDacc dacc = new ProcessOverReceiverDacc();
			dacc.DeleteRecordOfProcessX(processId);
		}
		/// <summary>
		/// 删除相关流程实例下的接收人记录
		/// </summary>
		/// <param name="processId"></param>
		[AutoComplete]
		public void DeleteRecordOfProcessX(Guid processId)
		{
			// Every receiver row of the process is removed. An empty process ID does nothing.
			if (processId != Guid.Empty)
			{
				string sqlCmd = @"
                          DELETE Wf_ProcessOverReceivers 
                          WHERE ProcessID = '" + processId.ToString() + "'";
				base.RunCommand(sqlCmd);
			}
		}
		public static void DeleteAllRecord(ArrayList guids)
		{
			ProcessOverReceiverDacc dacc = new ProcessOverReceiverDacc();
			dacc.DeleteAllRecordX(guids);
		}
		[AutoComplete]
		public void DeleteAllRecordX(ArrayList guids)
		{
			// A null or empty list throws instead of doing nothing.
			if (guids != null && guids.Count > 0)
			{
				foreach (object item in guids)
				{
					// Each item must be a boxed Guid and goes through the static DeleteRecord,
					// which builds its own component. A non-Guid item throws when it is reached,
					// after the items before it have already been sent for deletion.
					if (item is Guid)
					{
						DeleteRecord((Guid)item);
					}
					else
						throw new ArgumentException("Argument must be array of Guids");
				}
			}
			else
				throw new ArgumentException("Argument is null or Argument's count is zero");

		}
		#endregion
	}
}
