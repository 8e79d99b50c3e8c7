-- Running flows of the workflow web site (src/Goodway/Workflow, src/workflow/businessframe, fileflowframe,
-- customformflowframe, WfAuditAdvice) and the project tables the audit pages read. Quoted mixed-case names:
-- the data layer quotes the pages' unquoted identifiers to match them (see 20-site.sql).
-- Times are text 'yyyy-MM-dd HH:mm:ss', as the pages show and compare them.

-- A running flow: LogicDefine is the definition XML copied from WfDefine when the flow started.
CREATE TABLE "WfFlow" (
  "Id" varchar(40) PRIMARY KEY, "DefineId" varchar(40), "Name" varchar(200), "System" varchar(100),
  "RelateId" varchar(200), "RelateName" varchar(200), "RelateType" varchar(500), "NodeId" varchar(40),
  "LogicDefine" text, "State" varchar(20), "CreateTime" varchar(19), "FinishTime" varchar(19)
);

-- A task of a flow reached along a route; State New/Finish. DispatchType Multi: every work item must be done.
CREATE TABLE "WfTask" (
  "Id" varchar(40) PRIMARY KEY, "FlowId" varchar(40), "TaskDefineId" varchar(40), "TaskName" varchar(200),
  "DispatchType" varchar(20), "State" varchar(20), "Result" varchar(20), "CreateTime" varchar(19), "FinishTime" varchar(19)
);

-- A work item: one task handed to one user. State New/Finish/Cancel/Consign. DispatchType Consign: handed on by
-- the owner of ConsignParentId (ConsignType on that item: "2" = back to the consignor for audit).
CREATE TABLE "WfWorkList" (
  "Id" varchar(40) PRIMARY KEY, "FlowId" varchar(40), "FlowName" varchar(200), "FlowDefineId" varchar(40),
  "TaskId" varchar(40), "TaskName" varchar(200), "TaskDefineId" varchar(40),
  "RelateId" varchar(200), "RelateName" varchar(200), "RelateType" varchar(500), "ExecUrl" varchar(500),
  "OwnerUserId" varchar(40), "OwnerUserName" varchar(100), "CreateTime" varchar(19), "FinishTime" varchar(19),
  "Result" varchar(20), "ResultId" varchar(40), "ResultName" varchar(100), "Advice" text, "State" varchar(20),
  "DispatchType" varchar(20), "ConsignParentId" varchar(40), "ConsignType" varchar(20), "CustomSign" varchar(1),
  "ConsignMemo" varchar(500), "IsOverTimeWarn" varchar(1), "ConsignFinishTime" varchar(19)
);

-- Advice forms of WfAuditAdvice.
CREATE TABLE "WfAudit" (
  "Id" varchar(40) PRIMARY KEY, "WorkItemId" varchar(40), "FlowId" varchar(40), "Result" varchar(20),
  "Advice" text, "Notion" text, "UserId" varchar(40), "UserName" varchar(100)
);

-- Messages stored by the stand-in of the message service (Goodway.WebService.MessageClient).
CREATE TABLE "Message" (
  "Id" varchar(40) PRIMARY KEY, "Title" varchar(500), "SenderId" varchar(40), "SenderName" varchar(100),
  "ReceiverId" varchar(40), "Content" text, "Priority" varchar(20), "ReplyMode" varchar(20), "SendMode" varchar(20),
  "Attachment" varchar(500), "SendTime" varchar(19), "State" varchar(20)
);

-- Project tables (ProjectCntString).
CREATE TABLE "PrjAuditInfo" (
  "Id" varchar(40) PRIMARY KEY, "NodeId" varchar(40), "GroupId" varchar(40), "Name" varchar(200),
  "ExcuteFlowId" varchar(500), "ExcuteState" varchar(500)
);
CREATE TABLE "PrjProduct" (
  "Id" varchar(40) PRIMARY KEY, "GroupId" varchar(40), "Name" varchar(200), "SignState" varchar(20),
  "DesignName" varchar(100), "CollateName" varchar(100), "AuditName" varchar(100), "TrialName" varchar(100)
);
CREATE TABLE "PrjTask" ("Id" varchar(40) PRIMARY KEY, "Name" varchar(200), "FullId" varchar(500));
CREATE TABLE "DesignProject" ("Id" varchar(40) PRIMARY KEY, "Name" varchar(200), "FullId" varchar(500));
CREATE TABLE "PrjUserAndRole" (
  "Id" varchar(40) PRIMARY KEY, "PrjId" varchar(40), "NodeId" varchar(40), "NodeType" varchar(40),
  "UserId" varchar(40), "UserName" varchar(100), "RoleId" varchar(40), "RoleName" varchar(100),
  "Type" varchar(40), "PathId" varchar(500), "FullId" varchar(500)
);
-- Users and roles of a project audit flow: the roles of the flow's project node.
CREATE VIEW "v_ProductUserAndRole" AS
  SELECT r.*, f."Id" AS "FlowId" FROM "PrjUserAndRole" r JOIN "WfFlow" f ON f."NodeId" = r."NodeId";

