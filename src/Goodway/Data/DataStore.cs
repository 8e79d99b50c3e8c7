using System.Xml;

namespace Goodway.Data
{
	/// <summary>
	/// The message pages exchange with their client:
	/// &lt;DataStore&gt;&lt;Param Name='X'&gt;value&lt;/Param&gt;&lt;Form Name=..&gt;..&lt;/Form&gt;&lt;List Name=..&gt;&lt;Item .../&gt;&lt;/List&gt;&lt;Enum Name=..&gt;..&lt;/Enum&gt;&lt;/DataStore&gt;.
	/// </summary>
	public class DataStore
	{
		private XmlElement root;

		public DataStore()
		{
			root = DataItem.NewElement("DataStore");
		}

		public DataStore(string xml)
		{
			root = DataItem.Parse(xml);
		}

		/// <summary>The value of the Param of that name; null when absent.</summary>
		public string this[string name]
		{
			get
			{
				XmlElement param = Find("Param", name);
				return param == null ? null : param.InnerText;
			}
			set
			{
				Add(new DataParam(name, value));
			}
		}

		/// <summary>The value of the Param of that name, or the default when absent or empty.</summary>
		public string this[string name, string defaultValue]
		{
			get
			{
				string value = this[name];
				return string.IsNullOrEmpty(value) ? defaultValue : value;
			}
		}

		/// <summary>Adds the node, replacing a node of the same kind and name; the node stays live in the store.</summary>
		public void Add(DataNode node)
		{
			XmlElement element = node.Element;
			if (element.OwnerDocument != root.OwnerDocument)
				element = (XmlElement)root.OwnerDocument.ImportNode(element, true);
			XmlElement old = Find(element.LocalName, element.GetAttribute("Name"));
			if (old == null) root.AppendChild(element);
			else if (old != element) root.ReplaceChild(element, old);
			node.Element = element;
		}

		public void Add(DataNode node, string name)
		{
			node.SetName(name);
			Add(node);
		}

		public DataForm Forms(string name)
		{
			XmlElement element = Find("Form", name);
			return element == null ? null : new DataForm(element);
		}

		public DataList Lists(string name)
		{
			XmlElement element = Find("List", name);
			return element == null ? null : new DataList(element);
		}

		public DataParam Params(string name)
		{
			XmlElement element = Find("Param", name);
			return element == null ? null : new DataParam(element);
		}

		public override string ToString()
		{
			return root.OuterXml;
		}

		private XmlElement Find(string tag, string name)
		{
			foreach (XmlNode child in root.ChildNodes)
			{
				XmlElement element = child as XmlElement;
				if (element != null && element.LocalName == tag && element.GetAttribute("Name") == name) return element;
			}
			return null;
		}
	}
}
