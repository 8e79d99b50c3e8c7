/*
 * Holds one transition condition parsed under an action: an id and name set after construction,
 * plus the step it belongs to.
 */
using System;

namespace workflow
{
	/// <summary>
	/// 工作流定义中变迁条件的定义实体
	/// </summary>
	public class Condition
	{
		private String id;
		private String name;
		private Step step;

		public Condition(Step step)
		{
			this.step = step;
		}

		public String getId()
		{
			return this.id;
		}

		public void setId(String id)
		{
			this.id = id;
		}

		public String getName()
		{
			return this.name;
		}

		public void setName(String name)
		{
			this.name = name;
		}
	}
}
