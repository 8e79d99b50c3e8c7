/*
 * Abstract base for controls that hold inner markup. Its row constructor reads the InnerHtml
 * column after the HtmlControl and FormItem columns have been read.
 */
using System.Data;

namespace Kingdee.ERP.HRMS.Form
{
    public abstract class HtmlContainerControl : HtmlControl
    {
        public string InnerHtml;
        public HtmlContainerControl()
        {
        }
        public HtmlContainerControl(DataRow dataRow)
            : base(dataRow)
        {
            DoInit(dataRow);
        }

        private void DoInit(DataRow dataRow)
        {
            Data.DbUtils.GetValue(dataRow, ("InnerHtml"), out InnerHtml);
        }
    }
}
