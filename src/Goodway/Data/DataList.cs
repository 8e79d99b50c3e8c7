using System.Collections;
using System.Xml;

namespace Goodway.Data
{
	/// <summary>Rows as &lt;List Name='..'&gt;&lt;Item Col='value' .../&gt;...&lt;/List&gt;.</summary>
	public class DataList : DataNode
	{
		public DataList() : base("List")
		{
		}

		/// <summary>From XML text: a &lt;List&gt;, or any element whose &lt;Item&gt; children become the rows.</summary>
		public DataList(string xml) : base("List")
		{
			XmlElement source = Parse(xml);
			if (source.HasAttribute("Name")) SetName(source.GetAttribute("Name"));
			foreach (XmlNode item in source.SelectNodes("Item"))
				Element.AppendChild(Element.OwnerDocument.ImportNode(item, true));
		}

		internal DataList(XmlElement element) : base(element)
		{
		}

		/// <summary>The first item whose attribute has that value; null when none.</summary>
		public DataItem GetItem(string attr, string value)
		{
			foreach (XmlElement item in Element.SelectNodes("Item"))
				if (item.GetAttribute(attr) == value) return new DataRecord(item);
			return null;
		}

		public string GetValue(int index, string attr)
		{
			return GetItem(index).GetAttr(attr);
		}

		public void SetValue(int index, string attr, string value)
		{
			GetItem(index).SetAttr(attr, value);
		}

		/// <summary>Items matching the XPath, taken within this list ("//Item[..]" searches this list only).</summary>
		public ArrayList GetItems(string xpath)
		{
			ArrayList items = new ArrayList();
			foreach (XmlNode node in Element.SelectNodes(xpath.StartsWith("/") ? "." + xpath : xpath))
				if (node is XmlElement) items.Add(new DataRecord((XmlElement)node));
			return items;
		}

		public void Remove(int index)
		{
			Element.RemoveChild(GetItem(index).Element);
		}

		public DataItem AddItem()
		{
			return new DataRecord((XmlElement)Element.AppendChild(Element.OwnerDocument.CreateElement("Item")));
		}

		public DataItem AddItem(DataItem item)
		{
			return new DataRecord((XmlElement)Element.AppendChild(Element.OwnerDocument.ImportNode(item.Element, true)));
		}
	}
}
