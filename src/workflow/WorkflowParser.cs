/*
 * Builds a Workflow object graph from an XML definition file: the root's attributes and bindings,
 * then each step with its bindings, act class, actions and conditions. Binding and act objects are
 * created by loading an assembly from the application's bin folder and instantiating the named
 * type with its parameterless constructor. getInstance hands out one shared XMLWorkflowParser.
 */
using System;
using System.Xml;
using oracle.client;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace workflow
{
	/// <summary>
	/// 抽象工作流定义解析类
	/// </summary>
	public abstract class WorkflowParser
	{
		/// <summary>
		/// Created lazily with no locking; all callers share one instance and so one XmlDocument,
		/// which Parser uses for one caller at a time.
		/// </summary>
		private static WorkflowParser workflowParser = null;

		public abstract Workflow Parser(String fileName);

		public static WorkflowParser getInstance()
		{
			if (workflowParser == null) {
				workflowParser = new XMLWorkflowParser();
			}
			return workflowParser;
		}
	}

	/// <summary>
	/// XML方式定义工作流定义信息的解析类
	/// </summary>
	public class XMLWorkflowParser : WorkflowParser
	{
		private XmlDocument xmlDoc;

		public XMLWorkflowParser()
		{
			this.xmlDoc = new XmlDocument();
		}

		/// <summary>
		/// XML方式定义工作流定义信息的解析方法
		/// </summary>
		/// <param name="fileName">工作流定义信息的xml文件路径</param>
		/// <returns>Workflow的对象实体</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override Workflow Parser(String fileName)
		{
			// With a null XmlResolver, Load does not fetch external resources such as DTDs or
			// external entities named in the file.
			this.xmlDoc.XmlResolver = null;
			this.xmlDoc.Load(fileName);

			// The root element must be named workflow; otherwise SelectSingleNode returns null and
			// the next line throws.
			XmlElement root = (XmlElement)xmlDoc.SelectSingleNode("workflow");
			Workflow workflow = new Workflow(root.GetAttribute("id"));
			workflow.setName(root.GetAttribute("name"));

			// workflow的可用性设置
			if (!root.GetAttribute("valid").Equals(String.Empty)) {
				// valid stays true unless the attribute is present and is not true in any letter
				// case, so False or no both make the workflow invalid.
				if(!root.GetAttribute("valid").ToLower().Equals("true")) {
					workflow.setValid(false);
				}
			}

			// workflow类型名设置
			if (!root.GetAttribute("readname").Equals(String.Empty)) {
				workflow.setReadName(root.GetAttribute("readname"));
			}

			// workflow有合同设置
			if (!root.GetAttribute("hascontract").Equals(String.Empty)) {
				// Unlike valid, this check is case-sensitive: only the exact text true sets it, so
				// True gives false.
				workflow.setContract((root.GetAttribute("hascontract").Equals("true")));
			}

			//解析引用类路径
			XmlElement codebasepo = (XmlElement)root.SelectSingleNode("codebase");
			// path is the default assembly name for any binding whose class has no comma. It is
			// read once and used for both workflow and step bindings.
			String path = String.Empty;
			if (codebasepo != null) {
				path = codebasepo.GetAttribute("path");
			}

			//解析工作流绑定的对象
			XmlElement bindings = (XmlElement)root.SelectSingleNode("bindings");
			if (bindings != null) {
				XmlNodeList bindingList = bindings.GetElementsByTagName("binding");
				foreach (XmlNode node in bindingList) {
					XmlElement binding = (XmlElement)node;
					String name = binding.GetAttribute("name");
					String type = binding.GetAttribute("type");
					String classname = binding.GetAttribute("class");
					// A binding without a class attribute is skipped entirely, so no type or
					// object is registered and hasBinding reports false.
					if (!classname.Equals(String.Empty)) {
						workflow.addTypeBinding(name, type);
						workflow.addOjbBinding(name, createObj(path, classname));
					}
				}
			}

			//为工作流中每一个步骤解析
			XmlNodeList steps = root.GetElementsByTagName("step");
			// GetElementsByTagName searches all descendants, so step elements at any depth under
			// the root are parsed, in document order.
			foreach (XmlNode stepNode in steps) {
				XmlElement step = (XmlElement)stepNode;
				Step stepObject = new Step(step.GetAttribute("id"), workflow);
				stepObject.setName(step.GetAttribute("name"));
				if (!step.GetAttribute("type").Equals(String.Empty)) {
					stepObject.setType(step.GetAttribute("type"));
					//如果是启动步骤习为该启动步骤
					if ("start".Equals(stepObject.getType())) {
						// With several start steps, the last one parsed becomes the start.
						workflow.setStart(stepObject);
					}
				}

				//解析步骤绑定对象
				XmlElement sbindings = (XmlElement)step.SelectSingleNode("bindings");
				if (sbindings != null) {
					XmlNodeList sbindingList = sbindings.GetElementsByTagName("binding");
					foreach (XmlNode sNode in sbindingList) {
						XmlElement binding = (XmlElement)sNode;
						String name = binding.GetAttribute("name");
						String type = binding.GetAttribute("type");
						String classname = binding.GetAttribute("class");
						if (!classname.Equals(String.Empty)) {
							stepObject.addTypeBinding(name, type);
							stepObject.addOjbBinding(name, createObj(path, classname));
						}
					}
				}

				//设置步骤是否打印所有
				if (!step.GetAttribute("printall").Equals(String.Empty)) {
					// Like hascontract, this matches only the exact lower-case text true.
					stepObject.setPrintAll(step.GetAttribute("printall").Equals("true"));
				}
				//设置步骤归档档案最终形态
				if (!step.GetAttribute("profile").Equals(String.Empty)) {
					stepObject.setProfile(step.GetAttribute("profile"));
				}

				//设置步骤对应的choice与fork语句需要的
				if (!step.GetAttribute("yes").Equals(String.Empty)) {
					stepObject.setYes(step.GetAttribute("yes"));
				}
				//设置步骤对应的choice与fork语句需要的
				if (!step.GetAttribute("no").Equals(String.Empty)) {
					stepObject.setNo(step.GetAttribute("no"));
				}

				//设置步骤对应的任务类
				if (!step.GetAttribute("task").Equals(String.Empty)) {
					stepObject.setTask(step.GetAttribute("task"));
				}

				//设置步骤到添加任务时需要执行的类
				if (!step.GetAttribute("act").Equals(String.Empty)) {
					//一般类.net命名空间 + ".dll"
					String stepPath = AppDomain.CurrentDomain.BaseDirectory + "bin";
					// act has the form assembly,type: the text before the first comma names
					// bin/<assembly>.dll, and the second part is the type, which must implement
					// IRunable. For example, A,B.C loads type B.C from bin/A.dll. A value with no
					// comma throws at Split(',')[1].
					String dllFile = stepPath + "/" + step.GetAttribute("act").Split(',')[0] + ".dll";
					String typeName = step.GetAttribute("act").Split(',')[1];
					Assembly ass = Assembly.LoadFrom(dllFile);
					Type t = ass.GetType(typeName);
					IRunable act = (IRunable)Activator.CreateInstance(t);
					stepObject.setAct(act);
				}

				//解析步骤中的动作定义
				XmlNodeList actions = step.GetElementsByTagName("action");

				// Actions are added in document order under their id; a repeated action id throws
				// in Step.addAction.
				foreach (XmlNode actionNode in actions) {
					XmlElement action = (XmlElement)actionNode;
					Action actionObject = new Action(action.GetAttribute("id"), stepObject);
					actionObject.setName(action.GetAttribute("name"));
					stepObject.addAction(actionObject.getId(), actionObject);

					//解析动作中的变迁条件定义
					XmlNodeList conditions = action.GetElementsByTagName("condition");

					foreach (XmlNode conditionNode in conditions) {
						XmlElement condition = (XmlElement)conditionNode;
						// Each condition points back to the step, not to its action.
						Condition conditionObject = new Condition(stepObject);
						conditionObject.setId(condition.GetAttribute("id"));
						conditionObject.setName(condition.GetAttribute("name"));
						actionObject.addCondition(conditionObject.getId(), conditionObject);
					}
				}

				// The step is added only after its actions are built, so orderSteps follows
				// document order.
				workflow.addStep(stepObject);
			}

			return workflow;
		}

		/// <summary>
		/// 产生commet指定的delegate对象
		/// </summary>
		private Object createDelegateObj(String dllFile, String className)
		{
			// Loads the assembly at dllFile and creates className with its parameterless
			// constructor.
			Assembly ass = Assembly.LoadFrom(dllFile);
			Type t = ass.GetType(className);
			return Activator.CreateInstance(t);
		}

		/// <summary>
		/// 产生指定的对象
		/// </summary>
		private Object createObj(String codebase, String className)
		{
			String path = AppDomain.CurrentDomain.BaseDirectory + "bin";
			String dllFile = String.Empty;
			String typeName = String.Empty;
			// With no comma the type is looked up in bin/<codebase>.dll, so codebase A and class
			// B.C load bin/A.dll. With a comma, as in D,B.C, the part before it picks bin/D.dll
			// instead.
			if (className.IndexOf(",") == -1) {
				dllFile = path + "/" + codebase + ".dll";
				typeName = className;
			} else {	//如果绑定文件不同与上述相应的规则
				dllFile = path + "/" + className.Substring(0, className.IndexOf(",")) + ".dll";
				typeName = className.Substring(className.IndexOf(",") + 1);
			}
			Assembly ass = Assembly.LoadFrom(dllFile);
			// Assembly.GetType returns null for an unknown name, and Activator.CreateInstance then
			// throws ArgumentNullException.
			Type t = ass.GetType(typeName);
			return Activator.CreateInstance(t);
		}
	}
}
