/*
 * Reads and writes the fields of a Form element, which are child elements holding text; SetValue
 * appends any field that is missing.
 */
using System.Xml;

namespace Goodway.Data
{
	/// <summary>A record as a form: &lt;Form Name='..'&gt;&lt;Field&gt;value&lt;/Field&gt;...&lt;/Form&gt;.</summary>
	public class DataForm : DataNode
	{
		public DataForm() : base("Form")
		{
		}

		public DataForm(string xml) : base(Parse(xml))
		{
		}

		internal DataForm(XmlElement element) : base(element)
		{
		}

		/// <summary>The field's text; null when the form has no such field.</summary>
		public string GetValue(string name)
		{
			XmlElement field = Field(name);
			return field == null ? null : field.InnerText;
		}

		public void SetValue(string name, string value)
		{
			XmlElement field = Field(name);
			if (field == null) field = (XmlElement)Element.AppendChild(Element.OwnerDocument.CreateElement(name));
			// Null is written as empty text, so GetValue then returns "" and not null.
			field.InnerText = value ?? "";
		}

		internal XmlElement Field(string name)
		{
			// The first element child with that name wins; text and comment nodes are skipped.
			foreach (XmlNode child in Element.ChildNodes)
				if (child is XmlElement && child.LocalName == name) return (XmlElement)child;
			return null;
		}
	}
}
