-- Schema of the HRMS library (src/Kingdee/ERP/HRMS): form definitions (Frm_*) and workflow
-- process definitions with their run-time state (Wf_*, HRMS_*). Names are unquoted, so the
-- mixed spellings in the code's SQL (Wf_processes, ID/Id) fold to one table or column.
-- Bit columns are smallint: the code writes them both as bits and as 0/1 integers.

-- T-SQL ISNULL(value, replacement), as the form SQL calls it.
CREATE FUNCTION isnull(anyelement, anyelement) RETURNS anyelement
    LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';

-- Forms
CREATE TABLE Frm_Forms (Id uuid PRIMARY KEY, Name varchar(50), Layout varchar(2000), Description varchar(500), IsValid int DEFAULT 1);
CREATE TABLE Frm_FormItems (Id uuid PRIMARY KEY, FormId uuid, Type_ int, ParentId uuid, Sequence int, Name varchar(50),
    Layout varchar(500), Description varchar(500), DataSourceType int, AllowNull int, InputMode int, IsAllowModify int,
    KeyDataID uuid, InputDataType int, ReferenceType int, SystemRefObject uuid, SystemTableField varchar(50), SystemText varchar(100));
CREATE INDEX Frm_FormItems_FormId ON Frm_FormItems (FormId);
CREATE INDEX Frm_FormItems_ParentId ON Frm_FormItems (ParentId);
CREATE TABLE Frm_FormItemAttributes (FormItemId uuid, AttrName varchar(50), AttrValue varchar(500));
CREATE INDEX Frm_FormItemAttributes_FormItemId ON Frm_FormItemAttributes (FormItemId);
CREATE TABLE Frm_FormItemActivities (FormItemId uuid, ActivityId uuid, AllowRead smallint, AllowEdit smallint);
CREATE TABLE Frm_FormItemValues (FormItemId uuid, ActivityInsId uuid, InputValue text);
CREATE TABLE Frm_Literals (Id uuid PRIMARY KEY, Text text);
CREATE TABLE Frm_HtmlControls (Id uuid PRIMARY KEY, Disabled smallint, Style varchar(500), TagName varchar(50));
CREATE TABLE Frm_HtmlContainerControls (Id uuid PRIMARY KEY, InnerHtml text);
CREATE TABLE Frm_HtmlGenericControls (Id uuid PRIMARY KEY, InnerHtml text);
CREATE TABLE Frm_HtmlImages (Id uuid PRIMARY KEY, Align varchar(50), Alt varchar(50), Border int, Height varchar(50), Src varchar(500), Width varchar(50));
CREATE TABLE Frm_HtmlInputControls (Id uuid PRIMARY KEY, InputType varchar(50), InputValue text, InputName varchar(50));
CREATE TABLE Frm_HtmlInputCheckBoxes (Id uuid PRIMARY KEY, Checked smallint);
CREATE TABLE Frm_HtmlInputRadioButtons (Id uuid PRIMARY KEY, Checked smallint, InputValue varchar(50));
CREATE TABLE Frm_HtmlInputTexts (Id uuid PRIMARY KEY, MaxLength int, ControlSize int, InputValue varchar(50));
CREATE TABLE Frm_HtmlInputFiles (Id uuid PRIMARY KEY, MaxLength int, ControlSize int, Accept varchar(50));
CREATE TABLE Frm_HtmlSelects (Id uuid PRIMARY KEY, DataMember varchar(50), DataSource varchar(50), DataTextField varchar(50),
    DataValueField varchar(50), Multiple smallint, SelectedIndex int, ControlSize int);
CREATE TABLE Frm_HtmlTables (Id uuid PRIMARY KEY, Align varchar(50), BgColor varchar(50), Border varchar(50), BorderColor varchar(50),
    Height varchar(50), Width varchar(50), CellPadding int, CellSpacing int);
CREATE TABLE Frm_HtmlTableRows (Id uuid PRIMARY KEY, Align varchar(50), BgColor varchar(50), BorderColor varchar(50), Height varchar(50), VAlign varchar(50));
CREATE TABLE Frm_HtmlTableCells (Id uuid PRIMARY KEY, Align varchar(50), BgColor varchar(50), BorderColor varchar(50), Height varchar(50),
    VAlign varchar(50), Width varchar(50), ColSpan int, RowSpan int, NoWrap smallint);
CREATE TABLE Frm_HtmlTextAreas (Id uuid PRIMARY KEY, TextCols int, TextRows int, InputValue text);
CREATE TABLE Frm_ReferenceItems (Id uuid PRIMARY KEY, ReferenceType int, ReferenceDesc varchar(3000));
CREATE TABLE Frm_WebControls (Id uuid PRIMARY KEY, AccessKey varchar(50), BackColor varchar(50), BoderStyle varchar(50), BoderWidth varchar(50),
    ControlStyle varchar(500), CssClass varchar(50), Enabled smallint, Font varchar(50), ForeColor varchar(50), Height varchar(50),
    Style varchar(500), TabIndex int, TagName varchar(50), ToolTip varchar(500), Width varchar(50));

-- Process definitions (Id first where the code reads SELECT * through a scalar)
CREATE TABLE Wf_ProcessPackages (Id uuid PRIMARY KEY, Name varchar(50), Description varchar(500), CreationTime timestamp);
CREATE TABLE Wf_ProcessCategories (Id uuid PRIMARY KEY, Name varchar(50), Description varchar(500));
CREATE TABLE Wf_Processes (Id uuid PRIMARY KEY, PackageId uuid, AuthorId uuid, StartActivityId uuid, ResponsibleId uuid, Name varchar(50),
    PublicationStatus int, IsCrossCompany smallint, Version int, Layout text, DataSchema text, Description varchar(500),
    CreationTime timestamp, FormId uuid, OwnerType varchar(50));
