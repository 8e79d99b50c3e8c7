/*
 * Builds a file-input markup item in two steps. The base constructor takes the supplied row, then
 * DoInit queries Frm_HtmlInputFiles by Id to fill MaxLength, ControlSize and Accept.
 */
using System.Data;
using System.EnterpriseServices;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Common.Basis;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     表示标记。
	public class HtmlInputFile : HtmlInputControl
	{
		public int MaxLength;
		public int ControlSize;
		public string Accept;

		public HtmlInputFile()
		{
		}

		public HtmlInputFile(DataRow dataRow) : base(dataRow)
		{
			DoInit();
		}

		private void DoInit()
		{
			string sql =
				@"
					SELECT * 
						FROM Frm_HtmlInputFiles 
							WHERE Id = ?
				";
			DataTable table;
			// Id comes from the base class, whose constructor runs before this query.
			DbUtils.RunSelectCommand(sql, Isolation.ReadCommitted, out table, DbUtils.MakeGuidInParam("Id", Id));

			// Without a detail row, the integers stay 0 and Accept stays null.
			if (table.Rows.Count == 0)
				return;

			DbUtils.GetValue(table.Rows[0], "MaxLength", out MaxLength, 0);
			DbUtils.GetValue(table.Rows[0], "ControlSize", out ControlSize, 0);
			DbUtils.GetValue(table.Rows[0], "Accept", out Accept);
		}
	}
}
