/*
 * Tests consigning a work item with WorkItem.CreateConsign, UpdateConsign and RollbaceConsign, on
 * flows from EngineTests.NewFlow whose TD00002 item waits for USR00001. A consignment adds a child
 * row in WfWorkList owned by the consignee and sets the parent's State to Consign. Depending on
 * the consign type, the consignee's Submit then either moves the flow on or hands the item back.
 * The last test shows a standing rule in WfConsign applied when new work of its definition is
 * dispatched.
 */
using Goodway.Data;
using Xunit;
using Item = Goodway.Workflow.WorkItem;

namespace WorkItem.Tests
{
	/// <summary>Consigning a work item to another user, and giving it back.</summary>
	public class ConsignTests
	{
		/// <summary>
		/// This is the same connection EngineTests uses, so rows its helpers insert are read here.
		/// </summary>
		private static readonly DbAccess Db = EngineTests.Db;

		/// <summary>
		/// Consigns the item to USR00002 with the given type, returning the new child's id, or
		/// empty text when nothing is consigned.
		/// </summary>
		private static string Consign(string itemId, string type)
		{
			return new Item(Db, itemId, true).CreateConsign(false, "USR00002", "zhangsan", type, "代审", "F", "");
		}

		[Fact]
		public void OnlyAWaitingItemIsConsignedAndUpdated()
		{
			string itemId = EngineTests.NewFlow();
			// This call names the owner USR00001 as consignee and builds the Item without the
			// third argument; it returns empty text, so no child is made.
			Assert.Equal("", new Item(Db, itemId).CreateConsign(false, "USR00001", "admin", "1", "", "F", ""));
			string consigned = Consign(itemId, "1");
			// The child keeps the parent's TaskDefineId and gets DispatchType Consign.
			DbRecord child = new DbRecord(Db, "WfWorkList", consigned);
			Assert.Equal("USR00002", child["OwnerUserId"]);
			Assert.Equal("Consign", child["DispatchType"]);
			Assert.Equal("TD00002", child["TaskDefineId"]);
			Assert.Equal("Consign", new DbRecord(Db, "WfWorkList", itemId)["State"]);
			// A second consign of the same item returns empty text, since the parent is no longer
			// waiting.
			Assert.Equal("", Consign(itemId, "1"));

			// UpdateConsign rewrites the existing child, here giving it to USR00001 with type 2,
			// and copies the type to the parent's ConsignType.
			new Item(Db, itemId, true).UpdateConsign(consigned, "USR00001", "admin", "2", "改由admin", "T", "2026-12-31 18:00:00");
			Assert.Equal("admin", new DbRecord(Db, "WfWorkList", consigned)["OwnerUserName"]);
			Assert.Equal("2", new DbRecord(Db, "WfWorkList", itemId)["ConsignType"]);
		}

		[Fact]
		public void AConsigneeActsForTheConsignorOrHandsBackForAudit()
		{
			// type 1: the consignee's submit moves the flow on
			string itemId = EngineTests.NewFlow();
			string flowId = new DbRecord(Db, "WfWorkList", itemId)["FlowId"];
			// With type 1 the consignee's submit routes the flow to TD00003 and cancels the
			// parent, so TD00003 waits for both users as in a normal submit.
			Assert.Equal("TD00003", new Item(Db, Consign(itemId, "1")).Submit(EngineTests.Info("T", "")));
			Assert.Equal("Cancel", new DbRecord(Db, "WfWorkList", itemId)["State"]);
			Assert.Equal("USR00001,USR00002", EngineTests.Waiting(flowId, "TD00003"));

			// type 2 (serial countersign): the consignee's submit gives the item back to the consignor
			itemId = EngineTests.NewFlow();
			flowId = new DbRecord(Db, "WfWorkList", itemId)["FlowId"];
			// With type 2 the submit returns empty text: nothing is routed, and the parent at
			// TD00002 waits for USR00001 again.
			Assert.Equal("", new Item(Db, Consign(itemId, "2")).Submit(EngineTests.Info("T", "")));
			Assert.Equal("USR00001", EngineTests.Waiting(flowId, "TD00002"));
			Assert.Equal("", EngineTests.Waiting(flowId, "TD00003"));
		}

