using System.Data;
using Goodway.Public;

namespace Goodway.Data
{
	/// <summary>
	/// New ids by key, from table IdFactory (IdKey, Prefix, CurrentValue, IdLength) of the admin database:
	/// the prefix and the next number, zero-padded to IdLength characters (e.g. "WFD00001").
	/// </summary>
	public class IdFactory
	{
		public static string Get(string key)
		{
			DbAccess dbAccess = new DbAccess(Config.Get("System", "AdminCntString"));
			DataTable table = dbAccess.QueryDataTable("UPDATE IdFactory SET CurrentValue = CurrentValue + 1 WHERE IdKey = :p0 RETURNING Prefix, CurrentValue, IdLength", key);
			if (table.Rows.Count == 0) throw new DbException(DbResult.AppError, "编号规则不存在！", key);
			string prefix = table.Rows[0][0].ToString();
			return prefix + table.Rows[0][1].ToString().PadLeft((int)table.Rows[0][2] - prefix.Length, '0');
		}
	}
}
