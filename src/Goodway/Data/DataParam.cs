using System.Xml;

namespace Goodway.Data
{
	/// <summary>A named value, &lt;Param Name='..'&gt;value&lt;/Param&gt;; the value may be text or XML.</summary>
	public class DataParam : DataNode
	{
		public DataParam(string name, string value) : base("Param")
		{
			SetName(name);
			SetValue(value);
		}

		internal DataParam(XmlElement element) : base(element)
		{
		}

		public string GetValue()
		{
			return Element.InnerText;
		}

		public void SetValue(string value)
		{
			Element.InnerText = value ?? "";
		}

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
