/*
 * Holds a parsed workflow definition and moves a document bag row through it in the database.
 * start writes the workflow id and start step onto the bag. addStepObject records an object acting
 * in the current step and makes it the bag's current object. next reads that object's recorded
 * action results and moves the bag to the yes or no step once every action has a result or any
 * result disagrees. doDelegateStep moves a delegate step straight to its yes step. Each move is
 * built as a list of CommandAdapter objects and handed to DBHelper.excute in one call.
 */
using System;
using System.Collections;
using oracle.client;
using System.Data;
using System.Data.OracleClient;

namespace workflow
{
	/// <summary>
	/// 工作流实体定义
	/// </summary>
	public class Workflow
	{
		/// <summary>
		/// steps maps id to Step for lookup. orderSteps keeps the same steps in the order addStep
		/// received them, which is document order when the parser builds them.
		/// </summary>
		private Hashtable steps;
		private IList orderSteps;
		private String id;
		private String name;
		/// <summary>
		/// Set by the parser to the last step typed start. It stays null when no step has that
		/// type.
		/// </summary>
		private Step startStep;
		private String readname;
		private Hashtable typeBindings = new Hashtable();
		private Hashtable objBindings = new Hashtable();
		private Boolean valid = true;		//是否有效默认为有效
		private Boolean contract = false; //是否是合同类型的档案，默认为false

		public Workflow(String id)
		{
			this.id = id;
			this.steps = new Hashtable();
			this.orderSteps = new ArrayList();
		}

		/**
		 * 获得工作流定义对象的id
		 */
		public String getId()
		{
			return this.id;
		}

		public String getReadName()
		{
			return this.readname;
		}

		public void setReadName(String readname)
		{
			this.readname = readname;
		}

		/**
		 * 获得工作流定义对象的名称
		 */
		public String getName()
		{
			return this.name;
		}

		/**
		 * 设置工作流定义对象的名称
		 */
		public void setName(String name)
		{
			this.name = name;
		}

		/**
		 * 向工作流定义对象中添加步骤定义
		 */
		public void addStep(Step step)
		{
			// Hashtable.Add throws on a duplicate step id before the list is appended, so the
			// table and the ordered list keep the same steps.
			this.steps.Add(step.getId(), step);
			this.orderSteps.Add(step);
		}

		/**
		 * 通过步骤定义的id获得步骤定义对象
		 */
		public Step getStep(String id)
		{
			return (Step)steps[id];
		}

		/**
		 * 获得步骤定义对象列表
		 */
		public IDictionary getSteps()
		{
			return this.steps;
		}

		/**
		 * 按步骤顺序获得步骤定义对象列表
		 */
		public IList getOrderedSteps()
		{
			return this.orderSteps;
		}

		/**
		 * 获得步骤定义对象列表启动步骤定义对象
		 */
		public Step getStart()
		{
			return this.startStep;
		}

		/**
		 * 设置步骤定义对象列表启动步骤定义对象
		 */
		public void setStart(Step start)
		{
			this.startStep = start;
		}

		/**
		 * 设置是否有效
		 */
		public void setValid(Boolean valid)
		{
			this.valid = valid;
		}

		/**
		 * 是否有效
		 */
		public Boolean isValid()
		{
			return this.valid;
		}

		/**
		 * 是否有合同
		 */
		public Boolean hasContract()
		{
			return this.contract;
		}

		/**
		 * 设置工作流是否有合同，true为有，false为无
		 * @boolean 
		 */
		public void setContract(Boolean contract)
		{
			this.contract = contract;
		}

