/*
 * Builds an <Enum> element in its own document and appends <Item> children with Text and Value
 * attributes, storing null as "". AddItem(DataItem) appends a deep imported copy, and each
 * returned DataRecord wraps the appended element.
 */
using System.Xml;

namespace Goodway.Data
{
	/// <summary>Choices as &lt;Enum Name='..'&gt;&lt;Item Text='..' Value='..'/&gt;...&lt;/Enum&gt;.</summary>
	public class DataEnum : DataNode
	{
		public DataEnum() : base("Enum")
		{
		}

		public DataItem AddItem(string text, string value)
		{
			XmlElement item = (XmlElement)Element.AppendChild(Element.OwnerDocument.CreateElement("Item"));
			item.SetAttribute("Text", text ?? "");
			item.SetAttribute("Value", value ?? "");
			return new DataRecord(item);
		}

		public DataItem AddItem(DataItem item)
		{
			return new DataRecord((XmlElement)Element.AppendChild(Element.OwnerDocument.ImportNode(item.Element, true)));
		}

		/// <summary>The items as XML text.</summary>
		public string GetXmlValue()
		{
			return Element.InnerXml;
		}

		public void SetXmlValue(string xml)
		{
			SetInnerXml(Element, xml);
		}
	}
}
