/*
 * Exercises the flow-definition pages end to end: it posts DataStore XML to them through the
 * shared SiteFixture, then checks the DataStore replies and rows read straight from the admin
 * database through DbRecord and Db.Admin. Most tests start by creating a fresh definition with
 * AddNew, which fails the test unless the reply has DbResult 0 and a FlowId. Later requests for
 * that flow are built by Call. Tests that pass a new CookieContainer to site.Send carry no cookies
 * and play a client that has not signed in. Replies are compared as text, often as whole
 * serialized DataStores, so quoting and element order matter.
 */
using System;
using System.Net;
using Goodway.Data;
using Xunit;

namespace Site.Tests
{
	/// <summary>The jobs of the flow-definition pages, as their client calls them.</summary>
	public class SiteTests : IClassFixture<SiteFixture>
	{
		/// <summary>
		/// xUnit gives every test of this class the same SiteFixture instance, so anything the
		/// fixture keeps, such as its cookies and ContentType, carries over between tests.
		/// </summary>
		private readonly SiteFixture site;

		public SiteTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// Creates a definition through WfList's addnew action and returns the new FlowId. The
		/// Equal on DbResult stops the calling test at once if creation is refused. The name is
		/// spliced into the XML as it is, so it must hold no markup characters.
		/// </summary>
		private string AddNew(string name)
		{
			DataStore reply = site.Post("customformflowdefine/WfList.aspx", "<DataStore><Param Name='Action'>addnew</Param><Param Name='FlowName'>" + name + "</Param></DataStore>");
			Assert.Equal("0", reply["DbResult"]);
			return reply["FlowId"];
		}

		/// <summary>
		/// Builds the request most actions need: an Action param and a FlowId param. An empty
		/// flowId gives an empty FlowId param, as the last test sends.
		/// </summary>
		private static string Call(string action, string flowId)
		{
			return "<DataStore><Param Name='Action'>" + action + "</Param><Param Name='FlowId'>" + flowId + "</Param></DataStore>";
		}

		[Fact]
		public void WfListAddsAFlowThatItsOwnListShows()
		{
			// The GUID suffix makes the name unique, so the query below can match only this
			// definition even when earlier runs left others behind.
			string name = "列表" + Guid.NewGuid().ToString("N");
			string flowId = AddNew(name);
			// New ids are WFD followed by exactly five digits, for example WFD00012.
			Assert.Matches("^WFD\\d{5}$", flowId);
			// The query drops the name's first two characters and filters by the GUID text alone.
			// Finding exactly this flow shows that the Name filter matches part of a name, not
			// only the whole.
			DataStore reply = site.Post("customformflowdefine/WfList.aspx", "<DataStore><Param Name='Action'>query</Param><Form Name='Query'><Name>" + name.Substring(2) + "</Name></Form></DataStore>");
			DataList list = reply.Lists("Default");
			Assert.Equal(1, list.GetItemCount());
			Assert.Equal(flowId, list.GetValue(0, "Id"));
			// A new definition starts in state Create. The same reply also carries the System
			// enum, checked here as serialized text.
			Assert.Equal("Create", list.GetValue(0, "State"));
			Assert.Contains("<Enum Name=\"System\"><Item Text=\"办公\" Value=\"Office\" />", reply.ToString());
		}

