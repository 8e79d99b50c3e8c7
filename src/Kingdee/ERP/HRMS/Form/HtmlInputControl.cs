/*
 * Abstract base for input controls; its row constructor reads InputType, InputValue and InputName
 * after the HtmlControl columns. InputName becomes the name attribute in the checkbox's GetNode.
 */
using System.Data;

namespace Kingdee.ERP.HRMS.Form
{
    public abstract class HtmlInputControl : HtmlControl
    {
        public string InputType;
        public string InputValue;
        public string InputName;
        public HtmlInputControl()
        {
        }
        public HtmlInputControl(DataRow dataRow)
            : base(dataRow)
        {
            DoInit(dataRow);
        }
		
		
		private void DoInit(DataRow dataRow)
		{
			Data.DbUtils.GetValue(dataRow, ("InputType"), out InputType);
			Data.DbUtils.GetValue(dataRow, ("InputValue"), out InputValue);
			Data.DbUtils.GetValue(dataRow, ("InputName"), out InputName);
		}
    }
}
