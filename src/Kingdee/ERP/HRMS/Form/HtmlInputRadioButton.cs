/*
 * Represents a radio-button markup item that reads Checked and InputValue straight from the row it
 * is built from. It serialises itself as an XML element carrying every stored attribute plus a
 * name.
 */
using System.Xml;
using System.Data;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示单选按钮标记。
	public class HtmlInputRadioButton : HtmlInputControl
	{
		// 
		// 摘要:
		// 	 设置是否按钮被选中。
		public bool Checked;
		// 
		// 摘要:
		// 	 设置标记。
		public string InputValue;

		public HtmlInputRadioButton()
		{
		}

		public HtmlInputRadioButton(DataRow dataRow) : base(dataRow)
		{
			DoInit(dataRow);
		}

		private void DoInit(DataRow dataRow)
		{
			DbUtils.GetValue(dataRow, "Checked", out Checked, false);
			DbUtils.GetValue(dataRow, "InputValue", out InputValue);
		}

		//
		// 摘要:
		//     将表示节点转换为xml代码。
		//
		// 参数:
		//   xmlDoc:
		//     Xml文档。
		//
		// 返回结果:
		//     转换后的xml节点。
		public override XmlNode GetNode(XmlDocument xmlDoc)
		{
			// The element name comes from TagName. Attributes are copied in collection order, and
			// a later SetAttribute with the same name overwrites an earlier one.
			XmlElement element = xmlDoc.CreateElement(TagName);

			foreach (FormItemAttribute att in Attributes)
			{
				element.SetAttribute(att.Name, att.Value);
			}

			// This is set after the loop, so InputName replaces any stored attribute that is also
			// called name.
			element.SetAttribute("name", InputName);

			return element;
		}

	}
}
