/*
 * Checks the framework the pages rely on. DataStore and its parts build from XML text and
 * serialise back, QueryBuilder turns a template form and a filled query form into WHERE, ORDER BY
 * and paging text, and DbRecord, DbTable and DbAccess work against the WfDefine table through the
 * shared admin connection. The result helpers are checked for the DataStore replies and
 * DbException values they carry. The record test inserts its own row under a fresh id and deletes
 * it before it ends.
 */
using System;
using System.Data;
using Goodway.Data;
using Goodway.Public;
using Xunit;

namespace Site.Tests
{
	internal static class Db
	{
		/// <summary>
		/// One DbAccess shared by every test, built once from the configured admin connection
		/// string.
		/// </summary>
		internal static readonly DbAccess Admin = new DbAccess(Config.Get("System", "AdminCntString"));
	}

	/// <summary>The rules of the framework the pages rest on.</summary>
	public class FrameworkTests
	{
		[Fact]
		public void DataStoreTextFormHoldsNamedNodesOnce()
		{
			DataStore store = new DataStore("<DataStore><Param Name='Mode'></Param><Form Name='Basic'><Id>1</Id></Form></DataStore>");
			Assert.Null(store["Missing"]);
			// The second index argument is returned because the Mode param is present but empty.
			Assert.Equal("Single", store["Mode", "Single"]);
			Assert.Null(store.Forms("Other"));
			DataForm basic = store.Forms("Basic");
			// Name is not in the form's text, so SetValue appends it, and serialisation escapes
			// the "<" as "&lt;".
			basic.SetValue("Name", "a<b");
			store["Mode"] = "Multi";
			// The root here is Outgoing, yet once added as "Default" it serialises as a List named
			// Default.
			DataList list = new DataList("<Outgoing Name='Routes'><Item TaskId='T1'/><Item TaskId='T2'/></Outgoing>");
			store.Add(list, "Default");
			// Item index 1 is the T2 item, the only one that gains the Flag attribute.
			list.SetValue(1, "Flag", "T");
			DataList other = new DataList();
			other.AddItem().SetAttr("TaskId", "T1");
			store.Add(other, "Other");
			DataEnum result = new DataEnum();
			result.AddItem("同意", "T");
			// SetXmlValue replaces the enum's items with the given text, so this appends a second
			// item.
			result.SetXmlValue(result.GetXmlValue() + "<Item Text='不同意' Value='F'/>");
			store.Add(result, "Result");
			// Parts serialise in the order they were added, with double-quoted attributes and "
			// />" for empty elements.
			Assert.Equal("<DataStore><Param Name=\"Mode\">Multi</Param><Form Name=\"Basic\"><Id>1</Id><Name>a&lt;b</Name></Form>" +
				"<List Name=\"Default\"><Item TaskId=\"T1\" /><Item TaskId=\"T2\" Flag=\"T\" /></List><List Name=\"Other\"><Item TaskId=\"T1\" /></List>" +
				"<Enum Name=\"Result\"><Item Text=\"同意\" Value=\"T\" /><Item Text=\"不同意\" Value=\"F\" /></Enum></DataStore>", store.ToString());
			Assert.Single(store.Lists("Default").GetItems("//Item[@TaskId='T1']"));
			Assert.Null(store.Lists("Default").GetItem("TaskId", "T3"));
			// A missing attribute reads as "", not null.
			Assert.Equal("", store.Lists("Default").GetValue(0, "Flag"));
			DataParam xml = new DataParam("DefineXml", "");
			// The XML declaration is dropped on the way back out.
			xml.SetXmlValue("<?xml version=\"1.0\"?><Flow/>");
			Assert.Equal("<Flow />", xml.GetXmlValue());
		}

