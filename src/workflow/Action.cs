/*
 * Holds one action of a workflow step: its id, the step that owns it, a name, and the transition
 * conditions parsed under it. Conditions are kept both by id and in the order they were added.
 */
using System;
using System.Collections;
using oracle.client;

namespace workflow
{
	/// <summary>
	/// 表示工作流中的动作定义
	/// </summary>
	public class Action
	{
		private String id;
		private Step step;
		private String name;
		private Hashtable conditions;
		private IList iConditions;

		public Action(String id, Step step)
		{
			this.id = id;
			this.step = step;
			this.conditions = new Hashtable();
			this.iConditions = new ArrayList();
		}

		/// <summary>
		/// The condition goes into the id table and then the ordered list. Hashtable.Add throws on
		/// a duplicate id before the list is touched, so both always hold the same conditions.
		/// </summary>
		public void addCondition(String conditionId, Condition condition)
		{
			this.conditions.Add(conditionId, condition);
			this.iConditions.Add(condition);
		}

		public String getId()
		{
			return this.id;
		}

		public Step getStep()
		{
			return this.step;
		}

		public String getName()
		{
			return this.name;
		}

		/**
		 * 设置动作名称
		 */
		public void setName(String name)
		{
			this.name = name;
		}

		/**
		 * 寻找变迁判断条件定义
		 * @id:id of condtion
		 */
		public Condition getCondition(String id)
		{
			return (Condition)conditions[id];
		}

		/**
		 * 获得变迁判断条件定义list
		 */
		public IList getConditions()
		{
			return this.iConditions;
		}
	}
}
