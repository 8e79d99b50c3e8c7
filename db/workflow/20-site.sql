-- Workflow web site: the flow definitions, users and roles, and the framework's tables (src/Goodway/Data:
-- DbEnum, IdFactory; src/Goodway/Web: SysLog). Names are quoted in mixed case: the data layer
-- (Goodway.Data.DbAccess) quotes the pages' unquoted identifiers to match, so result columns keep their case.

-- Flow definitions (customformflowdefine/*, WfBasic, WfFlowChart). State Create/Publish/Pause;
-- LayoutDefine is the drawn definition (XML), LogicDefine the published one.
CREATE TABLE "WfDefine" (
  "Id" varchar(40) PRIMARY KEY, "Name" varchar(200), "State" varchar(20), "Type" varchar(40), "System" varchar(100),
  "FlowKey" varchar(100), "Grade" varchar(20), "Description" varchar(1000), "IsTmpl" varchar(1),
  "LayoutDefine" text, "LogicDefine" text
);

-- Organisation: users, properties (departments and roles) by type, and who holds which property.
-- OgUserProperty.Property is a property Id, or "department.role" for a role held within a department.
CREATE TABLE "OgUser" ("Id" varchar(40) PRIMARY KEY, "UserName" varchar(100) NOT NULL);
CREATE TABLE "OGPropertyType" ("Id" varchar(40) PRIMARY KEY, "Name" varchar(100));
CREATE TABLE "OgProperty" ("Id" varchar(40) PRIMARY KEY, "Name" varchar(100), "PropertyType" varchar(40));
CREATE TABLE "OgUserProperty" ("UserId" varchar(40), "Property" varchar(100), PRIMARY KEY ("UserId", "Property"));

-- Choice lists of Goodway.Data.DbEnum.
CREATE TABLE "DbEnum" ("EnumKey" varchar(100), "EnumText" varchar(100), "EnumValue" varchar(100), "OrderNo" int);

-- Id numbering of Goodway.Data.IdFactory: Prefix + CurrentValue, zero-padded to IdLength characters.
CREATE TABLE "IdFactory" ("IdKey" varchar(100) PRIMARY KEY, "Prefix" varchar(20), "CurrentValue" int NOT NULL, "IdLength" int NOT NULL);

-- Requests of pages with AllowLog (Goodway.Web.PageBase).
CREATE TABLE "SysLog" ("UserId" varchar(40), "Page" varchar(500), "Action" varchar(100), "LogTime" timestamp);

INSERT INTO "OgUser" VALUES ('USR00001', 'admin'), ('USR00002', 'zhangsan');
INSERT INTO "OGPropertyType" VALUES ('PTE00001', '部门'), ('PTE00002', '角色');
INSERT INTO "OgProperty" VALUES ('PRO00001', '系统管理员', 'PTE00002'), ('PRO00002', '技术部', 'PTE00001');
INSERT INTO "OgUserProperty" VALUES ('USR00001', 'PRO00001'), ('USR00001', 'PRO00002'), ('USR00002', 'PRO00002');

INSERT INTO "DbEnum" VALUES
  ('System.System', '办公', 'Office', 1), ('System.System', '项目', 'ProjectAuditFlow', 2),
  ('WorkFlow.SubmitType', '同意', 'T', 1), ('WorkFlow.RejectType', '不同意', 'F', 1);

INSERT INTO "IdFactory" VALUES
  ('System.WfFlowDefine', 'WFD', 100, 8), ('System.WfAudit', 'AUD', 0, 8), ('System.WfConsignList', 'WCS', 0, 8),
  ('System.WfFlow', 'FLW', 0, 8), ('System.WfTask', 'TSK', 0, 8), ('System.WfWorkList', 'WKL', 0, 8),
  ('System.Message', 'MSG', 0, 8);