		/// <summary>
		/// Returns the step the bag should be in after object oid acted in step currentState,
		/// writing the move to the database only when a move happens. currentState must name a step
		/// of this workflow.
		/// </summary>
		public Step next(String archivesbagId, String oid, String currentState, IDictionary datas)
		{
			//获得当前状态
			Step current = getStep(currentState);

			//如果状态为终止，停留在当前状态
			if (current.getType().Equals("end") || current.isDelegate()) {
				// End steps and delegate steps never advance here.
				return current;
			}

			//如果用户没有动作停留在当前状态
			if (oid.Equals(String.Empty)) {
				// An empty oid means no object is acting, so nothing is read or written.
				return current;
			}

			//获得步骤定义所有的动作定义
			IDictionary actions = current.getActions();

			//sql语句
			String query = "SELECT RESULT ,ACTIONID FROM T_EN_WORKFLOW_STEP_ACTION WHERE "
				+ "AID = :pAId AND STEPID = :pStepId AND OID = :pOID";
			// These declared sizes (10 and 20) differ from those used by numberParam and textParam
			// (20 and 100).
			ParamAdapter pAid = new ParamAdapter("pAId", archivesbagId, OracleType.Number, 10);
			ParamAdapter pStepId = new ParamAdapter("pStepId", currentState, OracleType.VarChar, 20);
			ParamAdapter pOID = new ParamAdapter("pOID", oid, OracleType.VarChar, 20);

			IList queryParams = new ArrayList();
			queryParams.Add(pAid);
			queryParams.Add(pStepId);
			queryParams.Add(pOID);

			DataTable rs;
			rs = DBHelper.query(query, queryParams).Tables[0];
			int i;
			Hashtable actionAndAresult = new Hashtable();
			for (i = 0; i < rs.Rows.Count; i++) {
				// One row per action this object recorded in this step. Hashtable.Add throws if
				// the same ACTIONID appears twice.
				actionAndAresult.Add(rs.Rows[i]["ACTIONID"].ToString(), rs.Rows[i]["RESULT"].ToString());
			}
			
			//判断转换到下一个步骤
			//如果状态所有动作都完成才能进行下一个状态的判断
			String next;
			Boolean isNext;
			// Completion is judged by count: a step with two actions and two recorded results
			// enters this branch. Each step action that has a result is then checked, and the
			// first disagree switches the target to the no step.
			if (actions.Count == actionAndAresult.Count) {
				next = current.getYes();
				isNext = true;
				//判断动作是否同意
				foreach (DictionaryEntry entry in actions) {
					String aId = entry.Key.ToString();
					if (actionAndAresult.ContainsKey(aId)) {
						String result = actionAndAresult[aId].ToString();
						//如果有不同意的动作则为not状态
						if (result.Equals("disagree")) {
							next = current.getNo();
							isNext = false;
							break;
						}
					}
				}

				//获得判断后状态
				Step nextStep = getStep(next);
				IList sqlCommandAdpaters = new ArrayList();

				//修改文件袋内容
				//判断是否以终止步骤
				String sql = "UPDATE T_EN_ARCHIVESBAG SET STATE = :pState"
					+ ",PREVSTATE = :pPrevState"
					+ ", CURRENTSTATE = :pCurrentState"
					+ ",CURRENTOID = '' WHERE ID = :pId";
				// The target's type becomes STATE and its id CURRENTSTATE, and the step being left
				// goes into PREVSTATE. CURRENTOID is cleared, so a new object must be added before
				// the next move.
				CommandAdapter handleStep = new CommandAdapter(sql, paramList(
					textParam("pState", nextStep.getType()), textParam("pPrevState", current.getId()),
					textParam("pCurrentState", nextStep.getId()), numberParam("pId", archivesbagId)));
				sqlCommandAdpaters.Add(handleStep);
				//如果到了终止则改变任务状态
				if (nextStep.getType().Equals("end")) {
					String ssql = "SELECT CONSUMERID FROM T_EN_ARCHIVESBAG WHERE ID = :pId";
					Object consumer = queryScalar(ssql, paramList(numberParam("pId", archivesbagId)));
					String cid = (consumer == null) ? String.Empty : consumer.ToString();
					String endTask = "UPDATE T_EN_CONSUMER SET STATE ='' WHERE CUSTOMER_ID = :pCustomerId";
					CommandAdapter endStep = new CommandAdapter(endTask, paramList(textParam("pCustomerId", cid)));
					sqlCommandAdpaters.Add(endStep);
					// The history id is taken from the sequence before the batch runs.
					String nextVal = DBHelper.getSequenceNextValue("SEQ_WORKFLOW_HISTORY_ID").ToString();
					//记录历史操作记录
					sql = "INSERT INTO T_EN_WORKFLOW_HISTORY (ID, AID, STEP)VALUES ("
						+ ":pId, :pAId, :pStep)";
					CommandAdapter history = new CommandAdapter(sql, paramList(numberParam("pId", nextVal),
						numberParam("pAId", archivesbagId), textParam("pStep", nextStep.getId())));
					sqlCommandAdpaters.Add(history);
				}
				// The bag update, the consumer update and the history insert are passed in one
				// call, in that order.
				DBHelper.excute(sqlCommandAdpaters);
				//如果步骤的结果为yes就执行相应的操作任务
				if (isNext) {
					// act runs only on the yes branch, after the database call, with the caller's
					// datas; a disagree never runs it.
					if (current.getAct() != null) {
						current.getAct().run(datas);
					}
				}
				return nextStep;
			} else {	//如果工作流当前状态没有完成更改为butnot状态
				// Not every action has a result yet. The first recorded disagree moves the bag to
				// the no step at once, with the same writes as above but without running act.
				foreach (DictionaryEntry entry in actionAndAresult) {
					String aId = entry.Key.ToString();
					String result = actionAndAresult[aId].ToString();
					if (result.Equals("disagree")) {
						Step nextStep = getStep(current.getNo());
						IList sqlCommandAdpaters = new ArrayList();
						//修改文件袋内容
						//判断是否以终止步骤
						String sql = "UPDATE T_EN_ARCHIVESBAG SET STATE = "
							+ ":pState,PREVSTATE = :pPrevState"
							+ ", CURRENTSTATE = :pCurrentState,CURRENTOID = '' WHERE ID = "
							+ ":pId";
						CommandAdapter handleStep = new CommandAdapter(sql, paramList(
							textParam("pState", nextStep.getType()), textParam("pPrevState", current.getId()),
							textParam("pCurrentState", nextStep.getId()), numberParam("pId", archivesbagId)));
						sqlCommandAdpaters.Add(handleStep);
						if (nextStep.getType().Equals("end")) {
							String ssql = "SELECT CONSUMERID FROM T_EN_ARCHIVESBAG WHERE ID = :pId";
							Object consumer = queryScalar(ssql, paramList(numberParam("pId", archivesbagId)));
							String cid = (consumer == null) ? String.Empty : consumer.ToString();
							String endTask = "UPDATE T_EN_CONSUMER SET STATE ='' WHERE CUSTOMER_ID = :pCustomerId";
							CommandAdapter endStep = new CommandAdapter(endTask, paramList(textParam("pCustomerId", cid)));
							sqlCommandAdpaters.Add(endStep);
							String nextVal = DBHelper.getSequenceNextValue("SEQ_WORKFLOW_HISTORY_ID").ToString();
							//记录历史操作记录
							sql = "INSERT INTO T_EN_WORKFLOW_HISTORY (ID, AID, STEP)VALUES ("
								+ ":pId, :pAId, "
								+ ":pStep)";
							CommandAdapter history = new CommandAdapter(sql, paramList(numberParam("pId", nextVal),
								numberParam("pAId", archivesbagId), textParam("pStep", nextStep.getId())));
							sqlCommandAdpaters.Add(history);
						}
						DBHelper.excute(sqlCommandAdpaters);
						return nextStep;
					}
				}
				// No disagree among partial results, so the bag stays in the current step and
				// nothing is written.
				return current;
			}
		}