		[Fact]
		public void WfListPublishesPausesAndDeletesOnlyWhatIsNotPublished()
		{
			string flowId = AddNew("发布测试");
			// Saving a layout first gives the definition a DefineXml; publish is then expected to
			// copy it into LogicDefine.
			site.Post("customformflowdefine/WfLayout.aspx", "<DataStore><Param Name='Action'>save</Param><Param Name='FlowId'>" + flowId + "</Param><Param Name='DefineXml'><FlowDrawDefine /></Param></DataStore>");
			Assert.Equal("0", site.Post("customformflowdefine/WfList.aspx", Call("publish", flowId))["DbResult"]);
			DbRecord record = new DbRecord(Db.Admin, "WfDefine", flowId);
			Assert.Equal("Publish", record["State"]);
			Assert.Equal("<FlowDrawDefine />", record["LogicDefine"]);

			// Deleting a published definition is refused with DbResult 2, and the reply names it
			// as Name:…
			DataStore refused = site.Post("customformflowdefine/WfList.aspx", Call("delete", flowId));
			Assert.Equal("2", refused["DbResult"]);
			Assert.Contains("Name:发布测试", refused.ToString());

			// After pause the state is Pause, and the same delete then succeeds and the row is
			// gone.
			site.Post("customformflowdefine/WfList.aspx", Call("pause", flowId));
			Assert.Equal("Pause", new DbRecord(Db.Admin, "WfDefine", flowId)["State"]);
			Assert.Equal("0", site.Post("customformflowdefine/WfList.aspx", Call("delete", flowId))["DbResult"]);
			Assert.False(Db.Admin.CheckIsExist("SELECT Id FROM WfDefine WHERE Id = :p0", flowId));
		}

		[Fact]
		public void WfBasicSavesTheFormThatBothCopiesShow()
		{
			string flowId = AddNew("基本信息");
			// WfBasic is reached at two paths, and a save through one must show through the other.
			// The second save sends only Description, yet FlowKey stays Leave, so a save changes
			// only the fields its form carries.
			DataStore saved = site.Post("WfBasic.aspx", "<DataStore><Param Name='Action'>save</Param><Form Name='Basic'><Id>" + flowId + "</Id><FlowKey>Leave</FlowKey><Grade></Grade></Form></DataStore>");
			Assert.Equal("0", saved["DbResult"]);
			site.Post("customformflowdefine/WfBasic.aspx", "<DataStore><Param Name='Action'>save</Param><Form Name='Basic'><Id>" + flowId + "</Id><Description>请假</Description></Form></DataStore>");
			DataForm basic = site.Post("customformflowdefine/WfBasic.aspx", Call("query", flowId)).Forms("Basic");
			Assert.Equal("Leave", basic.GetValue("FlowKey"));
			Assert.Equal("请假", basic.GetValue("Description"));
			// Name was set by AddNew and never posted to WfBasic, so it survives both saves.
			Assert.Equal("基本信息", site.Post("WfBasic.aspx", Call("query", flowId)).Forms("Basic").GetValue("Name"));
		}

		[Fact]
		public void LayoutSavedByWfLayoutIsReadByWfFlowChart()
		{
			string flowId = AddNew("布局");
			// A new definition has no layout yet, so DefineXml reads as empty text.
			Assert.Equal("", site.Post("WfFlowChart.aspx", Call("query", flowId)).Params("DefineXml").GetXmlValue());
			site.Post("customformflowdefine/WfLayout.aspx", "<DataStore><Param Name='Action'>save</Param><Param Name='FlowId'>" + flowId + "</Param><Param Name='DefineXml'><FlowDrawDefine><Elements><Element ID='TD00001' Type='StartTask' /></Elements></FlowDrawDefine></Param></DataStore>");
			DataStore chart = site.Post("WfFlowChart.aspx", Call("query", flowId));
			Assert.Equal(flowId, chart["FlowId"]);
			// The layout comes back reserialized: the single quotes sent in the request return as
			// double quotes.
			Assert.Equal("<FlowDrawDefine><Elements><Element ID=\"TD00001\" Type=\"StartTask\" /></Elements></FlowDrawDefine>", chart.Params("DefineXml").GetXmlValue());
			Assert.Equal("布局", chart.Forms("Basic").GetValue("Name"));
			// WfLayout's query reply must be the same text as WfFlowChart's.
			Assert.Equal(chart.ToString(), site.Post("customformflowdefine/WfLayout.aspx", Call("query", flowId)).ToString());
		}

