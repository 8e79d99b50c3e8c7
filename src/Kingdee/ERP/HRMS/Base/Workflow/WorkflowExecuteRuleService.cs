/*
 * Writes and deletes the runtime records of a workflow engine: process instances, activity
 * instances, variant instances, transition instances, work items, and the rows linking activities
 * to actors and work items to participants. Every public method carries [AutoComplete], which in
 * Enterprise Services commits the enclosing transaction when the method returns normally and
 * aborts it when an exception escapes. Create methods stamp CreationTime with local DateTime.Now,
 * insert one row through the inherited RunCommand, and return the row's Guid. Drop methods remove
 * dependent rows before their parent, so DropProcessInstance cascades through
 * DropActivityInstance, which cascades through DropWorkItem. The string overloads split a
 * comma-separated id list and call the Guid overload once per nonempty piece.
 */
using System;
using System.Data;
using System.EnterpriseServices;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Common;

namespace Kingdee.ERP.HRMS.Base.Workflow
{
	/// <summary>
	/// Stateless data-access rule for workflow instance tables; each method builds its SQL and
	/// parameter array locally, so calls share no fields. In every statement the ? markers are
	/// matched by position, so each parameter array must list its values in the same order as the
	/// markers, whatever names the parameters carry.
	/// </summary>
	public class WorkflowExecuteRuleService:BaseRule
	{
        
        #region 活动实例

        /// <summary>
        /// 创建活动实例。
        /// </summary>
        /// <param name="DefinitionId">活动定义 Id。</param>
        /// <param name="ProcessInstId">流程实例 Id。</param>
        /// <param name="InstanceData">实例数据。</param>
        /// <param name="State">状态代码。</param>
        /// <returns>新创建的活动实例 Id。</returns>
		[AutoComplete]
		public Guid CreateActivityInstance(Guid DefinitionId, Guid ProcessInstId,
            string InstanceData, int State)
        {
            // Inserts the full activity-instance row in one statement; OperationTime,
            // OperationType and FormData are not among the inserted columns and are written later
            // by the Set methods.
            string cmdText =
                @"
					INSERT INTO Wf_ActivityInstances
						(Id, DefinitionId, ProcessInstId, InstanceData, 
							State, CreationTime)
							VALUES (?, ?, ?, ?, ?, ?)
					";

            // The id is generated here rather than by the database, so it can be returned without
            // reading the row back.
            Guid instanceId = Guid.NewGuid();
            // The order is Id, DefinitionId, ProcessInstId, InstanceData, State, CreationTime,
            // matching the column list; swapping the two Guid parameters would silently store a
            // process id as a definition id.
            IDbDataParameter[] prams = 
					{
						DbUtils.MakeGuidInParam("Id", instanceId),
						DbUtils.MakeGuidInParam("DefinitionId", DefinitionId),
						DbUtils.MakeGuidInParam("ProcessInstId", ProcessInstId),
						DbUtils.MakeLongVarWCharInParam("InstanceData", InstanceData),
						DbUtils.MakeInt32InParam("State", State),
						DbUtils.MakeDateTimeInParam("CreationTime", DateTime.Now)
					};

            // RunCommand comes from BaseRule; the row exists only once the surrounding transaction
            // commits.
            this.RunCommand(cmdText, prams);

            // The caller uses this id for later calls such as AddActorToActivityInstance,
            // CreateWorkItem or CreateTransitionInstance.
            return instanceId;
        }
        /// <summary>
        /// 为指定的活动实例添加执行者。
        /// </summary>
        /// <param name="activityInstId">活动实例 Id。</param>
        /// <param name="userId">执行者 Id。</param>
		[AutoComplete]
		public void AddActorToActivityInstance(Guid activityInstId, Guid userId)
        {
            // Adds one link row per call; calling it twice with the same pair inserts the link
            // twice unless the table rejects duplicates.
            string cmdText =
                @"
					INSERT INTO Wf_ActivityInstanceActors
						(ActivityInstId, ActorId)
							VALUES (?, ?)
					";

            // ActivityInstId first, ActorId second, matching the column list.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("ActivityInstId", activityInstId),
						DbUtils.MakeGuidInParam("ActorId", userId)
					};

            // Actors added here are removed by ClearActorToActivityInstance or by
            // DropActivityInstance.
            this.RunCommand(cmdText, prams);
        }
        /// <summary>
        /// 设置流程发起人
        /// </summary>
        /// <param name="processInstanceId">流程实例 Id。</param>
        /// <param name="initiatorEmployeeId">发起人 Id。</param>
        [AutoComplete]
        public void SetProcessInstanceInitiator(Guid processInstanceId, Guid initiatorEmployeeId)
        {
            // Records who started a process instance as a separate step after
            // CreateProcessInstance, whose insert leaves InitiatorEmId unset.
            string sql =
                @"
					UPDATE Wf_ProcessInstances
						SET InitiatorEmId = ?
							WHERE Id = ?
					";

            // The SET value comes before the WHERE key because the markers are filled in text
            // order.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("InitiatorEmId", initiatorEmployeeId),
						DbUtils.MakeGuidInParam("Id", processInstanceId)
					};