		/**
		 * 启动工作流
		 */
		public void start(String archivesbagId)
		{
			//获得启动状态
			String type = startStep.getType();
			// Only the workflow id and the start step's type and id are written. PREVSTATE and
			// CURRENTOID keep their values, and no history row is added.
			String ssid = startStep.getId();

			//会处理文件袋相应内容
			String sql = "UPDATE T_EN_ARCHIVESBAG SET WORKFLOWID = :pWorkflowId,STATE = :pState"
				+ ",CURRENTSTATE = :pCurrentState WHERE ID = :pId";

			IList sqlCommandAdpaters = new ArrayList();
			sqlCommandAdpaters.Add(new CommandAdapter(sql, paramList(textParam("pWorkflowId", id),
				textParam("pState", type), textParam("pCurrentState", ssid), numberParam("pId", archivesbagId))));
			DBHelper.excute(sqlCommandAdpaters);
		}

		/**
		 * 状态添加对象
		 */
		public static void addStepObject(String archivesbagId, String oid, CommandAdapter addObjCommandAdapter)
		{
			//必须加入添加后才能进行下一次判断
			IList sqlCommandAdpaters = new ArrayList();
			// The caller's command comes first in the batch. CURRENTOID is then set to oid, which
			// getCurrentOID later returns.
			sqlCommandAdpaters.Add(addObjCommandAdapter);

			//需要添加当件时候置为当前操作对象
			String csql = "UPDATE T_EN_ARCHIVESBAG SET CURRENTOID = :pOID WHERE ID = :pId";
			CommandAdapter updateCurrentOID = new CommandAdapter(csql, paramList(textParam("pOID", oid),
				numberParam("pId", archivesbagId)));
			sqlCommandAdpaters.Add(updateCurrentOID);

			//获得文件袋的所处的状态
			String ssql = "SELECT CURRENTSTATE FROM T_EN_ARCHIVESBAG WHERE ID = :pId";
			// CURRENTSTATE is read now, before the batch runs. With no bag row, queryScalar
			// returns null and this line throws before anything is written.
			String step = queryScalar(ssql, paramList(numberParam("pId", archivesbagId))).ToString();

			//需要修改工作流步骤状态，以便允许判断工作流下一步骤
			String csql2 = "update t_en_workflow_history t set t.currentstep = 0 where t.aid = "
				+ ":pAId and t.step = :pStep and t.currentstep = 1";
			// Clears the currentstep flag on earlier history rows for this bag and step. The new
			// history row for this oid and step follows in the same batch.
			CommandAdapter updateCurrentStep = new CommandAdapter(csql2, paramList(numberParam("pAId", archivesbagId),
				textParam("pStep", step)));
			sqlCommandAdpaters.Add(updateCurrentStep);

			//需要记录历史操作记录，对于步骤有前面的步骤完成后，可能不需要前往下一步骤
			//这种情况就需要记录每一步的历史记录，必要情况下使其回退，其并不会影响
			//到正常的推进
			String nextVal = DBHelper.getSequenceNextValue("SEQ_WORKFLOW_HISTORY_ID").ToString();
			String shist = "INSERT INTO T_EN_WORKFLOW_HISTORY (ID, AID, OID, STEP)VALUES ("
				+ ":pId, :pAId, :pOID, :pStep)";
			CommandAdapter history = new CommandAdapter(shist, paramList(numberParam("pId", nextVal),
				numberParam("pAId", archivesbagId), textParam("pOID", oid), textParam("pStep", step)));
			sqlCommandAdpaters.Add(history);

			DBHelper.excute(sqlCommandAdpaters);
		}

