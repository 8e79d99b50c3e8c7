-- Tables of the XML workflow engine (src/workflow/Workflow.cs). Unquoted names, so the engine's upper-case
-- SQL finds them. Callers create bags, consumers and step results; the engine updates bags and consumers
-- and writes history rows. Step ids and object ids are text; '' is stored as written.
CREATE TABLE T_EN_ARCHIVESBAG (
  ID NUMERIC(20) PRIMARY KEY,
  WORKFLOWID VARCHAR(100),
  STATE VARCHAR(100),          -- type of the current step (start, end, processing ...)
  PREVSTATE VARCHAR(100),      -- id of the step left last
  CURRENTSTATE VARCHAR(100),   -- id of the current step
  CURRENTOID VARCHAR(100),     -- current object of the step
  CONSUMERID VARCHAR(100)
);

CREATE TABLE T_EN_CONSUMER (
  CUSTOMER_ID VARCHAR(100) PRIMARY KEY,
  STATE VARCHAR(100)
);

-- Results that an object's actions got in a step: RESULT 'agree' or 'disagree'.
CREATE TABLE T_EN_WORKFLOW_STEP_ACTION (
  AID NUMERIC(20) NOT NULL,
  STEPID VARCHAR(20) NOT NULL,
  OID VARCHAR(20) NOT NULL,
  ACTIONID VARCHAR(100) NOT NULL,
  RESULT VARCHAR(20),
  PRIMARY KEY (AID, STEPID, OID, ACTIONID)
);

-- CURRENTSTEP: 1 for the latest row of a bag and step; the inserts leave it to this default.
CREATE TABLE T_EN_WORKFLOW_HISTORY (
  ID NUMERIC(20) PRIMARY KEY,
  AID NUMERIC(20) NOT NULL,
  OID VARCHAR(100),
  STEP VARCHAR(100),
  CURRENTSTEP NUMERIC(1) DEFAULT 1
);

CREATE SEQUENCE SEQ_WORKFLOW_HISTORY_ID;