		[Fact]
		public void QueryBuilderBuildsWhereOrderAndPaging()
		{
			// Match marks how a field filters: LK gives LIKE, FR gives >= and TO the upper bound,
			// both on the InnerName column. System has no Match, so it filters by equality.
			DataForm template = new DataForm("<Form Name='Query' OrderBy='Name:Asc;' PageIndex='RCPP:15'><System></System><Name Match='LK'></Name><From Match='FR' InnerName='CreateTime'></From><To Match='TO' InnerName='CreateTime'></To></Form>");
			// A default form from the template has no values, so the only inputs are the
			// template's OrderBy and PageIndex.
			QueryBuilder empty = new QueryBuilder(template, QueryBuilder.GetDefaultForm(template));
			Assert.Equal("", empty.GetSimpleWhereString());
			Assert.Equal("Name Asc", empty.GetOrderByString());
			Assert.Equal("RCPP:15;CP:1;RC:0;PC:1;", empty.GetPageIndex().ToString());

			// The quote in System is doubled and Name is trimmed and wrapped in %. The empty To
			// adds no clause. The "x y" order entry is dropped, and CP:3 is merged with the
			// template's RCPP:15.
			DataForm query = new DataForm("<Form Name='Query' OrderBy='State:Desc;Id:Asc;x y:Asc;' PageIndex='CP:3'><System>O'A</System><Name> 请假 </Name><From>2026-01-01</From><To></To></Form>");
			QueryBuilder builder = new QueryBuilder(template, query);
			Assert.Equal("(System = 'O''A') AND (Name LIKE '%请假%') AND (CreateTime >= '2026-01-01')", builder.GetSimpleWhereString());
			Assert.Equal("State Desc, Id Asc", builder.GetOrderByString());
			PageIndex pageIndex = builder.GetPageIndex();
			Assert.Equal(15, pageIndex.RecordsPerPage);
			Assert.Equal(3, pageIndex.CurrentPage);
			// With 20 records at 15 per page there are 2 pages, so the current page of 3 is pulled
			// down to 2.
			pageIndex.RecordCount = 20;
			Assert.Equal("RCPP:15;CP:2;RC:20;PC:2;", pageIndex.ToString());
		}

		[Fact]
		public void DbRecordInsertsUpdatesAndDeletesTheRowOfItsId()
		{
			// "T" plus 12 hex digits of a new Guid keeps the test row from clashing with existing
			// ids.
			string id = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);
			DbRecord record = new DbRecord(Db.Admin, "WfDefine");
			record["Name"] = "O'Brien";
			record.Update(id);
			// Assigning to a column the table lacks throws at once.
			Assert.Throws<DbException>(() => record["NoSuchColumn"] = "x");

			// The bracketed list limits the columns loaded. LayoutDefine is outside it and reads
			// as null, while State is loaded and reads as "".
			DbRecord stored = new DbRecord(Db.Admin, "WfDefine(Id,Name,State)", id);
			Assert.Equal("O'Brien", stored["Name"]);
			Assert.Equal("", stored["State"]);
			Assert.Null(stored["LayoutDefine"]);
			DataForm form = new DataForm("<Form><Id>other</Id><State>Create</State><Unknown>x</Unknown></Form>");
			// SetData ignores Unknown without throwing. The later count by the original id shows
			// Id is not rewritten.
			stored.SetData(form);
			stored.Update();
			DataTable row = Db.Admin.QueryDataTable("SELECT *, 'name' AS Lit FROM WfDefine WHERE Id = :p0", id);
			Assert.Equal("Create", row.Rows[0]["State"]);
			// The column is found by position, so it relies on the table's column order.
			Assert.Equal("IsTmpl", row.Columns[8].ColumnName);
			Assert.Equal("name", row.Rows[0]["Lit"]);
			Assert.Equal(1, Db.Admin.QueryValue("SELECT COUNT(*) FROM WfDefine WHERE Id = :p0", id));

			new DbRecord(Db.Admin, "WfDefine", id).Delete();
			// Loading a missing id throws AppError with "table:id" as UserInfo.
			DbException missing = Assert.Throws<DbException>(() => new DbRecord(Db.Admin, "WfDefine", id));
			Assert.Equal(DbResult.AppError, missing.Result);
			Assert.Equal("WfDefine:" + id, missing.UserInfo);
			// DeleteRecord reports a missing row through its return value rather than by throwing.
			Assert.Equal(DbResult.AppError, new DbTable(Db.Admin, "WfDefine").DeleteRecord(id));
			Assert.Equal(DbResult.AppError, Assert.Throws<DbException>(() => Db.Admin.ExecSql("SELECT * FROM NoSuchTable")).Result);
		}

		[Fact]
		public void ResultRepliesCarryCodeMessageAndUserInfo()
		{
			Assert.Equal(DbResult.Success, DbResult.NoError);
			Assert.Equal(DbResult.SUCCESS, DbResult.Succeed);
			Assert.Equal("<DataStore><Param Name=\"DbResult\">0</Param></DataStore>", DbTool.GetResultDs(0).ToString());
			Assert.Equal("<DataStore><Param Name=\"DbResult\" Msg=\"m\" UserInfo=\"Name:x\">2</Param></DataStore>", DbTool.GetResultDs(DbResult.AppError, "m", "Name:x").ToString());
			Assert.Equal("", new DbException(DbResult.AppError, "m").UserInfo.ToString());
		}
	}
}