		/**
		 * 状态添加对象
		 */
		public static void addStepObject(String archivesbagId, String oid, IList addObjCommandAdapters)
		{
			//必须加入添加后才能进行下一次判断
			IList sqlCommandAdpaters = new ArrayList();
			int i;
			// Same sequence as the single-command overload, except that every caller command is
			// copied first, in list order.
			for (i = 0; i < addObjCommandAdapters.Count; i++) {
				sqlCommandAdpaters.Add(addObjCommandAdapters[i]);
			}

			//需要添加当件时候置为当前操作对象
			String csql = "UPDATE T_EN_ARCHIVESBAG SET CURRENTOID = :pOID WHERE ID = :pId";
			CommandAdapter updateCurrentOID = new CommandAdapter(csql, paramList(textParam("pOID", oid),
				numberParam("pId", archivesbagId)));
			sqlCommandAdpaters.Add(updateCurrentOID);

			//获得文件袋的所处的状态
			String ssql = "SELECT CURRENTSTATE FROM T_EN_ARCHIVESBAG WHERE ID = :pId";
			String step = queryScalar(ssql, paramList(numberParam("pId", archivesbagId))).ToString();

			//需要修改工作流步骤状态，以便允许判断工作流下一步骤
			String csql2 = "update t_en_workflow_history t set t.currentstep = 0 where t.aid = "
				+ ":pAId and t.step = :pStep and t.currentstep = 1";
			CommandAdapter updateCurrentStep = new CommandAdapter(csql2, paramList(numberParam("pAId", archivesbagId),
				textParam("pStep", step)));
			sqlCommandAdpaters.Add(updateCurrentStep);

			//需要记录历史操作记录，对于步骤有前面的步骤完成后，可能不需要前往下一步骤
			//这种情况就需要记录每一步的历史记录，必要情况下使其回退，其并不会影响
			//到正常的推进
			String nextVal = DBHelper.getSequenceNextValue("SEQ_WORKFLOW_HISTORY_ID").ToString();
			String shist = "INSERT INTO T_EN_WORKFLOW_HISTORY (ID, AID, OID, STEP)VALUES ("
				+ ":pId, :pAId, :pOID, :pStep)";
			CommandAdapter history = new CommandAdapter(shist, paramList(numberParam("pId", nextVal),
				numberParam("pAId", archivesbagId), textParam("pOID", oid), textParam("pStep", step)));
			sqlCommandAdpaters.Add(history);

			DBHelper.excute(sqlCommandAdpaters);
		}

