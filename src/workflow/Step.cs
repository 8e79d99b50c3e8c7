/*
 * Holds one step of a workflow definition as the XML parser builds it. It carries the step type,
 * the ids of its yes and no successor steps, actions keyed by id, named type and object bindings,
 * and an optional IRunable. Workflow.next reads the type, isDelegate, the yes/no ids and the
 * actions to choose the following step, and runs the IRunable when the step's actions all agree.
 */
using System;
using System.Collections;

namespace workflow
{
	/// <summary>
	/// 工作流定义中的步骤实体
	/// </summary>
	public class Step
	{
		private String id;
		private String name;
		/// <summary>
		/// Stays processing when the XML gives no type, because the parser only overwrites it for a
		/// non-empty type attribute.
		/// </summary>
		private String type = "processing";
		private String task = String.Empty;
		/// <summary>
		/// These hold step ids, not Step objects; Workflow.getStep resolves them. They stay null
		/// when the attribute is absent.
		/// </summary>
		private String yes;
		private String no;
		private IDictionary actions;
		private Hashtable typeBindings = new Hashtable();
		private Hashtable objBindings = new Hashtable();
		private Workflow workflow;
		private IRunable act;
		private String profile = String.Empty;		//归档档案最终形态，PX->排序，ZL->整理，SC->上传
		private Boolean printAll = true;	// 是否打印所有或者根据行业打印

		public Step(String id, Workflow workflow)
		{
			this.id = id;
			this.workflow = workflow;
			this.actions = new Hashtable();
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

		/// <summary>
		/// 设置步骤类型，类型如下：start，end，processing，choice，fork
		/// </summary>
		/// <param name="type"></param>
		public void setType(String type)
		{
			this.type = type;
		}

		/// <summary>
		/// 返回步骤类型
		/// </summary>
		/// <returns></returns>
		public String getType()
		{
			return this.type;
		}

		/// <summary>
		/// 返回步骤关联的任务定义类名
		/// </summary>
		/// <returns></returns>
		public String getTask()
		{
			return this.task;
		}

		/**
		 * 设置步骤关联的任务定义类名
		 */
		public void setTask(String task)
		{
			this.task = task;
		}

		/**
		 * 设置本步骤的choice 与fork 的"yes"步骤id
		 */
		public void setYes(String yes)
		{
			this.yes = yes;
		}

		/**
		 * 返回本步骤的choice 与fork 的"yes"步骤id
		 */
		public String getYes()
		{
			return this.yes;
		}

		/**
		 * 设置本步骤的choice 与fork 的"no"步骤id
		 */
		public void setNo(String no)
		{
			this.no = no;
		}

		/**
		 * 返回本步骤的choice 与fork 的"no"步骤id
		 */
		public String getNo()
		{
			return this.no;
		}

		/// <summary>
		/// Only the type bindings are checked. Workflow.next never moves such a step forward;
		/// doDelegateStep moves it to its yes step instead.
		/// </summary>
		public Boolean isDelegate()
		{
			return this.typeBindings.ContainsKey("delegate");
		}

		/**
		 * 添加步骤动作
		 */
		public void addAction(String id, Action action)
		{
			this.actions.Add(id, action);
		}

		/**
		 * 返回本部步骤所有的动作定义列表
		 */
		public IDictionary getActions()
		{
			return this.actions;
		}

		/**
		 * 返回本部步骤中的动作定义
		 */
		public Action getAction(String id)
		{
			return (Action)actions[id];
		}

		public Workflow getWorkflow()
		{
			return this.workflow;
		}

		public IRunable getAct()
		{
			return this.act;
		}

		/**
		 * 设置步骤到添加任务时需要执行的类
		 */
		public void setAct(IRunable act)
		{
			this.act = act;
		}

		/**
		 * 设置是否打印所有或者根据行业打印
		 * @printAll true：全部打印 false：根据行业打印
		 */
		public void setPrintAll(Boolean printAll)
		{
			this.printAll = printAll;
		}

		public Boolean isPrintAll()
		{
			return this.printAll;
		}

		/**
		 * 添加类型绑定
		 */
		public void addTypeBinding(String name, String type)
		{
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
			// For an unknown name the lookup yields null and ToString throws, so callers check
			// hasBinding first.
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
			// This checks objBindings, while isDelegate checks typeBindings. The parser fills both
			// for every binding that has a class attribute.
			return this.objBindings.ContainsKey(name);
		}

		public String getProfile()
		{
			return this.profile;
		}

		public void setProfile(String profile)
		{
			this.profile = profile;
		}
	}
}