-- The task pages match ids with  'x' like '%'+Col+'%'  (T-SQL string +).
CREATE FUNCTION text_plus(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = text_plus);

-- Seed: the published definition "费用报销流程" (task ids of 7 characters, as the audit pages cut them), a copy of it
-- as "签报审批流程", and running flows, each at 部门审核 for admin: FLW00001, FLW00002 (a project audit of
-- PrjAuditInfo PAI00001), FLW00003 (consigned to zhangsan), FLW00004 (签报 OAV00001, urgent).
INSERT INTO "WfDefine" ("Id", "Name", "State", "Type", "System", "FlowKey", "Grade", "Description", "IsTmpl", "LayoutDefine", "LogicDefine")
SELECT 'WFD00001', '费用报销流程', 'Publish', 'CustomFormFlow', 'Office', 'Expense', '1', '申请、部门审核、领导审批', 'F', x, x FROM (SELECT
'<FlowDrawDefine><Elements>
<Element ID="TD00001" Type="StartTask"><Params><IsAllowSelectUser>T</IsAllowSelectUser></Params><Setting><DataStore>
<Forms><Form Name="BasicInfo"><Name>填写申请</Name><DispatchType>Single</DispatchType><ExecutorType>NodeJoin</ExecutorType><Executor>TD00001</Executor></Form></Forms>
<Lists><List Name="Outgoing"><Item TaskId="TD00002" Name="提交" Type="" TaskName="" Condition="Result=''T''"/></List></Lists></DataStore></Setting></Element>
<Element ID="TD00002" Type="AuditTask"><Params><IsAllowSelectUser>T</IsAllowSelectUser></Params><Setting><DataStore>
<Forms><Form Name="BasicInfo"><Name>部门审核</Name><DispatchType>Single</DispatchType><ExecutorType>SysRole</ExecutorType><Executor>PRO00001</Executor></Form></Forms>
<Lists><List Name="Outgoing"><Item TaskId="TD00003" Name="同意" Type="" TaskName="" Condition="Result=''T''"/><Item TaskId="TD00001" Name="退回" Type="" TaskName="修改申请" Condition="Result=''F''"/></List>
<List Name="Parameter"><Item Key="F" DefaultValue=""/></List></Lists></DataStore></Setting></Element>
<Element ID="TD00003" Type="NormalTask"><Params><IsAllowSelectUser>F</IsAllowSelectUser></Params><Setting><DataStore>
<Forms><Form Name="BasicInfo"><Name>领导审批</Name><DispatchType>Multi</DispatchType><ExecutorType>SysUser</ExecutorType><Executor>USR00001,USR00002</Executor></Form></Forms>
<Lists><List Name="Outgoing"><Item TaskId="TD00009" Name="同意" Type="" TaskName="" Condition="Result=''T''"/><Item TaskId="TD00002" Name="重审" Type="" TaskName="" Condition="Result=''R''"/><Item TaskId="TD00009" Name="办结" Type="OuterLink" TaskName="" Condition="Result=''T''"/></List></Lists></DataStore></Setting></Element>
<Element ID="TD00009" Type="EndTask"><Setting><DataStore><Forms><Form Name="BasicInfo"><Name>结束</Name></Form></Forms></DataStore></Setting></Element>
</Elements></FlowDrawDefine>'::text AS x) d;
INSERT INTO "WfDefine" ("Id", "Name", "State", "Type", "System", "FlowKey", "Grade", "Description", "IsTmpl", "LayoutDefine", "LogicDefine")
SELECT 'WFD00002', '签报审批流程', 'Publish', 'CustomFormFlow', 'Office', 'Vise', '1', '签报', 'F', "LayoutDefine", "LogicDefine" FROM "WfDefine" WHERE "Id" = 'WFD00001';

INSERT INTO "WfFlow" ("Id", "DefineId", "Name", "System", "RelateId", "RelateName", "RelateType", "NodeId", "LogicDefine", "State", "CreateTime")
SELECT f.id, d."Id", d."Name", f.sys, f.rel, f.relname, '/workflow/WfDoEdit.aspx', f.node, d."LogicDefine", 'New', '2026-12-01 09:00:00'
FROM "WfDefine" d JOIN (VALUES
  ('FLW00001', 'WFD00001', 'Office', 'EXP00001&EXP00001', '差旅费报销-张三', ''),
  ('FLW00002', 'WFD00001', 'ProjectAuditFlow', 'PAI00001', '综合楼施工图校审', 'PRJ00001'),
  ('FLW00003', 'WFD00001', 'Office', 'EXP00002', '办公用品报销-张三', ''),
  ('FLW00004', 'WFD00002', 'Office', 'OAV00001', '关于采购服务器的签报', '')) AS f(id, def, sys, rel, relname, node) ON d."Id" = f.def;

INSERT INTO "WfTask" ("Id", "FlowId", "TaskDefineId", "TaskName", "DispatchType", "State", "Result", "CreateTime", "FinishTime") VALUES
  ('TSK00001', 'FLW00001', 'TD00001', '填写申请', 'Single', 'Finish', 'T', '2026-12-01 09:00:00', '2026-12-01 09:10:00'),
  ('TSK00002', 'FLW00001', 'TD00002', '部门审核', 'Single', 'New', '', '2026-12-01 09:10:00', NULL),
  ('TSK00003', 'FLW00002', 'TD00001', '填写申请', 'Single', 'Finish', 'T', '2026-12-01 09:00:00', '2026-12-01 09:10:00'),
  ('TSK00004', 'FLW00002', 'TD00002', '部门审核', 'Single', 'New', '', '2026-12-01 09:10:00', NULL),
  ('TSK00005', 'FLW00003', 'TD00001', '填写申请', 'Single', 'Finish', 'T', '2026-12-01 09:00:00', '2026-12-01 09:10:00'),
  ('TSK00006', 'FLW00003', 'TD00002', '部门审核', 'Single', 'New', '', '2026-12-01 09:10:00', NULL),
  ('TSK00007', 'FLW00004', 'TD00001', '填写申请', 'Single', 'Finish', 'T', '2026-12-01 09:00:00', '2026-12-01 09:10:00'),
  ('TSK00008', 'FLW00004', 'TD00002', '部门审核', 'Single', 'New', '', '2026-12-01 09:10:00', NULL);

INSERT INTO "WfWorkList" ("Id", "FlowId", "FlowName", "FlowDefineId", "TaskId", "TaskName", "TaskDefineId", "RelateId", "RelateName",
  "RelateType", "ExecUrl", "OwnerUserId", "OwnerUserName", "CreateTime", "FinishTime", "Result", "ResultId", "ResultName", "Advice",
  "State", "DispatchType", "ConsignParentId", "ConsignType")
SELECT w.id, f."Id", f."Name", f."DefineId", w.task, w.taskname, w.def, f."RelateId", f."RelateName", f."RelateType",
  '/workflow/WfDoEdit.aspx?FormId=' || split_part(f."RelateId", '&', 1) || CASE f."NodeId" WHEN '' THEN '' ELSE '&NodeId=' || f."NodeId" END,
  w.owner, w.ownername, w.created, w.finished, w.res, w.resid, w.resname, w.advice, w.state, w.dispatch, w.parent, w.ctype
FROM "WfFlow" f JOIN (VALUES
  ('WKL00001', 'FLW00001', 'TSK00001', '填写申请', 'TD00001', 'USR00002', 'zhangsan', '2026-12-01 09:00:00', '2026-12-01 09:10:00', 'T', 'TD00002', '提交', '请审批', 'Finish', 'Single', '', ''),
  ('WKL00002', 'FLW00001', 'TSK00002', '部门审核', 'TD00002', 'USR00001', 'admin', '2026-12-01 09:10:00', NULL, '', '', '', '', 'New', 'Single', '', ''),
  ('WKL00003', 'FLW00002', 'TSK00003', '填写申请', 'TD00001', 'USR00002', 'zhangsan', '2026-12-01 09:00:00', '2026-12-01 09:10:00', 'T', 'TD00002', '提交', '请校审', 'Finish', 'Single', '', ''),
  ('WKL00004', 'FLW00002', 'TSK00004', '部门审核', 'TD00002', 'USR00001', 'admin', '2026-12-01 09:10:00', NULL, '', '', '', '', 'New', 'Single', '', ''),
  ('WKL00005', 'FLW00003', 'TSK00005', '填写申请', 'TD00001', 'USR00002', 'zhangsan', '2026-12-01 09:00:00', '2026-12-01 09:10:00', 'T', 'TD00002', '提交', '', 'Finish', 'Single', '', ''),
  ('WKL00006', 'FLW00003', 'TSK00006', '部门审核', 'TD00002', 'USR00001', 'admin', '2026-12-01 09:10:00', NULL, '', '', '', '', 'Consign', 'Single', '', '1'),
  ('WKL00007', 'FLW00003', 'TSK00006', '部门审核', 'TD00002', 'USR00002', 'zhangsan', '2026-12-01 09:20:00', NULL, '', '', '', '', 'New', 'Consign', 'WKL00006', ''),
  ('WKL00008', 'FLW00004', 'TSK00007', '填写申请', 'TD00001', 'USR00002', 'zhangsan', '2026-12-01 09:00:00', '2026-12-01 09:10:00', 'T', 'TD00002', '提交', '', 'Finish', 'Single', '', ''),
  ('WKL00009', 'FLW00004', 'TSK00008', '部门审核', 'TD00002', 'USR00001', 'admin', '2026-12-01 09:10:00', NULL, '', '', '', '', 'New', 'Single', '', ''))
  AS w(id, flow, task, taskname, def, owner, ownername, created, finished, res, resid, resname, advice, state, dispatch, parent, ctype)
  ON w.flow = f."Id";
UPDATE "WfWorkList" SET "ConsignMemo" = '出差期间代为审核', "IsOverTimeWarn" = 'F', "ConsignFinishTime" = '2026-12-31 18:00:00' WHERE "Id" = 'WKL00007';

INSERT INTO "PrjAuditInfo" VALUES ('PAI00001', 'PRJ00001', 'GRP00001', '综合楼施工图', ',TD00001', ',1');
INSERT INTO "PrjProduct" VALUES ('PRD00001', 'GRP00001', '建施-01', 'BeSign', '张三', '李四', '王五', 'admin'),
  ('PRD00002', 'GRP00001', '结施-01', 'Signed', '张三', '李四', '王五', 'admin');
INSERT INTO "PrjTask" VALUES ('PRJ00001', '综合楼施工图', 'PRJ00000.PRJ00001');
INSERT INTO "DesignProject" VALUES ('PRJ00001', '综合楼', 'PRJ00000.PRJ00001');
INSERT INTO "PrjUserAndRole" VALUES
  ('PUR00001', 'PRJ00000', 'PRJ00001', 'Task', 'USR00001', 'admin', 'ROL00001', '校核人', 'User', 'PRJ00001', 'PRJ00001'),
  ('PUR00002', 'PRJ00000', 'PRJ00001', 'Task', 'USR00002', 'zhangsan', 'ROL00002', '设计人', 'User', 'PRJ00001', 'PRJ00001');

-- The office-automation database that TaskBusOld reads for 签报 (FENTALOR_BeOfficeAuto..OfficeAutoVise).
CREATE SCHEMA fentalor_beofficeauto;
CREATE TABLE fentalor_beofficeauto.officeautovise ("Id" varchar(40) PRIMARY KEY, fileurgency varchar(20));
INSERT INTO fentalor_beofficeauto.officeautovise VALUES ('OAV00001', '特急');

-- admin also holds the role PRO00001 in the department PRO00002 (SameDept: department.role)
INSERT INTO "OgUserProperty" ("UserId", "Property") VALUES ('USR00001', 'PRO00002.PRO00001');

UPDATE "IdFactory" SET "CurrentValue" = 100 WHERE "IdKey" IN ('System.WfFlow', 'System.WfTask', 'System.WfWorkList');
