/*
 * Represents a data-reference form item. After the base constructor reads the row, DoInit loads
 * the reference type code and description from Frm_ReferenceItems by Id. GetNode writes the item
 * as a REFERENCEITEM element carrying its stored attributes.
 */
using System.Xml;
using System.Data;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示数据引用控件。
	public class ReferenceItem : FormItem
	{
		// 
		// 摘要:
		// 	 数据引用类型。
		public ReferenceType ReferenceType;

		// 
		// 摘要:
		// 	 数据引用描述。
		public string ReferenceDescription;

		/// <summary>
		/// This fixed element name is used by GetNode in place of a tag name.
		/// </summary>
		public const string ElementName = "REFERENCEITEM";

		public ReferenceItem(DataRow dataRow) : base(dataRow)
		{
			DoInit();
		}

		private void DoInit()
		{
			string sql =
				@"
					SELECT * 
						FROM Frm_ReferenceItems 
							WHERE Id = ?
				";
			DataTable table;
			DbUtils.RunSelectCommand(sql, Isolation.ReadCommitted, out table, DbUtils.MakeGuidInParam("Id", Id));

			if (table.Rows.Count == 0)
				return;

			int referenceTypeId;
			// The integer code is cast directly to ReferenceType later. C# keeps any code, even
			// one with no named member.
			DbUtils.GetValue(table.Rows[0], "ReferenceType", out referenceTypeId);
			// The column is named ReferenceDesc, not ReferenceDescription.
			DbUtils.GetValue(table.Rows[0], "ReferenceDesc", out ReferenceDescription);

			ReferenceType = (ReferenceType)referenceTypeId;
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
			// Unlike the radio-button item, no name attribute is added after the stored ones.
			XmlElement element = xmlDoc.CreateElement(ElementName);

			foreach (FormItemAttribute att in Attributes)
			{
				element.SetAttribute(att.Name, att.Value);
			}

			return element;
		}

		public void CheckReferenceDescription()
		{
			switch (ReferenceType)
			{
				case ReferenceType.FormDataReferance:
					break;
				case ReferenceType.FlowInstanceInfoReference:
					break;
				case ReferenceType.InitiatorInfoReference:
					break;
			}
		}
	}
}