		/// <summary>
		/// Moves a delegate step straight to its yes step without reading action results. Its
		/// writes are appended to the caller's commandAdapters, so the caller's own commands run
		/// first in the same call.
		/// </summary>
		public static void doDelegateStep(String archivesbagId, Workflow workflow, String currentState, IList commandAdapters)
		{
			//获得状态
			Step current = workflow.getStep(currentState);
			Step nextStep = workflow.getStep(current.getYes());

			//修改文件袋内容
			//判断是否以终止步骤
			String sql = "UPDATE T_EN_ARCHIVESBAG SET STATE = :pState"
				+ ",PREVSTATE = :pPrevState"
				+ ", CURRENTSTATE = :pCurrentState"
				+ ",CURRENTOID = '' WHERE ID = :pId";
			CommandAdapter handleStep = new CommandAdapter(sql, paramList(
				textParam("pState", nextStep.getType()), textParam("pPrevState", current.getId()),
				textParam("pCurrentState", nextStep.getId()), numberParam("pId", archivesbagId)));
			commandAdapters.Add(handleStep);

			String nextVal = DBHelper.getSequenceNextValue("SEQ_WORKFLOW_HISTORY_ID").ToString();

			//记录历史操作记录
			sql = "INSERT INTO T_EN_WORKFLOW_HISTORY (ID, AID, STEP)VALUES ("
					+ ":pId, :pAId, :pStep"
					+ ")";
			// This history row records the step being left; an end target adds a second row for
			// the end step below.
			CommandAdapter history = new CommandAdapter(sql, paramList(numberParam("pId", nextVal),
				numberParam("pAId", archivesbagId), textParam("pStep", current.getId())));
			commandAdapters.Add(history);

			//如果到了终止则改变任务状态
			if (nextStep.getType().Equals("end")) {
				String ssql = "SELECT CONSUMERID FROM T_EN_ARCHIVESBAG WHERE ID = :pId";
				Object consumer = queryScalar(ssql, paramList(numberParam("pId", archivesbagId)));
				String cid = (consumer == null) ? String.Empty : consumer.ToString();
				String endTask = "UPDATE T_EN_CONSUMER SET STATE ='' WHERE CUSTOMER_ID = :pCustomerId";
				CommandAdapter endStep = new CommandAdapter(endTask, paramList(textParam("pCustomerId", cid)));
				commandAdapters.Add(endStep);
				// A second sequence value, so the two history rows get different ids.
				nextVal = DBHelper.getSequenceNextValue("SEQ_WORKFLOW_HISTORY_ID").ToString();
				//记录历史操作记录
				sql = "INSERT INTO T_EN_WORKFLOW_HISTORY (ID, AID, STEP)VALUES ("
					+ ":pId, :pAId, :pStep)";
				CommandAdapter lasthistory = new CommandAdapter(sql, paramList(numberParam("pId", nextVal),
					numberParam("pAId", archivesbagId), textParam("pStep", nextStep.getId())));
				commandAdapters.Add(lasthistory);
			}

			DBHelper.excute(commandAdapters);
		}

