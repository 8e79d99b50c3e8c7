/*
 * Tests the XML workflow engine against live Oracle tables through DBHelper. Each test seeds a bag
 * row, its consumer row and any action results with the helpers at the bottom. It then calls the
 * parser or the static Workflow methods and reads back the bag columns, the consumer state and the
 * history rows. The parser takes a file path, so parse writes the XML to a temporary file first.
 * newBag clears every row an earlier run left for its id, and the consumer for bag N is always
 * "C"+N, so tests can be re-run against the same database.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using oracle.client;
using workflow;
using Xunit;

namespace Engine.Tests
{
	/// <summary>
	/// Jobs A1-A7 of the XML workflow engine and the rules they rest on, on the database of db/workflow/.
	/// Each test works on its own bag id.
	/// </summary>
	public class EngineTests
	{
		/// <summary>
		/// Steps are listed s1, s2, s3, s5, s4, with s5 placed before the end step so the test of
		/// step order can show that document order is kept. s1 and s5 carry delegate bindings
		/// written in the two class forms, "Hooks,Hooks.Archive" and "Hooks.Archive". The "plain"
		/// binding has type none.
		/// </summary>
		const String Flow = @"<workflow id='wf-test' name='Test flow' readname='tests' hascontract='true'>
  <codebase path='Hooks'/>
  <bindings>
    <binding name='hook' type='runner' class='Hooks.Archive'/>
    <binding name='plain' type='none'/>
  </bindings>
  <step id='s1' name='Register' type='start' yes='s2'>
    <bindings><binding name='delegate' type='auto' class='Hooks,Hooks.Archive'/></bindings>
  </step>
  <step id='s2' name='Review' yes='s3' no='s1' act='Hooks,Hooks.Archive' task='review' printall='false' profile='PX'>
    <action id='a1' name='Contents'><condition id='c1' name='Pages'/><condition id='c2' name='Seals'/></action>
    <action id='a2' name='Catalogue'/>
  </step>
  <step id='s3' name='Sign' yes='s4' no='s2'><action id='a3' name='Signature'/></step>
  <step id='s5' name='Hand over' yes='s4'>
    <bindings><binding name='delegate' type='auto' class='Hooks.Archive'/></bindings>
  </step>
  <step id='s4' name='Archived' type='end'/>
</workflow>";

		/// <summary>
		/// Uses a uniquely named temporary file, deleted in finally even when parsing throws. The
		/// parser is a shared instance from getInstance, which the two-thread test exercises.
		/// </summary>
		static Workflow parse(String xml)
		{
			String file = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid() + ".xml");
			File.WriteAllText(file, xml);
			try {
				return WorkflowParser.getInstance().Parser(file);
			} finally {
				File.Delete(file);
			}
		}

		// ---- jobs ----

		[Fact]
		public void A1_ParserBuildsStepsAndLoadsPluginsFromBin()
		{
			Workflow wf = parse(Flow);
			// getOrderedSteps follows document order, so s5 comes before s4.
			Assert.Equal(new[] { "s1", "s2", "s3", "s5", "s4" }, ids(wf.getOrderedSteps()));
			Assert.Same(wf.getStep("s1"), wf.getStart());
			// The binding class and the s2 act plug-in are created from the Hooks codebase.
			Assert.Equal("Hooks.Archive", wf.getBindingObj("hook").GetType().FullName);
			Assert.Equal("runner", wf.getBindingType("hook"));
			Assert.Equal("Hooks.Archive", wf.getStep("s2").getAct().GetType().FullName);
			// Both delegate binding forms mark their step as a delegate.
			Assert.True(wf.getStep("s1").isDelegate());
			Assert.True(wf.getStep("s5").isDelegate());
			workflow.Action a1 = wf.getStep("s2").getAction("a1");
			Assert.Equal("Contents", a1.getName());
			Assert.Equal(new[] { "c1", "c2" }, new[] { ((Condition)a1.getConditions()[0]).getId(), ((Condition)a1.getConditions()[1]).getId() });
		}

		[Fact]
		public void A2_DefinitionValuesAndDefaults()
		{
			Workflow wf = parse(Flow);
			Assert.Equal("Test flow", wf.getName());
			Assert.Equal("tests", wf.getReadName());
			Assert.True(wf.isValid());
			Assert.True(wf.hasContract());
			// A binding of type none does not count as a binding.
			Assert.False(wf.hasBinding("plain"));
			Step s2 = wf.getStep("s2"), s3 = wf.getStep("s3");
			// s2 has no type attribute and reads back as "processing". Its printall="false" and
			// profile="PX" come through as given.
			Assert.Equal(new Object[] { "processing", "s3", "s1", "review", false, "PX", 2 },
				new Object[] { s2.getType(), s2.getYes(), s2.getNo(), s2.getTask(), s2.isPrintAll(), s2.getProfile(), s2.getActions().Count });
			// Defaults for a step without those attributes: printall true, empty profile, no act
			// plug-in, not a delegate.
			Assert.Equal(new Object[] { true, "", null, false }, new Object[] { s3.isPrintAll(), s3.getProfile(), s3.getAct(), s3.isDelegate() });
			// The valid attribute is read without regard to case, and a workflow with no
			// start-type step has a null start.
			Assert.False(parse("<workflow id='w' valid='False'/>").isValid());
			Assert.True(parse("<workflow id='w' valid='TRUE'/>").isValid());
			Assert.Null(parse("<workflow id='w'><step id='x'/></workflow>").getStart());
		}

		[Fact]
		public void A3_StartPutsBagOnStartStep()
		{
			// PREVSTATE and CURRENTOID are seeded first to show that start leaves them alone. It
			// sets only the workflow id, STATE "start" and the start step, and writes no history
			// row.
			newBag("301", null);
			run("UPDATE T_EN_ARCHIVESBAG SET PREVSTATE = 'old', CURRENTOID = 'o1' WHERE ID = :pId", number("pId", "301"));
			parse(Flow).start("301");
			Assert.Equal(new Object[] { "wf-test", "start", "old", "s1", "o1" },
				bag("301", "WORKFLOWID", "STATE", "PREVSTATE", "CURRENTSTATE", "CURRENTOID"));
			Assert.Empty(history("301"));
		}

		[Fact]
		public void A4_AddStepObjectRunsCallerCommandsAndMarksLatestHistoryRow()
		{
			// addStepObject accepts a single CommandAdapter or an IList of them. Each call sets
			// CURRENTOID, runs the caller's commands and adds a history row "OID STEP flag". After
			// the second call only the newest row has flag 1, and the older row has been reset to
			// 0.
			newBag("401", "s2");
			Workflow.addStepObject("401", "o1", setConsumer("401", "o1 added"));
			Assert.Equal("o1", bag("401", "CURRENTOID")[0]);
			Assert.Equal("o1 added", consumer("401"));
			Workflow.addStepObject("401", "o2", new ArrayList(new Object[] { setConsumer("401", "o2 added") }));
			Assert.Equal("o2", bag("401", "CURRENTOID")[0]);
			Assert.Equal("o2 added", consumer("401"));
			Assert.Equal(new[] { "o1 s2 0", "o2 s2 1" }, history("401"));
		}

		[Fact]
		public void A5_NextWithAllAgreedMovesToYesAndRunsPlugin()
		{
			// Both actions of s2 agree for o1, so next follows yes to s3. It clears CURRENTOID to
			// "" and records s2 as PREVSTATE. The plug-in writes archived = 1 into datas, and the
			// consumer state set by the caller is left untouched.
			Workflow wf = parse(Flow);
			newBag("501", "s2");
			Workflow.addStepObject("501", "o1", setConsumer("501", "busy"));
			result("501", "s2", "o1", "a1", "agree");
			result("501", "s2", "o1", "a2", "agree");
			IDictionary datas = new Hashtable();
			Assert.Equal("s3", wf.next("501", Workflow.getCurrentOID("501"), "s2", datas).getId());
			Assert.Equal(new Object[] { "processing", "s2", "s3", "" }, bag("501", "STATE", "PREVSTATE", "CURRENTSTATE", "CURRENTOID"));
			Assert.Equal(1, datas["archived"]);
			Assert.Equal("busy", consumer("501"));
		}

		[Fact]
		public void A6_DoDelegateStepMovesToYesInCallersBatch()
		{
			// doDelegateStep adds its own commands to the caller's list, so one caller command
			// becomes three, and runs them together. The history row has an empty OID, which is
			// why it reads " s1 1".
			Workflow wf = parse(Flow);
			newBag("601", "s1");
			IList commands = new ArrayList(new Object[] { setConsumer("601", "handed on") });
			Workflow.doDelegateStep("601", wf, "s1", commands);
			Assert.Equal(3, commands.Count);
			Assert.Equal(new Object[] { "processing", "s1", "s2" }, bag("601", "STATE", "PREVSTATE", "CURRENTSTATE"));
			Assert.Equal("handed on", consumer("601"));
			Assert.Equal(new[] { " s1 1" }, history("601"));
		}

		[Fact]
		public void A7_GetCurrentOIDGivesObjectOrEmpty()
		{
			// Both an empty CURRENTOID and a bag id with no row read as "".
			newBag("701", "s2");
			Assert.Equal("", Workflow.getCurrentOID("701"));
			run("UPDATE T_EN_ARCHIVESBAG SET CURRENTOID = 'o7' WHERE ID = :pId", number("pId", "701"));
			Assert.Equal("o7", Workflow.getCurrentOID("701"));
			Assert.Equal("", Workflow.getCurrentOID("799"));
		}

		// ---- rules ----

		[Fact]
		public void ParserServesTwoThreadsAtOnce()
		{
			// Two different 20-step workflows, so a parse that mixed up the two threads would give
			// a wrong 20th id.
			String a = "<workflow id='wa'>", b = "<workflow id='wb'>";
			for (int i = 0; i < 20; i++) {
				a += "<step id='a" + i + "'/>";
				b += "<step id='b" + i + "'/>";
			}
			Exception error = null;
			// Assertion failures on the second thread are caught into error and checked after
			// Join, since an exception on that thread would not fail the test by itself.
			System.Threading.Thread other = new System.Threading.Thread(() => {
				try {
					for (int i = 0; i < 100; i++) Assert.Equal("b19", ids(parse(b + "</workflow>").getOrderedSteps())[19]);
				} catch (Exception e) { error = e; }
			});
			other.Start();
			for (int i = 0; i < 100; i++) Assert.Equal("a19", ids(parse(a + "</workflow>").getOrderedSteps())[19]);
			other.Join();
			Assert.Null(error);
		}

		[Fact]
		public void Next_DisagreeGoesToNo_MissingResultsStay()
		{
			// datas is shared by all three bags, so the final check shows the plug-in ran for none
			// of them.
			Workflow wf = parse(Flow);
			IDictionary datas = new Hashtable();
			// All answered, one disagree: no step, plug-in not run.
			newBag("801", "s2");
			result("801", "s2", "o1", "a1", "agree");
			result("801", "s2", "o1", "a2", "disagree");
			// Every result is in and one is disagree, so next goes to no, s1. Because s1 is the
			// start step, STATE becomes "start".
			Assert.Equal("s1", wf.next("801", "o1", "s2", datas).getId());
			Assert.Equal(new Object[] { "start", "s2", "s1" }, bag("801", "STATE", "PREVSTATE", "CURRENTSTATE"));
			Assert.False(datas.Contains("archived"));
			// A result missing: a disagree already goes to no, agrees alone stay.
			newBag("802", "s2");
			result("802", "s2", "o1", "a2", "disagree");
			// With a1 missing, a disagree on a2 is already enough to go to no.
			Assert.Equal("s1", wf.next("802", "o1", "s2", datas).getId());
			Assert.Equal("s1", bag("802", "CURRENTSTATE")[0]);
			newBag("803", "s2");
			run("UPDATE T_EN_ARCHIVESBAG SET CURRENTOID = 'o1' WHERE ID = :pId", number("pId", "803"));
			result("803", "s2", "o1", "a1", "agree");
			// With only agrees in and a2 still missing, the bag stays on s2.
			Assert.Equal("s2", wf.next("803", "o1", "s2", datas).getId());
			// No current object: stays even with every result in.
			result("803", "s2", "o1", "a2", "agree");
			// Even with every result agreeing, an empty current object keeps the bag on s2, and
			// CURRENTOID stays o1.
			Assert.Equal("s2", wf.next("803", "", "s2", datas).getId());
			Assert.Equal(new Object[] { "s2", "o1" }, bag("803", "CURRENTSTATE", "CURRENTOID"));
			Assert.False(datas.Contains("archived"));
		}

		[Fact]
		public void Next_ReachingEndClosesConsumerTaskAndEndStaysPut()
		{
			Workflow wf = parse(Flow);
			newBag("901", "s3");
			result("901", "s3", "o1", "a3", "agree");
			// Reaching the end step sets STATE "end", blanks the consumer state and writes one
			// history row for s4. A next on the end step returns s4 and does not move.
			Assert.Equal("s4", wf.next("901", "o1", "s3", new Hashtable()).getId());
			Assert.Equal(new Object[] { "end", "s3", "s4" }, bag("901", "STATE", "PREVSTATE", "CURRENTSTATE"));
			Assert.Equal("", consumer("901"));
			Assert.Equal(new[] { " s4 1" }, history("901"));
			Assert.Equal("s4", wf.next("901", "o1", "s4", new Hashtable()).getId());
			Assert.Equal("s4", bag("901", "CURRENTSTATE")[0]);
		}

		[Fact]
		public void DelegateStep_NextStays_DoDelegateIntoEndWritesBothSteps()
		{
			Workflow wf = parse(Flow);
			newBag("1001", "s5");
			// next never advances a delegate step. Only doDelegateStep moves it, and when that
			// move lands on the end step, history rows are written for both s5 and s4.
			Assert.Equal("s5", wf.next("1001", "o1", "s5", new Hashtable()).getId());
			Assert.Equal("s5", bag("1001", "CURRENTSTATE")[0]);
			Workflow.doDelegateStep("1001", wf, "s5", new ArrayList());
			Assert.Equal(new Object[] { "end", "s5", "s4" }, bag("1001", "STATE", "PREVSTATE", "CURRENTSTATE"));
			Assert.Equal("", consumer("1001"));
			Assert.Equal(new[] { " s5 1", " s4 1" }, history("1001"));
		}

		[Fact]
		public void Batch_FailingCommandRollsBackTheWholeCall()
		{
			// The second caller command fails. The test expects none of the call's changes to
			// persist: the first command's consumer update, the current object and the history
			// row.
			newBag("1101", "s2");
			IList commands = new ArrayList(new Object[] { setConsumer("1101", "changed"),
				new CommandAdapter("INSERT INTO T_EN_CONSUMER (CUSTOMER_ID) VALUES (:pCid)", list(text("pCid", "C1101"))) });
			Assert.ThrowsAny<Exception>(() => Workflow.addStepObject("1101", "o1", commands));
			Assert.Equal("open", consumer("1101"));
			Assert.Equal("", Workflow.getCurrentOID("1101"));
			Assert.Empty(history("1101"));
		}

		// ---- the caller's side: bags, consumers, results ----

		static void newBag(String id, String step)
		{
			// Deletes history and step-action rows, then the bag and its consumer, then inserts
			// consumer "C"+id as 'open' and a bag on the given step. A null step leaves
			// CURRENTSTATE empty, as the start test needs.
			run("DELETE FROM T_EN_WORKFLOW_HISTORY WHERE AID = :pId", number("pId", id));
			run("DELETE FROM T_EN_WORKFLOW_STEP_ACTION WHERE AID = :pId", number("pId", id));
			run("DELETE FROM T_EN_ARCHIVESBAG WHERE ID = :pId", number("pId", id));
			run("DELETE FROM T_EN_CONSUMER WHERE CUSTOMER_ID = :pCid", text("pCid", "C" + id));
			run("INSERT INTO T_EN_CONSUMER (CUSTOMER_ID, STATE) VALUES (:pCid, 'open')", text("pCid", "C" + id));
			run("INSERT INTO T_EN_ARCHIVESBAG (ID, CURRENTSTATE, CONSUMERID) VALUES (:pId, :pStep, :pCid)",
				number("pId", id), text("pStep", step), text("pCid", "C" + id));
		}

		/// <summary>
		/// Records one action's answer for a bag, step and object, read later by next.
		/// </summary>
		static void result(String id, String step, String oid, String action, String result)
		{
			run("INSERT INTO T_EN_WORKFLOW_STEP_ACTION (AID, STEPID, OID, ACTIONID, RESULT) VALUES (:pId, :pStep, :pOid, :pAction, :pResult)",
				number("pId", id), text("pStep", step), text("pOid", oid), text("pAction", action), text("pResult", result));
		}

		/// <summary>
		/// Returns the command without running it, so the engine runs it inside its own batch.
		/// </summary>
		static CommandAdapter setConsumer(String id, String state)
		{
			return new CommandAdapter("UPDATE T_EN_CONSUMER SET STATE = :pState WHERE CUSTOMER_ID = :pCid",
				list(text("pState", state), text("pCid", "C" + id)));
		}

		/// <summary>
		/// Returns the named columns of the bag row as strings, with DBNull mapped to null. It
		/// throws when the bag has no row.
		/// </summary>
		static Object[] bag(String id, params String[] columns)
		{
			DataRow r = DBHelper.query("SELECT " + String.Join(",", columns) + " FROM T_EN_ARCHIVESBAG WHERE ID = :pId",
				list(number("pId", id))).Tables[0].Rows[0];
			Object[] values = new Object[columns.Length];
			for (int i = 0; i < columns.Length; i++) {
				values[i] = r[i] == DBNull.Value ? null : r[i].ToString();
			}
			return values;
		}

		/// <summary>
		/// DBNull.ToString gives "", so a NULL consumer state also reads as "".
		/// </summary>
		static String consumer(String id)
		{
			return DBHelper.query("SELECT STATE FROM T_EN_CONSUMER WHERE CUSTOMER_ID = :pCid",
				list(text("pCid", "C" + id))).Tables[0].Rows[0][0].ToString();
		}

		/// <summary>History rows of a bag in id order, each as "OID STEP CURRENTSTEP".</summary>
		static String[] history(String id)
		{
			// Concatenating a DBNull gives "", so an empty OID shows as a leading space.
			DataTable rs = DBHelper.query("SELECT OID, STEP, CURRENTSTEP FROM T_EN_WORKFLOW_HISTORY WHERE AID = :pId ORDER BY ID",
				list(number("pId", id))).Tables[0];
			String[] rows = new String[rs.Rows.Count];
			for (int i = 0; i < rows.Length; i++) {
				rows[i] = rs.Rows[i]["OID"] + " " + rs.Rows[i]["STEP"] + " " + rs.Rows[i]["CURRENTSTEP"];
			}
			return rows;
		}

		static String[] ids(IList steps)
		{
			String[] result = new String[steps.Count];
			for (int i = 0; i < result.Length; i++) {
				result[i] = ((Step)steps[i]).getId();
			}
			return result;
		}

		/// <summary>
		/// Runs a single command through DBHelper.excute.
		/// </summary>
		static void run(String sql, params ParamAdapter[] ps)
		{
			DBHelper.excute(list(new CommandAdapter(sql, new ArrayList(ps))));
		}

		static IList list(params Object[] items)
		{
			return new ArrayList(items);
		}

		/// <summary>
		/// Numeric bind parameter of size 20. Ids are passed as strings.
		/// </summary>
		static ParamAdapter number(String name, String value)
		{
			return new ParamAdapter(name, value, OracleType.Number, 20);
		}

		static ParamAdapter text(String name, String value)
		{
			return new ParamAdapter(name, value, OracleType.VarChar, 100);
		}
	}
}