		[Fact]
		public void WfSelectPagesWithoutSignInAndShowsTheModeInThePage()
		{
			// Three definitions share an 8-character tag, which scopes the query to them alone.
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			for (int i = 0; i < 3; i++) AddNew("选择" + tag + i);
			// The reply keeps the requested RCPP:2;CP:2 and appends RC:3;PC:2. Page 2 holds a
			// single item, the definition suffixed 0.
			DataStore page2 = new DataStore(site.Send("customformflowdefine/WfSelect.aspx", "<DataStore><Form Name='Query' PageIndex='RCPP:2;CP:2'><Name>" + tag + "</Name></Form></DataStore>", new CookieContainer()));
			Assert.Equal("RCPP:2;CP:2;RC:3;PC:2;", page2.Forms("Query").GetAttr("PageIndex"));
			Assert.Equal(1, page2.Lists("Default").GetItemCount());
			Assert.Equal("选择" + tag + "0", page2.Lists("Default").GetValue(0, "Name"));
			// A request with a null body, no cookies and Mode=Multi in the query string must
			// render the mode into the page as value="Multi".
			Assert.Contains("value=\"Multi\"", site.Send("customformflowdefine/WfSelect.aspx?Mode=Multi", null, new CookieContainer()));
		}

		[Fact]
		public void WfTaskSettingNamesRolesOrUsers()
		{
			// Action T and action F each turn a comma-separated Ids param into comma-joined names,
			// two ids in and two names out. The first id for T is a dotted pair.
			Assert.Equal("系统管理员,技术部", site.Post("customformflowdefine/WfTaskSetting.aspx", "<DataStore><Param Name='Action'>T</Param><Param Name='Ids'>PTE00002.PRO00001,PRO00002</Param></DataStore>")["Names"]);
			Assert.Equal("admin,zhangsan", site.Post("customformflowdefine/WfTaskSetting.aspx", "<DataStore><Param Name='Action'>F</Param><Param Name='Ids'>USR00001,USR00002</Param></DataStore>")["Names"]);
		}

		[Fact]
		public void PagesRenderTheirResponseDs()
		{
			// Rendered pages embed their reply DataStore in an xml element with id ResponseDs.
			// ContentType is read straight after each Send because the next Send is expected to
			// change it.
			string page = site.Send("businessframe/PrjChooseRole.aspx", null, site.Cookies);
			Assert.Equal("text/html; charset=utf-8", site.ContentType);
			// A static image under images/ must be served as image/png; the path is sent
			// percent-encoded.
			site.Send("images/audit/%E5%A1%AB%E5%86%99%E7%94%B3%E8%AF%B7_1.png", null, site.Cookies);
			Assert.Equal("image/png", site.ContentType);
			Assert.Contains("<xml id=\"ResponseDs\"><DataStore><List Name=\"Default\" /><Enum Name=\"Type\"><Item Text=\"部门\" Value=\"PTE00001\" />", page);
			Assert.Contains("<Item Text=\"负责人\" Value=\"NodeRole\" /></Enum>", page);
			Assert.Contains("<title>流向设置</title>", site.Send("customformflowdefine/WfRouteSetting.aspx", null, site.Cookies));
		}

		[Fact]
		public void ErrorsAndMissingSignInReplyWithAResult()
		{
			// An unknown id yields only a DbResult of 2 with a message and UserInfo of table:id.
			DataStore missing = site.Post("WfFlowChart.aspx", Call("query", "NOSUCHID"));
			Assert.Equal("<DataStore><Param Name=\"DbResult\" Msg=\"记录不存在！\" UserInfo=\"WfDefine:NOSUCHID\">2</Param></DataStore>", missing.ToString());
			// Without sign-in cookies the list query still answers with a DataStore, carrying
			// DbResult 2.
			DataStore anonymous = new DataStore(site.Send("customformflowdefine/WfList.aspx", Call("query", ""), new CookieContainer()));
			Assert.Equal("2", anonymous["DbResult"]);
		}
	}
}
