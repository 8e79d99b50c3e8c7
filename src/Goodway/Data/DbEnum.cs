namespace Goodway.Data
{
	/// <summary>Choice lists kept in table DbEnum (EnumKey, EnumText, EnumValue, OrderNo).</summary>
	public class DbEnum
	{
		public static DataEnum Get(DbAccess dbAccess, string key)
		{
			DataEnum enumer = new DataEnum();
			enumer.SetName(key);
			foreach (System.Data.DataRow row in dbAccess.QueryDataTable("SELECT EnumText, EnumValue FROM DbEnum WHERE EnumKey = :p0 ORDER BY OrderNo", key).Rows)
				enumer.AddItem(DbTool.Text(row[0]), DbTool.Text(row[1]));
			return enumer;
		}
	}
}