            // If no process instance has this Id, the UPDATE matches no row and changes nothing.
            RunCommand(sql, prams);
        }
        /// <summary>
        /// 清除指定活动实例的所有执行者
        /// </summary>
        /// <param name="activityInstId">活动实例Id</param>
        [AutoComplete]
        public void ClearActorToActivityInstance(Guid activityInstId)
        {
            // Removes every actor of the activity at once; calling this and then
            // AddActorToActivityInstance for each new actor replaces the actor set.
            string cmdText = @"
					DELETE FROM Wf_ActivityInstanceActors
						WHERE activityInstId = ?
					";

            // One parameter for the single marker in the WHERE clause.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("ActivityInstId", activityInstId)
					};

            this.RunCommand(cmdText, prams);
        }
        /// <summary>
        /// 设置活动实例的操作时间和操作类型
        /// </summary>
        /// <param name="activityId">活动实例 Id。</param>
        /// <param name="operationType">操作类型。</param>
        /// <param name="time">操作时间。</param>
        [AutoComplete]
        public void SetActivityInstanceOperationInfo(Guid activityId, int operationType, DateTime time)
        {
            // Both operation columns are set in one statement, so they always change together.
            string cmd = @"
					update Wf_ActivityInstances
						set OperationTime = ? ,OperationType=?
							where Id = ? ";

            // The time is taken from the caller, not DateTime.Now, so a caller can record when the
            // operation actually happened; the order is time, type, then id.
            IDbDataParameter[] prams =
						{
                            DbUtils.MakeDateTimeInParam("OperationTime", time),
                            DbUtils.MakeInt32InParam("OperationType",operationType),
							DbUtils.MakeGuidInParam("Id", activityId)
						}; 
            this.RunCommand(cmd, prams);
        }
        /// <summary>
        /// 设置活动实例的运行状态。
        /// </summary>
        /// <param name="activityId">活动实例 Id。</param>
        /// <param name="stateCode">活动的当前状态代码。</param>
		[AutoComplete]
		public void SetActivityInstanceState(Guid activityId,
            int stateCode)
        {
            // Changes only State; codes are plain integers whose meaning is set by the caller.
            string cmd =
                @"
					update Wf_ActivityInstances
						set State = ?
							where Id = ? ";

            // State value first, then the row key for the WHERE clause.
            IDbDataParameter[] prams =
						{
							DbUtils.MakeInt32InParam("State", stateCode),
							DbUtils.MakeGuidInParam("Id", activityId)
						};

            this.RunCommand(cmd, prams);
        }
        /// <summary>
        /// 设置活动实例的数据。
        /// </summary>
        /// <param name="activityId">活动实例 Id。</param>
        /// <param name="instancedata">实例数据。</param>
		[AutoComplete]
		public void SetActivityInstanceData(Guid activityId,
            string instancedata)
        {
            // Overwrites the whole InstanceData value; a null or empty string replaces what was
            // stored before.
            string cmd =
                @"
					update Wf_ActivityInstances
						set InstanceData = ?
							where Id = ? ";

            // Bound as a long wide-character parameter, so the data is not limited to a short
            // fixed length.
            IDbDataParameter[] prams =
						{
							DbUtils.MakeLongVarWCharInParam("InstanceData", instancedata),
							DbUtils.MakeGuidInParam("Id", activityId)
						};
            this.RunCommand(cmd, prams);
        }
        /// <summary>
        /// 删除指定的活动实例。
        /// </summary>
        /// <param name="activityInstId">活动实例 Id。</param>
		[AutoComplete]
		public void DropActivityInstance(Guid activityInstId)
        {
            // cmdText and dt are reused for each lookup below, and every select overwrites the
            // previous table.
            string cmdText;
            DataTable dt;
            // Lookups go through a DbInfo object, while the deletes go through the inherited
            // RunCommand.
            DbInfo db = new DbInfo();
            ///////////////////////////////
            // 查找所有的工作项并删除。
            cmdText =
                @"
					SELECT ID FROM Wf_WorkItems
							WHERE ActivityInstId = ?
						";
            // Collects the ids of all work items created for this activity before any of them is
            // deleted.
            db.RunSelectCommand(cmdText, out dt,
                DbUtils.MakeGuidInParam("ActivityInstId", activityInstId));
            // An activity with no work items gives an empty table and the loop is skipped.
            foreach (DataRow drow in dt.Rows)
            {
                // DropWorkItem removes the work item's participants first, then the work item
                // itself.
                this.DropWorkItem(DbUtils.GetGuidValue(drow[0]));
            }

            ///////////////////////////////
            // 查找所有的活动变体实例并删除。
            cmdText =
                @"
					SELECT ID FROM Wf_ActivityVaraintInstances
							WHERE ActivityInstId = ?
						";
            // The same DataTable variable now receives the variant-instance ids.
            db.RunSelectCommand(cmdText, out dt,
                DbUtils.MakeGuidInParam("ActivityInstId", activityInstId));
            foreach (DataRow drow in dt.Rows)
            {
                // Each variant instance is deleted by its own Id, one statement per row.
                this.DropActivityVariantInstance(DbUtils.GetGuidValue(drow[0]));
            }
            /////////////////////////////////////
            // 删除表单中的数据值。
            cmdText =
                @"
					DELETE FROM Frm_FormItemValues
							WHERE ActivityInsId = ?
						";

            // The form-value table keys on a column spelled ActivityInsId; the parameter name
            // differs, but the value is bound to the single marker by position.
            this.RunCommand(cmdText, DbUtils.MakeGuidInParam("ActivityInstId", activityInstId));
            /////////////////////////////////////
            // 删除活动实例关联的活动者。
            cmdText =
                @"
					DELETE FROM Wf_ActivityInstanceActors
							WHERE ActivityInstId = ?
						";

            // Actor links are removed before the activity row they refer to.
            this.RunCommand(cmdText, DbUtils.MakeGuidInParam("ActivityInstId", activityInstId));
            ////////////////////////////////////////
            // 删除活动实例。
            cmdText =
                @"
					DELETE FROM Wf_ActivityInstances
							WHERE Id = ?
						";
            // The activity row goes last, after work items, variants, form values and actors have
            // been removed.
            this.RunCommand(cmdText, DbUtils.MakeGuidInParam("Id", activityInstId));
        }
        /// <summary>
        /// 删除指定的活动实例id串。
        /// </summary>
        /// <param name="activityIds">活动实例 Ids。</param>
		[AutoComplete]
		public void DropActivityInstance(string activityIds)
        {
            // Example: "id1,,id2," splits into four pieces, "id1", "", "id2" and "", and only the
            // two nonempty pieces are dropped.
            string[] ids = activityIds.Split(',');
            for (int i = 0; i < ids.Length; i++)
            {
                // Empty pieces from doubled or trailing commas are skipped; a nonempty piece that
                // is not a valid Guid makes the Guid constructor throw, which ends the loop.
                if (ids[i] != null && ids[i].Length > 0)
                {
                    // Each id goes through the full cascade of the Guid overload.
                    DropActivityInstance(new Guid(ids[i]));
                }
            }
        }
        /// <summary>
        /// 设置活动实例的表单数据。
        /// </summary>
        /// <param name="activityInstId">活动实例 Id。</param>
        /// <param name="formData">以 XML 形式提供的表单数据。</param>
		[AutoComplete]
		public void SetActivityInstanceFormData(Guid activityInstId,
            string formData)
        {
            // Writes the form data to its own column, separate from InstanceData; the parameter
            // declares the value as XML.
            string cmd =
                @"
					update Wf_ActivityInstances
						set FormData = ?
							where Id = ? ";
            // FormData value first, then the key.
            IDbDataParameter[] prams =
						{
							DbUtils.MakeLongVarWCharInParam("FormData", formData),
							DbUtils.MakeGuidInParam("Id", activityInstId)
						};
            this.RunCommand(cmd, prams);
        }
        #endregion

        #region 活动变体实例

        /// <summary>
        /// 创建活动变体实例。
        /// </summary>
        /// <param name="activityInstance">活动实例 Id。</param>
        /// <param name="activityVariant">活动变体定义 Id。</param>
        /// <param name="instanceValue">变体实例值。</param>
        /// <returns>新创建的实例的 Id 值。</returns>
		[AutoComplete]
		public Guid CreateActivityVariantInstance(Guid activityInstance, Guid activityVariant,
            string instanceValue)
        {
            // The table name is spelled Wf_ActivityVaraintInstances here and in
            // DropActivityInstance and DropActivityVariantInstance; the spelling must match in all
            // three.
            string cmdText =
                @"
					INSERT INTO Wf_ActivityVaraintInstances
					      (Id, ActivityInstId, DefinitionId, InstanceValue, CreationTime)
					VALUES (?, ?, ?, ?, ?)
					";

            // Generated locally and returned, like the activity-instance id.
            Guid variantInstId = Guid.NewGuid();
            // The order Id, ActivityInstId, DefinitionId, InstanceValue, CreationTime matches the
            // column list.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("Id", variantInstId),
						DbUtils.MakeGuidInParam("ActivityInstId", activityInstance),
						DbUtils.MakeGuidInParam("DefinitionId", activityVariant),
						DbUtils.MakeLongVarWCharInParam("InstanceValue", instanceValue),
						DbUtils.MakeDateTimeInParam("CreationTime", DateTime.Now)
					};

            this.RunCommand(cmdText, prams);

            // This id is what DropActivityVariantInstance later expects.
            return variantInstId;
        }
        /// <summary>
        /// 删除指定 Id 的活动变体实例。
        /// </summary>
        /// <param name="instanceId">活动变体实例 Id。</param>
		[AutoComplete]
		public void DropActivityVariantInstance(Guid instanceId)
        {
            // Deletes one variant row by its own Id; DropActivityInstance uses this for every
            // variant of an activity.
            string cmdText =
                @"
					DELETE FROM Wf_ActivityVaraintInstances
							WHERE Id = ?
						";

            this.RunCommand(cmdText, DbUtils.MakeGuidInParam("Id", instanceId));
        }

        #endregion

        #region 流程实例

        /// <summary>
        /// 以指定的 Id 创建流程实例。
        /// </summary>
        /// <param name="toCreatedID">要创建的流程实例 Id。</param>
        /// <param name="DefinitionId">流程定义 Id。</param>
        /// <param name="InstanceData">实例数据。</param>
        /// <param name="State">状态代码。</param>
        /// <returns>新创建的流程实例 Id。</returns>
		[AutoComplete]
		public Guid CreateProcessInstance(Guid toCreatedID, Guid DefinitionId,
            string InstanceData, int State)
        {
            // Same insert as the other CreateProcessInstance overload, but the caller supplies the
            // Id instead of a new one being generated.
            string cmdText =
                @"
					INSERT INTO Wf_ProcessInstances
						(Id,	DefinitionId,
						InstanceData,State,CreationTime  )
					VALUES (?, ?, ?, ?, ?)	";
           

            // The first value is the caller's id, unchanged.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("Id", toCreatedID),
						DbUtils.MakeGuidInParam("DefinitionId", DefinitionId),
						DbUtils.MakeLongVarWCharInParam("InstanceData", InstanceData),
						DbUtils.MakeInt32InParam("State", State),
						DbUtils.MakeDateTimeInParam("CreationTime", DateTime.Now)
					};

            this.RunCommand(cmdText, prams);

            // Returns the same id it was given, so both overloads have the same shape for callers.
            return toCreatedID;
        }
        /// <summary>
        /// 创建流程实例。
        /// </summary>
        /// <param name="DefinitionId">流程定义 Id。</param>
        /// <param name="InstanceData">实例数据。</param>
        /// <param name="State">状态代码。</param>
        /// <returns>新创建的流程实例 Id。</returns>
		[AutoComplete]
		public Guid CreateProcessInstance(Guid DefinitionId,
            string InstanceData, int State)
        {
            // The id is generated before the insert so it can be both stored and returned.
            Guid instId = Guid.NewGuid();
            string cmdText =
                @"
					INSERT INTO Wf_ProcessInstances
						(Id,	DefinitionId,
						InstanceData,State,CreationTime  )
					VALUES (?, ?, ?, ?, ?)	";

            // Five values for five markers: Id, DefinitionId, InstanceData, State, CreationTime.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("Id", instId),
						DbUtils.MakeGuidInParam("DefinitionId", DefinitionId),
						DbUtils.MakeLongVarWCharInParam("InstanceData", InstanceData),
						DbUtils.MakeInt32InParam("State", State),
						DbUtils.MakeDateTimeInParam("CreationTime", DateTime.Now)
					};

            this.RunCommand(cmdText, prams);

            return instId;
        }
        /// <summary>
        /// 设置流程实例的运行状态。
        /// </summary>
        /// <param name="procInstId">流程实例 Id。</param>
        /// <param name="stateCode">流程实例的当前状态代码。</param> 
		[AutoComplete]
		public void SetProcessInstanceState(Guid procInstId,
            int stateCode)
        {
            // Changes only State; ChangeProcessInstanceState calls this.
            string cmd =
                @"
					update Wf_ProcessInstances
						set State = ?
							where Id = ? ";

            // State first, then the WHERE key.
            IDbDataParameter[] prams =
						{
							DbUtils.MakeInt32InParam("State", stateCode),
							DbUtils.MakeGuidInParam("Id", procInstId)
						};

            this.RunCommand(cmd, prams);
        }
        /// <summary>
        /// 设置流程实例的数据。
        /// </summary>
        /// <param name="processId">流程实例 Id。</param>
        /// <param name="instancedata">实例数据。</param>
		[AutoComplete]
		public void SetProcessInstanceData(Guid processId,
            string instancedata)
        {
            // Replaces the whole InstanceData value of the process instance.
            string cmd =
                @"
					update Wf_ProcessInstances
						set InstanceData = ?
							where Id = ? ";

            // InstanceData value first, then the key.
            IDbDataParameter[] prams =
						{
							DbUtils.MakeLongVarWCharInParam("InstanceData", instancedata),
							DbUtils.MakeGuidInParam("Id", processId)
						};
            this.RunCommand(cmd, prams);
        }
        /// <summary>
        /// 删除指定的流程实例。
        /// </summary>
        /// <param name="processIds">流程实例 Ids。</param>
		[AutoComplete]
		public void DropProcessInstance(string processIds)
        {
            // Example: "a,b" drops process a completely, then process b; an invalid piece throws
            // after the earlier ones were dropped, and [AutoComplete] then aborts the transaction.
            string[] ids = processIds.Split(',');
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] != null && ids[i].Length > 0)
                {
                    // Calls the Guid overload, which runs the full cascade for each process.
                    DropProcessInstance(new Guid(ids[i]));
                }
            }
            
        }
        /// <summary>
        /// 删除指定模板下的所有流程实例。
        /// </summary>
        /// <param name="processId">流程定义 Id。</param>
        [AutoComplete]
        public void DropProcesssAllInstance(Guid processId)
        {
            // The parameter is a process definition id, not an instance id.
            string cmdText;
            DataTable dt;
            DbInfo db = new DbInfo();
            ///////////////////////////////
            ///查找
            cmdText =
                @"
					SELECT ID FROM Wf_ProcessInstances
							WHERE DefinitionId = ?
						";

            // Finds every process instance created from this definition.
            db.RunSelectCommand(cmdText, out dt,
                DbUtils.MakeGuidInParam("DefinitionId", processId ));
            // Each instance is dropped with the full cascade; a definition with no instances
            // leaves the table empty and nothing is deleted.
            foreach (DataRow drow in dt.Rows)
            {
                this.DropProcessInstance(DbUtils.GetGuidValue(drow[0]));
            }

        }

        /// <summary>
        /// 删除指定的流程实例。
        /// </summary>
        /// <param name="procInstId">流程实例 Id。</param>
		[AutoComplete]
		public void DropProcessInstance(Guid procInstId)
        {
            // cmdText and dt are reused for each of the four lookups below.
            string cmdText;
            DataTable dt;
            // Business data is deleted through WorkflowEnactmentRuleService rather than by SQL in
            // this class.
            WorkflowEnactmentRuleService enactRule = new WorkflowEnactmentRuleService();
            DbInfo db = new DbInfo();
            ///////////////////////////////
            // 查找所有的业务数据并删除。
            cmdText =
                @"
					SELECT ID FROM HRMS_ServiceDatas_Main
							WHERE ProcInstId = ?
						";
            // Finds the business-data rows that belong to this process instance.
            db.RunSelectCommand(cmdText, out dt,
                DbUtils.MakeGuidInParam("ProcInstId", procInstId));
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Uses a direct (Guid) cast instead of GetGuidValue, so the column value must
                // already be a Guid; a DBNull value would throw InvalidCastException.
                enactRule.DropServiceData((Guid)dt.Rows[i][0]);
            }

            ///////////////////////////////
            // 查找所有的流程变体实例并删除。
            cmdText =
                @"
					SELECT ID FROM Wf_ProcesseVariantInstances
							WHERE ProcessInstId = ?
						";
            // Finds the process variant instances so each can be dropped by Id.
            db.RunSelectCommand(cmdText, out dt,
                DbUtils.MakeGuidInParam("ProcessInstId", procInstId));

            foreach (DataRow drow in dt.Rows)
            {
                // One delete per variant row through DropProcessVariantInstance.
                this.DropProcessVariantInstance(DbUtils.GetGuidValue(drow[0]));
            }
                

            ////////////////////////////////////////
            // 删除流程实例与流程变体实例的关联。
            cmdText =
                @"
					DELETE FROM Wf_ProcesseInstActives
							WHERE ProcessInstId = ?
						";
            // Link rows keyed by ProcessInstId are removed in one statement, after the variant
            // rows.
            this.RunCommand(cmdText, DbUtils.MakeGuidInParam("ProcessInstId", procInstId));

            ///////////////////////////////
            // 查找所有的流程转移实例并删除。
            cmdText =
                @"
					SELECT ID FROM Wf_TransitionInstances
							WHERE ProcessInstId = ?
						";
            // Finds every transition instance recorded for this process.
            db.RunSelectCommand(cmdText, out dt,
                DbUtils.MakeGuidInParam("ProcessInstId", procInstId));
            foreach (DataRow drow in dt.Rows)
            {
                // Transitions refer to from and to activity instances, and they are deleted before
                // the activity instances below.
                this.DropTransitionInstance(DbUtils.GetGuidValue(drow[0]));
            }

            ///////////////////////////////
            // 查找所有的活动实例并删除。
            cmdText =
                @"
					SELECT ID FROM Wf_ActivityInstances
							WHERE ProcessInstId = ?
						";
            // Finds every activity instance of the process.
            db.RunSelectCommand(cmdText, out dt,
                DbUtils.MakeGuidInParam("ProcessInstId", procInstId));
            foreach (DataRow drow in dt.Rows)
            {
                // Each activity drop removes its work items, variants, form values and actors
                // before the activity row.
                this.DropActivityInstance(DbUtils.GetGuidValue(drow[0]));
            }

            ////////////////////////////////////////
            // 删除流程实例。
            cmdText =
                @"
					DELETE FROM Wf_ProcessInstances
							WHERE ID = ?
						";
            // The process row is deleted last, after every dependent table has been cleared.
            this.RunCommand(cmdText, DbUtils.MakeGuidInParam("ID", procInstId));
        }
        /// <summary>
        /// 设置流程实例的表单数据。
        /// </summary>
        /// <param name="processInstId">流程实例 Id。</param>
        /// <param name="formData">以 XML 形式提供的数据。</param>
		[AutoComplete]
		public void SetProcessInstanceFormData(Guid processInstId, string formData)
        {
            // Writes form data to the process instance's own FormData column, separate from
            // InstanceData.
            string cmd =
                @"
					update Wf_ProcessInstances
						set FormData = ?
							where Id = ? ";
            // FormData value first, then the key.
            IDbDataParameter[] prams =
						{
							DbUtils.MakeLongVarWCharInParam("FormData", formData),
							DbUtils.MakeGuidInParam("Id", processInstId)
						};
            this.RunCommand(cmd, prams);
        }
        /// <summary>
        /// 设置指定流程实例的运行状态。
        /// </summary>
        /// <param name="procInstId">流程实例 Id。</param>
        /// <param name="state">流程的当前状态代码。</param>
		[AutoComplete]
		public void ChangeProcessInstanceState(Guid procInstId,
            int state)
        {
            // Only forwards to SetProcessInstanceState; both methods run the same UPDATE.
            this.SetProcessInstanceState(procInstId, state);
        }

        #endregion

        #region 流程变体实例

        /// <summary>
        /// 创建流程变体实例。
        /// </summary>
        /// <param name="processInstance">流程实例 Id。</param>
        /// <param name="processVariant">流程变体定义 Id。</param>
        /// <param name="instanceValue">实例值。</param>
        /// <returns>新创建的流程变体实例 Id。</returns>
		[AutoComplete]
		public Guid CreateProcessVariantInstance(Guid processInstance,
            Guid processVariant,string instanceValue)
        {
            // The table name is spelled Wf_ProcesseVariantInstances here and in the update, delete
            // and lookup that use it; all must match.
            string cmdText =
                @"
					INSERT INTO Wf_ProcesseVariantInstances
				      (Id, ProcessInstId, DefinitionId, InstanceValue, CreationTime)
					VALUES (?, ?, ?, ?, ?)
					";

            // Generated locally; the caller later passes it to SetProcessVariantInstanceValue or
            // DropProcessVariantInstance.
            Guid variantInstId = Guid.NewGuid();
            // The order Id, ProcessInstId, DefinitionId, InstanceValue, CreationTime matches the
            // column list.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("Id", variantInstId),
						DbUtils.MakeGuidInParam("ProcessInstId", processInstance),
						DbUtils.MakeGuidInParam("DefinitionId", processVariant),
						DbUtils.MakeLongVarWCharInParam("InstanceValue", instanceValue),
						DbUtils.MakeDateTimeInParam("CreationTime", DateTime.Now)
					};

            this.RunCommand(cmdText, prams);

            return variantInstId;
        }
        /// <summary>
        /// 设置流程变体实例的实例值。
        /// </summary>
        /// <param name="instId">流程变体实例 Id。</param>
        /// <param name="value">实例值。</param>
		[AutoComplete]
		public void SetProcessVariantInstanceValue(Guid instId, string value)
        {
            // Replaces the whole InstanceValue of one process variant instance.
            string cmdText =
                @"
					UPDATE Wf_ProcesseVariantInstances
						SET InstanceValue = ?
							WHERE Id = ?
					";

            // The value comes first because SET precedes WHERE.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeLongVarWCharInParam("InstanceValue", value),
						DbUtils.MakeGuidInParam("Id", instId)
					};

            this.RunCommand(cmdText, prams);
        }
        /// <summary>
        /// 删除指定 Id 的流程变体实例。
        /// </summary>
        /// <param name="instanceId">流程变体实例 Id。</param>
		[AutoComplete]
		public void DropProcessVariantInstance(Guid instanceId)
        {
            // Deletes one row by its own Id; DropProcessInstance calls this for each variant it
            // finds.
            string cmdText =
                @"
					DELETE FROM Wf_ProcesseVariantInstances
							WHERE Id = ?
						";

            this.RunCommand(cmdText, DbUtils.MakeGuidInParam("Id", instanceId));
        }

        #endregion

        #region 转移实例

        /// <summary>
        /// 创建转移实例。
        /// </summary>
        /// <param name="definitionId">转移定义 Id。</param>
        /// <param name="procInstId">流程实例 Id。</param>
        /// <param name="fromActivityInstId">从活动实例 Id。</param>
        /// <param name="toActivityInstId">到活动实例 Id。</param>
        /// <returns>新创建的转移实例 Id。</returns>
		[AutoComplete]
		public Guid CreateTransitionInstance(Guid definitionId, Guid procInstId, Guid fromActivityInstId, Guid toActivityInstId)
        {
            // A transition row records which activity instance the flow left and which one it
            // entered, inside one process instance.
            string cmdText =
                @"
					INSERT INTO Wf_TransitionInstances
						(Id, DefinitionId, ProcessInstId, FromActivityInstId,
							ToActivityInstId, CreationTime)
							VALUES (?, ?, ?, ?, ?, ?) ";

            // Generated locally and returned to the caller.
            Guid instanceId = Guid.NewGuid();
            // The two activity ids are adjacent and of the same type, so swapping
            // fromActivityInstId and toActivityInstId would store the transition backwards without
            // any error.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("Id", instanceId),
						DbUtils.MakeGuidInParam("DefinitionId", definitionId),
						DbUtils.MakeGuidInParam("ProcessInstId", procInstId),
						DbUtils.MakeGuidInParam("FromActivityInstId", fromActivityInstId),
						DbUtils.MakeGuidInParam("ToActivityInstId", toActivityInstId),
						DbUtils.MakeDateTimeInParam("CreationTime", DateTime.Now)
					};

            this.RunCommand(cmdText, prams);

            return instanceId;
        }
        /// <summary>
        /// 删除指定的转移实例。
        /// </summary>
        /// <param name="Id">转移实例 Id。</param>
		[AutoComplete]
		public void DropTransitionInstance(Guid Id)
        {
            // Deletes a single transition row; the activity instances it points to are not
            // touched.
            string cmdText =
                @"
					DELETE FROM Wf_TransitionInstances
							WHERE Id = ?
						";

            this.RunCommand(cmdText, DbUtils.MakeGuidInParam("Id", Id));
        }
        /// <summary>
        /// 删除指定的转移实例id串。
        /// </summary>
        /// <param name="Ids">转移实例 Ids。</param>
		[AutoComplete]
		public void DropTransitionInstance(string Ids)
        {
            // Same parsing as the other list overloads: empty pieces are skipped and a malformed
            // one throws.
            string[] ids = Ids.Split(',');
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] != null && ids[i].Length > 0)
                {
                    // Deletes each listed transition one statement at a time.
                    DropTransitionInstance(new Guid(ids[i]));
                }
            }
        }

        #endregion

        #region 工作项实例

        /// <summary>
        /// 创建工作项。
        /// </summary>
        /// <param name="ActivityInstId">创建该工作项的活动实例的 Id。</param>
        /// <param name="Subject">工作项标题。</param>
        /// <param name="Content">工作项内容。</param>
        /// <param name="Status">工作项的初始状态代码。</param>
        /// <param name="ExpiringTime">过期时间。</param>
        /// <returns>新创建的工作项 Id。</returns>
		[AutoComplete]
		public Guid CreateWorkItem(Guid ActivityInstId, string Subject, string Content, int Status,
            DateTime ExpiringTime)
        {
            // Creates one work item under an activity instance; participants are added afterwards
            // with AssignWorkItemToUser.
            string cmdText =
                @"
					INSERT INTO Wf_WorkItems
						(Id, ActivityInstId, Subject, Content,
							Status, CreationTime, ExpiringTime)
					VALUES (?, ?, ?, ?, ?, ?, ?) ";

            // Generated locally so it can be returned and then used for participant assignment.
            Guid workItemId = Guid.NewGuid();
            // Subject is the only text bound with a declared size, 50; Content is bound as a long
            // wide-character value with no size given here.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("Id", workItemId),
						DbUtils.MakeGuidInParam("ActivityInstId", ActivityInstId),
						DbUtils.MakeNVarCharInParam("Subject", Subject, 50),
						DbUtils.MakeLongVarWCharInParam("Content", Content),
						DbUtils.MakeInt32InParam("Status", Status),
						DbUtils.MakeDateTimeInParam("CreationTime", DateTime.Now),
						DbUtils.MakeDateTimeInParam("ExpiringTime", ExpiringTime)
					};

            // CreationTime is the local time of this call, and ExpiringTime is whatever the caller
            // passed.
            this.RunCommand(cmdText, prams);

            return workItemId;
        }
        /// <summary>
        /// 设置工作项的状态。
        /// </summary>
        /// <param name="workItemId">工作项 Id。</param>
        /// <param name="statusCode">状态代码。</param>
		[AutoComplete]
		public void SetWorkItemStatus(Guid workItemId,
            int statusCode)
        {
            // Changes only Status; codes are integers chosen by the caller.
            string cmd =
                @"
					update Wf_WorkItems
						set Status = ?
							where Id = ? ";

            // Status value first, then the work item key.
            IDbDataParameter[] prams =
						{
							DbUtils.MakeInt32InParam("Status", statusCode),
							DbUtils.MakeGuidInParam("Id", workItemId)
						};

            this.RunCommand(cmd, prams);
        }
        /// <summary>
        /// 删除指定的工作项。
        /// </summary>
        /// <param name="workItemId">工作项 Id。</param>
		[AutoComplete]
		public void DropWorkItem(Guid workItemId)
        {
            /////////////////////////////////////
            // 删除工作项关联的执行者。
            string cmdText =
                @"
					DELETE FROM Wf_WorkItemParticipants
							WHERE WorkItemId = ?
						";

            // One parameter for the single WorkItemId marker.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("WorkItemId", workItemId)
					};

            // Participants are removed before the work item they refer to.
            this.RunCommand(cmdText, prams);

            ////////////////////////////////////////
            // 删除工作项。
            cmdText =
                @"
					DELETE FROM Wf_WorkItems
							WHERE Id = ?
						";
            // A new parameter array is built for the second statement rather than reusing the
            // first.
            prams = new IDbDataParameter[]
					{
						DbUtils.MakeGuidInParam("Id", workItemId)
					};
            // The work item row goes last; DropActivityInstance calls this for each work item of
            // an activity.
            this.RunCommand(cmdText, prams);
        }

        /// <summary>
        /// 删除多个工作项
        /// </summary>
        /// <param name="workItemIds">多个工作项Ids</param>
        [AutoComplete]
        public void DropWorkItem(string workItemIds)
        {
            // Example: "w1,w2" removes w1 and its participants, then w2; a malformed piece throws
            // and stops the loop.
            string[] ids = workItemIds.Split(',');
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] != null && ids[i].Length > 0)
                {
                    // Each nonempty piece goes through the Guid overload, so participants are
                    // deleted before the work item.
                    DropWorkItem(new Guid(ids[i]));
                }
            }
            
        }
        /// <summary>
        /// 为工作项分配执行者。
        /// </summary>
        /// <param name="workItemId">工作项 Id。</param>
        /// <param name="userId">执行者 Id。</param>
		[AutoComplete]
		public void AssignWorkItemToUser(Guid workItemId, Guid userId)
        {
            // Inserts one participant link per call; the same pair inserted twice gives two rows
            // unless the table rejects duplicates.
            string cmdText =
                @"
					INSERT INTO Wf_WorkItemParticipants
						(WorkItemId, ParticipantId)
							VALUES (?, ?)
					";

            // WorkItemId first, ParticipantId second, matching the column list.
            IDbDataParameter[] prams =
					{
						DbUtils.MakeGuidInParam("WorkItemId", workItemId),
						DbUtils.MakeGuidInParam("ParticipantId", userId)
					};

            this.RunCommand(cmdText, prams);
        }
        /// <summary>
        /// 为工作项分配多个执行者。
        /// </summary>
        /// <param name="workItemId">工作项 Id。</param>
        /// <param name="userIds">执行者 Ids。</param>
		[AutoComplete]
		public void AssignWorkItemToUser(Guid workItemId, Guid[] userIds)
        {
            // Inserts one link per array element in order; an empty array inserts nothing, a null
            // array throws, and a repeated user id is inserted again.
            for (int i = 0; i < userIds.Length; i++)
            {
                this.AssignWorkItemToUser(workItemId, userIds[i]);
            }
        }

        #endregion
		
    }
}
