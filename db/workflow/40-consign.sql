-- Consigning work (src/workflow/consign): rules made in advance per flow definition (WfConsign), and work items
-- handed on after they started (WfWorkList rows with DispatchType 'Consign', listed by vw_ConsignedList).

-- A rule: work of ConsignorId in flows of FlowDefId goes to ConsigneeId while IsEffect = 'T'.
CREATE TABLE "WfConsign" (
  "Id" varchar(40) PRIMARY KEY, "FlowDefId" varchar(40), "FlowDefName" varchar(200),
  "ConsignorId" varchar(40), "ConsignorName" varchar(100), "ConsigneeId" varchar(40), "ConsigneeName" varchar(100),
  "IsEffect" varchar(1), "ConsignTime" varchar(19), "ConsignMemo" varchar(500)
);

-- Consigned work items: Id the consignee's item, CId the consignor's item it was handed on from.
CREATE VIEW "vw_ConsignedList" AS
  SELECT c."Id", p."Id" AS "CId", p."OwnerUserId" AS "ConsignorId", p."OwnerUserName" AS "Consignor",
    c."OwnerUserId" AS "ConsigneeId", c."OwnerUserName" AS "Consignee", p."ConsignType" AS "ConsignorType",
    c."ConsignMemo", c."IsOverTimeWarn", c."ConsignFinishTime", c."FlowId", c."FlowName", c."TaskName",
    c."RelateName", c."CreateTime", c."State"
  FROM "WfWorkList" c JOIN "WfWorkList" p ON p."Id" = c."ConsignParentId"
  WHERE c."DispatchType" = 'Consign';

-- Work items waiting to be done, with the business system and type of their flow.
CREATE VIEW "vw_RunningWorklist" AS
  SELECT w."Id", w."FlowId", w."FlowName", w."TaskName", w."RelateName", w."OwnerUserId", w."OwnerUserName",
    w."CreateTime", w."DispatchType", f."System", d."Type"
  FROM "WfWorkList" w JOIN "WfFlow" f ON f."Id" = w."FlowId" LEFT JOIN "WfDefine" d ON d."Id" = f."DefineId"
  WHERE w."State" = 'New';

INSERT INTO "WfConsign" VALUES
  ('WCS00001', 'WFD00001', '费用报销流程', 'USR00002', 'zhangsan', 'USR00001', 'admin', 'F', '2026-12-01 08:00:00', '休假期间');
UPDATE "IdFactory" SET "CurrentValue" = 100 WHERE "IdKey" = 'System.WfConsignList';
