using System;
using System.Xml;

namespace Kingdee.ERP.HRMS.Xml
{
	/// <summary>
	/// Readers of definition XML. A value is the text of a child element of that name or, when
	/// there is none, the value of an attribute of that name; null when neither exists.
	/// </summary>
	public static class XmlUtils
	{
		public static string GetString(XmlNode node, string name)
		{
			return Find(node, name, StringComparison.Ordinal);
		}

		public static void GetValue(XmlNode node, string name, out string value)
		{
			value = Find(node, name, StringComparison.Ordinal);
		}

		public static void GetValue(XmlNode node, string name, out int value)
		{
			value = GetInt32(node, name);
		}

		public static void GetValue(XmlNode node, string name, out Guid value)
		{
			value = GetGuid(node, name);
		}

		public static void GetValueIgnoreCase(XmlNode node, string name, out string value)
		{
			value = Find(node, name, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>0 when absent or empty.</summary>
		public static int GetInt32(XmlNode node, string name)
		{
			string s = GetString(node, name);
			return string.IsNullOrEmpty(s) || s.Trim().Length == 0 ? 0 : int.Parse(s.Trim());
		}

		/// <summary>Guid.Empty when absent or empty.</summary>
		public static Guid GetGuid(XmlNode node, string name)
		{
			string s = GetString(node, name);
			return s == null || s.Trim().Length == 0 ? Guid.Empty : new Guid(s.Trim());
		}

		public static bool GetBoolean(XmlNode node, string name)
		{
			return GetBoolean(node, name, false);
		}

		public static bool GetBoolean(XmlNode node, string name, bool defaultValue)
		{
			string s = GetString(node, name);
			return s == null || s.Trim().Length == 0 ? defaultValue : TransBool(s);
		}

		/// <summary>The attribute's value, matched without regard to case; null when absent.</summary>
		public static string GetAttributeIgnoreCase(XmlNode node, string name)
		{
			if (node.Attributes == null)
				return null;
			foreach (XmlAttribute a in node.Attributes)
			{
				if (string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))
					return a.Value;
			}
			return null;
		}

		public static void GetAttributeIgnoreCase(XmlNode node, string name, out string value)
		{
			value = GetAttributeIgnoreCase(node, name);
		}

		/// <summary>
		/// "false", "0", "no" and "off" are false; any other text, such as an HTML flag written as
		/// checked="checked", is true.
		/// </summary>
		public static bool TransBool(string value)
		{
			string s = value.Trim().ToLower();
			return s != "false" && s != "0" && s != "no" && s != "off";
		}

		private static string Find(XmlNode node, string name, StringComparison comparison)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.NodeType == XmlNodeType.Element && string.Equals(child.Name, name, comparison))
					return child.InnerText;
			}
			if (node.Attributes != null)
			{
				foreach (XmlAttribute a in node.Attributes)
				{
					if (string.Equals(a.Name, name, comparison))
						return a.Value;
				}
			}
			return null;
		}
	}
}
