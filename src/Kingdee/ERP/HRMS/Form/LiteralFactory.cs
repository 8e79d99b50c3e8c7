/*
 * Loads one literal by Id by joining its form-item row with its text row and building a Literal
 * from the result. Returns null when either row is missing.
 */
using System;
using System.Data;
using Kingdee.ERP.HRMS.Common.Basis;
using Kingdee.ERP.HRMS.Data;

namespace Kingdee.ERP.HRMS.Form
{
	//
	// 摘要:
	//     包含操作文本资源的方法的基类。
	public class LiteralFactory
	{
		public LiteralFactory()
		{
		}

		public static Literal GetLiteral(Guid literalId)
		{
			string sql =
				@"
					SELECT A.*, B.Text
						FROM Frm_FormItems A, Frm_Literals B
							WHERE A.Id = B.Id
								AND A.Id = ?
				";
			DbInfo db = new DbInfo();
			DataTable table;
			db.RunSelectCommand(sql, out table, DbUtils.MakeGuidInParam("Id", literalId));

			if (table.Rows.Count == 0)
				return null;

			// The joined row goes to the one-argument constructor, whose DoInit queries
			// Frm_Literals again for the text when no form is set.
			return new Literal(table.Rows[0]);
		}
	}
}