		public static String getCurrentOID(String archivesbagId)
		{
			String sql = "SELECT CURRENTOID FROM T_EN_ARCHIVESBAG WHERE ID = :pId";
			Object currentOid = queryScalar(sql, paramList(numberParam("pId", archivesbagId)));
			// Both a missing row (null) and a database NULL give an empty string.
			if (currentOid != null && currentOid != DBNull.Value) {
				return currentOid.ToString();
			}
			return String.Empty;
		}

		/**
		 * 生成数值型参数
		 */
		private static ParamAdapter numberParam(String name, String value)
		{
			// Values stay strings here; only the declared OracleType and size differ from
			// textParam.
			return new ParamAdapter(name, value, OracleType.Number, 20);
		}

		/**
		 * 生成字符型参数
		 */
		private static ParamAdapter textParam(String name, String value)
		{
			return new ParamAdapter(name, value, OracleType.VarChar, 100);
		}

		/**
		 * 生成参数列表
		 */
		private static IList paramList(params Object[] adapters)
		{
			// The ArrayList keeps the arguments in the order they are passed.
			return new ArrayList(adapters);
		}

		/**
		 * 执行参数化查询，返回第一行第一列的值，没有记录时返回null
		 */
		private static Object queryScalar(String sql, IList parameters)
		{
			// Only the first table of the result is used. A NULL first column comes back as
			// DBNull.Value, not null; its ToString gives an empty string in the consumer lookups.
			DataTable rs = DBHelper.query(sql, parameters).Tables[0];
			if (rs.Rows.Count == 0) {
				return null;
			}
			return rs.Rows[0][0];
		}

		/**
		 * 添加类型绑定
		 */
		public void addTypeBinding(String name, String type)
		{
			// Same binding scheme as Step: the parser adds a type and an object under one name,
			// and Hashtable.Add throws on a repeated name.
			this.typeBindings.Add(name, type);
		}

		/**
		 * 添加对象绑定
		 */
		public void addOjbBinding(String name, Object obj)
		{
			this.objBindings.Add(name, obj);
		}

		/**
		 * 获取类型
		 */
		public String getBindingType(String name)
		{
			return this.typeBindings[name].ToString();
		}

		/**
		 * 获取对象
		 */
		public Object getBindingObj(String name)
		{
			return this.objBindings[name];
		}

		/**
		 * 检查是否绑定
		 */
		public Boolean hasBinding(String name)
		{
			return this.objBindings.ContainsKey(name);
		}
	}
}