CREATE TABLE Wf_ProcessGagoryMembers (CategoryId uuid, ProcessId uuid);
CREATE TABLE Wf_ProcessAttributes (ProcessId uuid, AttributeKey varchar(50), AttributeValue varchar(3000), DataType int);
CREATE TABLE Wf_ProcesseVariants (Id uuid PRIMARY KEY, ProcessId uuid, DataType int, Name varchar(50), Name_CHT varchar(50), Name_EN varchar(50), DefaultValue text);
CREATE TABLE Wf_Participants (Id uuid PRIMARY KEY, ProcessId uuid, ParticipantType int, ParticipantId uuid, Name varchar(50), Description varchar(500));
CREATE TABLE Wf_Activities (Id uuid PRIMARY KEY, ProcessId uuid, StartMode int, FinishMode int, ActivityType int, InstanceMode int,
    Name varchar(50), Duration int, Priority int, DurationUnit int, Layout text, Description varchar(500));
CREATE TABLE Wf_ActivityParticipants (ActivityId uuid, ParticipantId uuid, Description varchar(500));
CREATE TABLE Wf_ActivityAttributes (ActivityId uuid, AttributeKey varchar(50), AttributeValue varchar(3000), DataType int, ProcessID uuid);
CREATE TABLE Wf_ActivityVaraints (Id uuid PRIMARY KEY, ActivityId uuid, Name varchar(50), DataType int, DefaultValue text);
CREATE TABLE Wf_WorkItemTemplates (Id uuid PRIMARY KEY, ActivityId uuid, Subject varchar(50), Content text);
CREATE TABLE Wf_Transitions (Id uuid PRIMARY KEY, FromActivityId uuid, ToActivityId uuid, ProcessId uuid, Name varchar(50), Label varchar(50),
    Layout text, Description varchar(500), IsBackTransition smallint);
CREATE TABLE Wf_TransitionConditions (Id uuid PRIMARY KEY, Name varchar(50), TransitionId uuid, ValidateExpress varchar(1000));
CREATE TABLE Wf_ProcessOverReceivers (ID uuid PRIMARY KEY, ProcessID uuid, ReceiverID uuid, ReceiverType int, Condition varchar(50), FIsCanViewBill int);

-- HR services
CREATE TABLE HRMS_Services (Id uuid PRIMARY KEY, Name varchar(50), Description varchar(500), HandlerID int, IsBuildIn int NOT NULL DEFAULT 0);
CREATE TABLE Wf_serviceVariants (Id uuid PRIMARY KEY, ServiceId uuid, DataType int, Name varchar(50), Name_CHT varchar(50), Name_EN varchar(50),
    DefaultValue text, IsAllowChange int);
CREATE TABLE HRMS_ServiceProcesses (ServiceId uuid, ProcessId uuid, OwnerId uuid, OwnerType int);
CREATE TABLE HRMS_Users (Id uuid PRIMARY KEY, Account varchar(50));
CREATE TABLE HRMS_UserGroups (Id uuid PRIMARY KEY, Name varchar(50));
CREATE TABLE t_Wf_DefProcess (FName varchar(50), FServiceID uuid);
CREATE TABLE HRMS_ServiceDatas_Main (Id uuid PRIMARY KEY, ProcInstId uuid, ServiceId uuid, ApplicantId uuid, BeginTime timestamp,
    Location varchar(50), Status int, DataId uuid);
CREATE TABLE HRMS_ServiceDatas_Detail (Id uuid PRIMARY KEY, MainDataId uuid, NodeId uuid, ActorId uuid, Sequence int, Feedback varchar(500),
    NodeStatus int, OperationTable varchar(50), OperationRowId uuid);

-- Run-time state
CREATE TABLE Wf_ProcessInstances (Id uuid PRIMARY KEY, DefinitionId uuid, InstanceData text, State int, CreationTime timestamp, InitiatorEmId uuid, FormData text);
CREATE TABLE Wf_ProcesseVariantInstances (Id uuid PRIMARY KEY, ProcessInstId uuid, DefinitionId uuid, InstanceValue text, CreationTime timestamp);
CREATE TABLE Wf_ProcesseInstActives (ProcessInstId uuid);
CREATE TABLE Wf_ActivityInstances (Id uuid PRIMARY KEY, DefinitionId uuid, ProcessInstId uuid, InstanceData text, State int, CreationTime timestamp,
    OperationTime timestamp, OperationType int, FormData text);
CREATE TABLE Wf_ActivityInstanceActors (ActivityInstId uuid, ActorId uuid);
CREATE TABLE Wf_ActivityVaraintInstances (Id uuid PRIMARY KEY, ActivityInstId uuid, DefinitionId uuid, InstanceValue text, CreationTime timestamp);
CREATE TABLE Wf_TransitionInstances (Id uuid PRIMARY KEY, DefinitionId uuid, ProcessInstId uuid, FromActivityInstId uuid, ToActivityInstId uuid, CreationTime timestamp);
CREATE TABLE Wf_WorkItems (Id uuid PRIMARY KEY, ActivityInstId uuid, Subject varchar(50), Content text, Status int, CreationTime timestamp, ExpiringTime timestamp);
CREATE TABLE Wf_WorkItemParticipants (WorkItemId uuid, ParticipantId uuid);

-- The process SQL names Wf_Processes with the T-SQL owner prefix dbo.
CREATE SCHEMA dbo;
CREATE VIEW dbo.Wf_Processes AS SELECT * FROM public.Wf_Processes;
