/*
 * Image control whose row constructor reads align, alt, border, height, src and width after the
 * HtmlControl columns. Border is the only numeric field and the only one read with an extra 0
 * argument.
 */
using System.Data;

namespace Kingdee.ERP.HRMS.Form
{
    public class HtmlImage : HtmlControl
    {
        public string Align;
        public string Alt;
        public int Border;
        public string Height;
        public string Src;
        public string Width;
        public HtmlImage()
        {
        }
        public HtmlImage(DataRow dataRow)
            : base(dataRow)
        {
            DoInit(dataRow);
        }
		
		private void DoInit(DataRow dataRow)
		{
			Data.DbUtils.GetValue(dataRow, ("Align"), out Align);
			Data.DbUtils.GetValue(dataRow, ("Alt"), out Alt);
			Data.DbUtils.GetValue(dataRow, ("Border"), out Border, 0);
			Data.DbUtils.GetValue(dataRow, ("Height"), out Height);
			Data.DbUtils.GetValue(dataRow, ("Src"), out Src);
			Data.DbUtils.GetValue(dataRow, ("Width"), out Width);
		}
    }
}
