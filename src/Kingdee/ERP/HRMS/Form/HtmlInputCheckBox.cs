/*
 * Checkbox control whose row constructor reads Checked, passing false as an extra argument, after
 * the input-control columns. Its GetNode sets name from InputName rather than Name, and this
 * overrides any stored name attribute.
 */
using System.Data;
using System.Xml;

namespace Kingdee.ERP.HRMS.Form
{
    public class HtmlInputCheckBox : HtmlInputControl
    {
        public bool Checked;
        public HtmlInputCheckBox()
        {
        }
        public HtmlInputCheckBox(DataRow dataRow) : base(dataRow)
        {
            DoInit(dataRow);
        }
		
		private void DoInit(DataRow dataRow)
		{
			Data.DbUtils.GetValue(dataRow, ("Checked"), out Checked, false);
		}
		
		public override XmlNode GetNode(XmlDocument xmlDoc)
		{
			XmlElement xmlElm = xmlDoc.CreateElement(TagName);
            foreach (FormItemAttribute attr in this.Attributes)
            {
                xmlElm.SetAttribute(attr.Name, attr.Value);
            }
            xmlElm.SetAttribute("name", InputName);
			return xmlElm;
		}
		

    }
}
