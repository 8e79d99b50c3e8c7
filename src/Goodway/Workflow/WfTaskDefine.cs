/*
 * Reads one task of a flow definition from its Element node, querying it afresh on each property
 * access. Id and Type come from attributes. Basic settings are the inner text of children of the
 * BasicInfo form, or null when absent. Outgoing routes and parameters are copied into new
 * DataLists, which are empty but named when the list is missing. Flag extracts the result letter
 * that Submit compares against route conditions.
 */
using System.Xml;
using Goodway.Data;

namespace Goodway.Workflow
{
	/// <summary>
	/// 流程定义中的一个任务（Element 节点）：
	/// Element[@ID,@Type]/Setting/DataStore/Forms/Form[@Name='BasicInfo'] 的 Name、DispatchType、ExecutorType、
	/// Executor、IsAllowSelectUser，List[@Name='Outgoing'] 的流向，List[@Name='Parameter'] 的参数。
	/// </summary>
	public class WfTaskDefine
	{
		private XmlElement element;

		public WfTaskDefine(XmlElement element)
		{
			this.element = element;
		}

		public string Id { get { return element.GetAttribute("ID"); } }

		/// <summary>StartTask、NormalTask、AuditTask、EndTask</summary>
		public string Type { get { return element.HasAttribute("Type") ? element.GetAttribute("Type") : null; } }

		public string Name { get { return Basic("Name"); } }
		public string DispatchType { get { return Basic("DispatchType"); } }
		public string ExecutorType { get { return Basic("ExecutorType"); } }
		public string Executor { get { return Basic("Executor"); } }
		public string IsAllowSelectUser { get { return Basic("IsAllowSelectUser"); } }

		/// <summary>流向：Item 的 Name、TaskId、Type、Condition（Result='T'）、TaskName</summary>
		public DataList OutgoingList { get { return List("Outgoing"); } }

		/// <summary>参数：Item 的 Key（流向的结果标志）、DefaultValue</summary>
		public DataList ParameterList { get { return List("Parameter"); } }

		/// <summary>流向条件引号中的结果标志，如 Result='T' 为 T</summary>
		public static string Flag(string condition)
		{
			string[] parts = (condition ?? "").Split('\'');
			// Example: "Result='T'" splits on quotes into "Result=", "T" and "", giving T. A
			// condition with no quote gives "".
			return parts.Length > 1 ? parts[1] : "";
		}

		private string Basic(string name)
		{
			// The // lets the Forms element sit at any depth below Setting.
			XmlNode node = element.SelectSingleNode("Setting//Forms/Form[@Name='BasicInfo']/" + name);
			return node == null ? null : node.InnerText;
		}

		private DataList List(string name)
		{
			XmlNode node = element.SelectSingleNode("Setting//List[@Name='" + name + "']");
			return node == null ? new DataList("<List Name=\"" + name + "\"></List>") : new DataList(node.OuterXml);
		}
	}
}
