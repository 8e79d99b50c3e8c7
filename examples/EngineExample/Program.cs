/*
 * Parses archive.xml next to the executable, lists its steps, then deletes and recreates the
 * database rows for one bag and its consumer, so each run starts from the same rows. It then
 * drives the engine: start, a delegate step, attaching an object with an SQL command, and two
 * agreed actions through next. After each call it reads the bag row back through show, and at the
 * end it lists the bag's history rows. All other SQL goes through run, with parameters typed by
 * number and text.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using oracle.client;
using workflow;

namespace EngineExample
{
	/// <summary>
	/// Moves one bag (id from the command line, default 1) through archive.xml and prints its state after
	/// each engine call, then the bag's history rows.
	/// </summary>
	class Program
	{
		static void Main(String[] args)
		{
			String bag = args.Length > 0 ? args[0] : "1";
			String consumer = "C" + bag;
			Workflow wf = WorkflowParser.getInstance().Parser(AppDomain.CurrentDomain.BaseDirectory + "archive.xml");
			Console.WriteLine("Definition {0} \"{1}\", start step {2}", wf.getId(), wf.getName(), wf.getStart().getId());
			foreach (Step s in wf.getOrderedSteps()) {
				Console.WriteLine("  {0} ({1}) yes={2} no={3} actions={4} delegate={5} act={6}", s.getId(), s.getType(),
					s.getYes(), s.getNo(), s.getActions().Count, s.isDelegate(), s.getAct());
			}

			// The caller's part: a consumer with an open task and a bag for it, made anew on each run.
			run("DELETE FROM T_EN_WORKFLOW_HISTORY WHERE AID = :pId", number("pId", bag));
			run("DELETE FROM T_EN_WORKFLOW_STEP_ACTION WHERE AID = :pId", number("pId", bag));
			run("DELETE FROM T_EN_ARCHIVESBAG WHERE ID = :pId", number("pId", bag));
			run("DELETE FROM T_EN_CONSUMER WHERE CUSTOMER_ID = :pCid", text("pCid", consumer));
			// The bag's CONSUMERID is this consumer, which show's LEFT JOIN reads for the task
			// state. Its STATE starts as 'open'.
			run("INSERT INTO T_EN_CONSUMER (CUSTOMER_ID, STATE) VALUES (:pCid, 'open')", text("pCid", consumer));
			run("INSERT INTO T_EN_ARCHIVESBAG (ID, CONSUMERID) VALUES (:pId, :pCid)", number("pId", bag), text("pCid", consumer));

			wf.start(bag);
			show("start", bag);

			// show(null, bag) prints nothing and returns the bag's CURRENTSTATE, which is passed
			// as the third argument.
			Workflow.doDelegateStep(bag, wf, show(null, bag), new ArrayList());
			show("doDelegateStep", bag);

			// The UPDATE is handed to the engine here, not run. The consumer STATE printed by the
			// next show tells whether it has been run yet.
			Workflow.addStepObject(bag, "doc-1", new CommandAdapter(
				"UPDATE T_EN_CONSUMER SET STATE = :pState WHERE CUSTOMER_ID = :pCid",
				new ArrayList(new Object[] { text("pState", "doc-1 in review"), text("pCid", consumer) })));
			show("addStepObject doc-1", bag);

			IDictionary datas = new Hashtable();
			datas["bag"] = bag;
			// Each pass stores an 'agree' row for the current step and action, then calls next.
			// The step is read again each time because next may have moved CURRENTSTATE. The same
			// datas is passed on both passes, so a plug-in that writes into it, such as
			// Hooks.Archive counting its runs, sees the earlier writes.
			foreach (String action in new String[] { "contents", "catalogue" }) {
				String step = show(null, bag);
				run("INSERT INTO T_EN_WORKFLOW_STEP_ACTION (AID, STEPID, OID, ACTIONID, RESULT) VALUES (:pId, :pStep, :pOid, :pAction, 'agree')",
					number("pId", bag), text("pStep", step), text("pOid", "doc-1"), text("pAction", action));
				Step next = wf.next(bag, Workflow.getCurrentOID(bag), step, datas);
				show("'" + action + "' agreed, next -> " + next.getId(), bag);
			}

			Console.WriteLine("History of bag {0}:", bag);
			DataTable rs = DBHelper.query("SELECT ID, OID, STEP, CURRENTSTEP FROM T_EN_WORKFLOW_HISTORY WHERE AID = :pId ORDER BY ID",
				new ArrayList(new Object[] { number("pId", bag) })).Tables[0];
			foreach (DataRow r in rs.Rows) {
				Console.WriteLine("  ID={0} OID={1} STEP={2} CURRENTSTEP={3}", r["ID"], r["OID"], r["STEP"], r["CURRENTSTEP"]);
			}
		}

		/// <summary>
		/// Prints the bag's columns and its consumer's state after the call named by title (nothing when
		/// title is null); returns CURRENTSTATE.
		/// </summary>
		static String show(String title, String bag)
		{
			// Rows[0] throws when the bag row is missing. With no matching consumer, the LEFT JOIN
			// still returns the bag, and TASK is DBNull, which prints empty.
			DataRow r = DBHelper.query("SELECT b.STATE, b.PREVSTATE, b.CURRENTSTATE, b.CURRENTOID, c.STATE AS TASK "
				+ "FROM T_EN_ARCHIVESBAG b LEFT JOIN T_EN_CONSUMER c ON c.CUSTOMER_ID = b.CONSUMERID WHERE b.ID = :pId",
				new ArrayList(new Object[] { number("pId", bag) })).Tables[0].Rows[0];
			if (title != null) {
				Console.WriteLine("{0}: STATE={1} PREVSTATE={2} CURRENTSTATE={3} CURRENTOID={4} consumer STATE={5}",
					title, r["STATE"], r["PREVSTATE"], r["CURRENTSTATE"], r["CURRENTOID"], r["TASK"]);
			}
			// A DBNull CURRENTSTATE becomes "" through ToString.
			return r["CURRENTSTATE"].ToString();
		}

		static void run(String sql, params ParamAdapter[] ps)
		{
			// Each call runs one command on its own.
			DBHelper.excute(new ArrayList(new Object[] { new CommandAdapter(sql, new ArrayList(ps)) }));
		}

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
