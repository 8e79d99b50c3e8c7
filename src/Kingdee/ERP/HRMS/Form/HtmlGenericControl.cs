/*
 * Declares its own InnerHtml, which hides the inherited one; both constructors read the same
 * column, so both fields are set. Its GetNode copies the stored attributes but does not add the
 * name attribute that the base version sets.
 */
using System.Data;
using System.Xml;

namespace Kingdee.ERP.HRMS.Form
{
    #region HtmlGenericControl
    public class HtmlGenericControl : HtmlContainerControl
    {
        public string InnerHtml;
        public HtmlGenericControl()
        {
        }

        public HtmlGenericControl(DataRow dataRow)
            : base(dataRow)
        {
            DoInit(dataRow);
        }

        private void DoInit(DataRow dataRow)
        {
            Data.DbUtils.GetValue(dataRow, ("InnerHtml"), out InnerHtml);
        }
        public override XmlNode GetNode(XmlDocument xmlDoc)
        {
            XmlElement xmlElm = xmlDoc.CreateElement(TagName);
            foreach (FormItemAttribute attr in this.Attributes)
            {
                xmlElm.SetAttribute(attr.Name, attr.Value);
            }
            return xmlElm;
        }


    }
    #endregion
}
