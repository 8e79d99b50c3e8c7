using System;
using System.Data;

namespace Goodway.Data
{
	/// <summary>Rows of a table ("WfDefine" or "WfDefine(Id,Name)") under a where clause and an order.</summary>
	public class DbTable
	{
		private DbAccess dbAccess;
		private string table;
		private string columns;
		private string orderBy;
		private string where;
		private DataTable fetched;

		public DbTable(DbAccess dbAccess, string table) : this(dbAccess, table, "", "")
		{
		}

		public DbTable(DbAccess dbAccess, string table, string orderBy, string where)
		{
			this.dbAccess = dbAccess;
			Split(table, out this.table, out columns);
			this.orderBy = orderBy ?? "";
			this.where = where ?? "";
		}

		public DataList SelectDataList()
		{
			return DbTool.DataTableToDataList(dbAccess.QueryDataTable(Sql()));
		}

		/// <summary>One page of the rows: the page index gets the row and page counts, its page is kept in range.</summary>
		public DataList SelectDataList(PageIndex pageIndex)
		{
			string whereClause = where.Trim() == "" ? "" : " WHERE " + where;
			pageIndex.RecordCount = Convert.ToInt32(dbAccess.QueryValue("SELECT COUNT(*) FROM " + table + whereClause));
			return DbTool.DataTableToDataList(dbAccess.QueryDataTable(Sql() + " LIMIT " + pageIndex.RecordsPerPage + " OFFSET " + (pageIndex.CurrentPage - 1) * pageIndex.RecordsPerPage));
		}

		public void FetchList()
		{
			fetched = dbAccess.QueryDataTable(Sql());
		}

		public DataList ToDataList(string name)
		{
			DataList list = DbTool.DataTableToDataList(fetched);
			list.SetName(name);
			return list;
		}

		public DbResult DeleteRecord(string id)
		{
			return dbAccess.ExecSql("DELETE FROM " + table + " WHERE Id = :p0", id) > 0 ? DbResult.NoError : DbResult.AppError;
		}

		private string Sql()
		{
			return "SELECT " + columns + " FROM " + table + (where.Trim() == "" ? "" : " WHERE " + where) + (orderBy.Trim() == "" ? "" : " ORDER BY " + orderBy);
		}

		/// <summary>"Table(a,b)" into "Table" and "a,b"; "Table" alone into "Table" and "*".</summary>
		internal static void Split(string spec, out string table, out string columns)
		{
			int open = spec.IndexOf('(');
			table = open < 0 ? spec.Trim() : spec.Substring(0, open).Trim();
			columns = open < 0 ? "*" : spec.Substring(open + 1, spec.LastIndexOf(')') - open - 1);
		}
	}
}