		[Fact]
		public void RollbackReturnsTheItemUnlessTheConsigneeHasDoneIt()
		{
			string itemId = EngineTests.NewFlow();
			// With no consignment on the item, rollback throws DbException.
			Assert.Throws<DbException>(() => new Item(Db, itemId, true).RollbaceConsign());
			string consigned = Consign(itemId, "1");
			// Rollback makes the parent New again and deletes the child row.
			new Item(Db, itemId, true).RollbaceConsign();
			Assert.Equal("New", new DbRecord(Db, "WfWorkList", itemId)["State"]);
			Assert.False(Db.CheckIsExist("SELECT Id FROM WfWorkList WHERE Id=:p0", consigned));

			// at 领导审批 (every executor must do it) admin's consignee has done the item: it stays done
			itemId = EngineTests.NewFlow();
			string flowId = new DbRecord(Db, "WfWorkList", itemId)["FlowId"];
			// The submit makes TD00003 wait for both users. Admin's item there is consigned, and
			// the consignee's submit returns empty text because USR00002 still has to act.
			new Item(Db, itemId).Submit(EngineTests.Info("T", ""));
			itemId = EngineTests.NewItem(flowId, "TD00003", "USR00001");
			Assert.Equal("", new Item(Db, Consign(itemId, "1")).Submit(EngineTests.Info("T", "TD00009")));
			// Once the consignee has done the item, rollback throws and the parent keeps State
			// Consign.
			Assert.Throws<DbException>(() => new Item(Db, itemId, true).RollbaceConsign());
			Assert.Equal("Consign", new DbRecord(Db, "WfWorkList", itemId)["State"]);
		}

		[Fact]
		public void AnEffectiveRuleConsignsNewWorkOfItsFlowDefinition()
		{
			string itemId = EngineTests.NewFlow();
			string flowId = new DbRecord(Db, "WfWorkList", itemId)["FlowId"];
			string defId = "D" + flowId;
			// A rule is matched through the items' FlowDefineId, so the flow's items are moved to
			// a fresh definition id and the rule is keyed by it. The rule lets USR00001 stand in
			// for USR00002.
			Db.ExecSql("UPDATE WfWorkList SET FlowDefineId=:p1 WHERE FlowId=:p0", flowId, defId);
			Db.ExecSql("INSERT INTO WfConsign (Id, FlowDefId, ConsignorId, ConsigneeId, ConsigneeName, IsEffect, ConsignMemo) VALUES (:p0, :p0, 'USR00002', 'USR00001', 'admin', 'T', '休假')", defId);
			// F sends the flow back to TD00001, which is dispatched to USR00002, and the rule
			// turns that item into a consignment.
			new Item(Db, itemId).Submit(EngineTests.Info("F", ""));
			// USR00002's item at TD00001 is in state Consign. The New item at TD00001 belongs to
			// USR00001, points to it through ConsignParentId, and a message with the rule's memo
			// reaches USR00001.
			string zhangsans = Db.QueryValue("SELECT Id FROM WfWorkList WHERE FlowId=:p0 AND TaskDefineId='TD00001' AND OwnerUserId='USR00002' AND State='Consign'", flowId).ToString();
			Assert.Equal("USR00001", EngineTests.Waiting(flowId, "TD00001"));
			Assert.Equal(zhangsans, Db.QueryValue("SELECT ConsignParentId FROM WfWorkList WHERE FlowId=:p0 AND TaskDefineId='TD00001' AND State='New'", flowId));
			Assert.True(Db.CheckIsExist("SELECT Id FROM Message WHERE ReceiverId='USR00001' AND Content LIKE :p0", "%休假%"));
		}
	}
}
