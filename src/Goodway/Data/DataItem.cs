using System.Text.RegularExpressions;
using System.Xml;

namespace Goodway.Data
{
	/// <summary>One XML element of the data model; its attributes are its values.</summary>
	public class DataItem
	{
		private XmlElement element;

		public DataItem(XmlElement element)
		{
			this.element = element;
		}

		/// <summary>The element this item reads and writes.</summary>
		public XmlElement Element
		{
			get { return element; }
			set { element = value; }
		}

		/// <summary>The attribute's value, "" when it is absent.</summary>
		public string GetAttr(string name)
		{
			return element.GetAttribute(name);
		}

		public void SetAttr(string name, string value)
		{
			element.SetAttribute(name, value ?? "");
		}

		internal static XmlElement NewElement(string tag)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement(tag));
			return doc.DocumentElement;
		}

		internal static XmlElement Parse(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		/// <summary>Sets the element's content from XML text (an XML declaration is dropped).</summary>
		internal static void SetInnerXml(XmlElement element, string xml)
		{
			element.InnerXml = Regex.Replace(xml ?? "", @"^\s*<\?xml[^>]*\?>", "");
		}
	}

	/// <summary>A row (an &lt;Item&gt;) of a list.</summary>
	public class DataRecord : DataItem
	{
		public DataRecord(XmlElement element) : base(element)
		{
		}
	}

	/// <summary>
	/// A named node of a DataStore: &lt;Form&gt;, &lt;List&gt;, &lt;Enum&gt; or &lt;Param&gt; with a Name attribute,
	/// holding &lt;Item&gt; children.
	/// </summary>
	public class DataNode : DataItem
	{
		protected DataNode(string tag) : base(NewElement(tag))
		{
		}

		protected DataNode(XmlElement element) : base(element)
		{
		}

		public void SetName(string name)
		{
			SetAttr("Name", name);
		}

		public string GetName()
		{
			return GetAttr("Name");
		}

		public int GetItemCount()
		{
			return Element.SelectNodes("Item").Count;
		}

		public DataItem GetItem(int index)
		{
			return new DataRecord((XmlElement)Element.SelectNodes("Item")[index]);
		}
	}
}
