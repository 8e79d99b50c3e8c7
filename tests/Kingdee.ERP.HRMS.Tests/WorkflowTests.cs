/*
 * Tests the workflow definition and run-time services against the test database by checking Wf_
 * and HRMS_ tables with direct SQL. ProcessXml is a sample definition with a header attribute, a
 * variable, three participants of different types, two activities and two transitions.
 * CreateProcess imports it, and other tests build or change single parts through
 * WorkflowEnactmentRuleService and WorkflowExecuteRuleService. Cleanup is checked two ways:
 * ProcessRows sums the rows keyed by one process id, and OrphanRows counts child rows whose parent
 * is gone, compared before and after because the shared database may already hold orphans. Names
 * that must be unique in a table get random hex suffixes.
 */
using System;
using System.Collections;
using System.Xml;
using Kingdee.ERP.HRMS.Base.Workflow;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Form;
using Xunit;

namespace HrmsTests
{
    public class WorkflowTests
    {
        /// <summary>
        /// The id that the participant name "admin" is expected to resolve to (see the import and
        /// participant tests). It is also used as the owner, initiator and actor of run-time rows.
        /// </summary>
        static readonly Guid Admin = new Guid("00000000-0000-0000-0000-0000000000a1");
        /// <summary>
        /// The PackageId a process is expected to get when it is created without a package:
        /// Guid.Empty in the call, or no package in the XML.
        /// </summary>
        static readonly Guid Global = new Guid("00000000-0000-0000-0000-000000000001");

        /// <summary>
        /// Activity participants refer to process participants by Name, which gives three links in
        /// total (Administrator, Chosen, HR team). Responsible and StartActivity also name parts
        /// that are resolved to ids on import. The "Chosen" participant's ParticipantName matches
        /// the variable Approver. Header attributes use XML attributes while activity attributes
        /// use child elements, so both forms are read. The "&lt;" of the condition is escaped as
        /// &amp;lt; to keep the document valid.
        /// </summary>
        const string ProcessXml = @"<Process><Header><Name>Leave</Name><Description>d</Description><Version>1</Version><PublicationStatus>1</PublicationStatus>
  <Attributes><Item Key='Category' Value='Leave' DataType='0' /></Attributes>
  <Variant><Name>Approver</Name><DataType>0</DataType><DefaultValue>admin</DefaultValue></Variant>
  <Participant><Name>Administrator</Name><ParticipantType>2</ParticipantType><ParticipantName>admin</ParticipantName></Participant>
  <Participant><Name>HR team</Name><ParticipantType>3</ParticipantType><ParticipantName>HR</ParticipantName></Participant>
  <Participant><Name>Chosen</Name><ParticipantType>7</ParticipantType><ParticipantName>Approver</ParticipantName></Participant>
  <Responsible>HR team</Responsible><StartActivity>Apply</StartActivity></Header>
<Body>
  <Activity><Name>Apply</Name><ActivityType>1</ActivityType><Duration>1</Duration><DurationUnit>2</DurationUnit><Priority>3</Priority>
    <WorkItemTemplate><Subject>Leave</Subject><Content>Fill in</Content></WorkItemTemplate>
    <Attributes><Item><Key>Form</Key><Value>leave</Value></Item></Attributes>
    <Variant><Name>Days</Name><DataType>1</DataType><DefaultValue>1</DefaultValue></Variant>
    <Participant><Name>Administrator</Name></Participant></Activity>
  <Activity><Name>Approve</Name><ActivityType>2</ActivityType><Participant><Name>Chosen</Name></Participant><Participant><Name>HR team</Name></Participant></Activity>
  <Transition><From>Apply</From><To>Approve</To><Name>submit</Name><Condition><Name>ok</Name><ValidateExpress>Days &lt; 10</ValidateExpress></Condition></Transition>
  <Transition><From>Approve</From><To>Apply</To><Name>back</Name><IsBackTransition>true</IsBackTransition></Transition>
</Body></Process>";

        /// <summary>
        /// Replace changes every match, but only the header has the exact text
        /// &lt;Name&gt;Leave&lt;/Name&gt;, so the category attribute and the work item subject stay
        /// "Leave".
        /// </summary>
        static XmlDocument Xml(string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ProcessXml.Replace("<Name>Leave</Name>", "<Name>" + name + "</Name>"));
            return doc;
        }

        /// <summary>Rows of the process body and of its run-time state.</summary>
        static int ProcessRows(Guid id)
        {
            // Each of the seven subqueries has its own placeholder, so the same id is passed seven
            // times in order. Instances are found by DefinitionId, so a zero result also means no
            // instance of the process is left.
            return Db.Count(@"SELECT (SELECT count(*) FROM Wf_Processes WHERE Id = ?) + (SELECT count(*) FROM Wf_Activities WHERE ProcessId = ?)
                + (SELECT count(*) FROM Wf_Transitions WHERE ProcessId = ?) + (SELECT count(*) FROM Wf_Participants WHERE ProcessId = ?)
                + (SELECT count(*) FROM Wf_ProcesseVariants WHERE ProcessId = ?) + (SELECT count(*) FROM Wf_ProcessOverReceivers WHERE ProcessID = ?)
                + (SELECT count(*) FROM Wf_ProcessInstances WHERE DefinitionId = ?)", id, id, id, id, id, id, id);
        }

        static int OrphanRows()
        {
            // Counts rows in seven child tables whose parent activity, transition, process
            // instance or activity instance no longer exists. Table names such as
            // Wf_ActivityVaraints are used exactly as they appear in the database.
            return Db.Count(@"SELECT (SELECT count(*) FROM Wf_ActivityVaraints v WHERE NOT EXISTS (SELECT 1 FROM Wf_Activities a WHERE a.Id = v.ActivityId))
                + (SELECT count(*) FROM Wf_ActivityParticipants v WHERE NOT EXISTS (SELECT 1 FROM Wf_Activities a WHERE a.Id = v.ActivityId))
                + (SELECT count(*) FROM Wf_WorkItemTemplates v WHERE NOT EXISTS (SELECT 1 FROM Wf_Activities a WHERE a.Id = v.ActivityId))
                + (SELECT count(*) FROM Wf_ActivityAttributes v WHERE NOT EXISTS (SELECT 1 FROM Wf_Activities a WHERE a.Id = v.ActivityId))
                + (SELECT count(*) FROM Wf_TransitionConditions v WHERE NOT EXISTS (SELECT 1 FROM Wf_Transitions a WHERE a.Id = v.TransitionId))
                + (SELECT count(*) FROM Wf_ActivityInstances v WHERE NOT EXISTS (SELECT 1 FROM Wf_ProcessInstances a WHERE a.Id = v.ProcessInstId))
                + (SELECT count(*) FROM Wf_WorkItems v WHERE NOT EXISTS (SELECT 1 FROM Wf_ActivityInstances a WHERE a.Id = v.ActivityInstId))");
        }

        static Guid ActivityId(Guid process, string name)
        {
            // The name is bound as an NVarChar of length 50 next to the process id, so activity
            // names must match exactly.
            return DbUtils.GetGuidValue(DbUtils.RunScalarCommand("SELECT Id FROM Wf_Activities WHERE ProcessId = ? AND Name = ?",
                DbUtils.MakeGuidInParam("ProcessId", process), DbUtils.MakeNVarCharInParam("Name", name, 50)));
        }

        [Fact]
        public void CreateProcessImportsTheWholeDefinition()
        {
            Guid id = new WorkflowEnactmentRuleService().CreateProcess(Xml("import"));

            // Db.Scalar returns object, so Assert.Equal compares boxed values, and the types must
            // match as well as the values.
            Assert.Equal(Global, Db.Scalar("SELECT PackageId FROM Wf_Processes WHERE Id = ?", id));
            Assert.Equal(ActivityId(id, "Apply"), Db.Scalar("SELECT StartActivityId FROM Wf_Processes WHERE Id = ?", id));
            // The ParticipantType 2 entry names "admin", and its stored ParticipantId is expected
            // to be the Admin id.
            Assert.Equal(Admin, Db.Scalar("SELECT ParticipantId FROM Wf_Participants WHERE ProcessId = ? AND ParticipantType = 2", id));
            Assert.Equal(3, Db.Scalar("SELECT Priority FROM Wf_Activities WHERE Id = ?", ActivityId(id, "Apply")));
            Assert.Equal(2, Db.Scalar("SELECT DurationUnit FROM Wf_Activities WHERE Id = ?", ActivityId(id, "Apply")));
            Assert.Equal("Days", Db.Scalar("SELECT Name FROM Wf_ActivityVaraints WHERE ActivityId = ?", ActivityId(id, "Apply")));
            // Three links: Administrator for Apply, and Chosen plus HR team for Approve.
            Assert.Equal(3, Db.Count("SELECT count(*) FROM Wf_ActivityParticipants p JOIN Wf_Activities a ON a.Id = p.ActivityId WHERE a.ProcessId = ?", id));
            Assert.Equal(1, Db.Count("SELECT count(*) FROM Wf_TransitionConditions c JOIN Wf_Transitions t ON t.Id = c.TransitionId WHERE t.ProcessId = ?", id));
            // The flag is stored as a short, and the expected value is cast to match because 1
            // boxed as an int would not equal it.
            Assert.Equal((short)1, Db.Scalar("SELECT IsBackTransition FROM Wf_Transitions WHERE ProcessId = ? AND Name = 'back'", id));
            // Importing the process is expected to also create one over-receiver row with
            // ReceiverType 0.
            Assert.Equal(1, Db.Count("SELECT count(*) FROM Wf_ProcessOverReceivers WHERE ProcessID = ? AND ReceiverType = 0", id));
            // The header's Category attribute is stored with its value "Leave".
            Assert.Equal("Leave", Db.Scalar("SELECT AttributeValue FROM Wf_ProcessAttributes WHERE ProcessId = ?", id));
            new WorkflowEnactmentRuleService().DropProcess(id);
        }

        [Fact]
        public void UpdateProcessReplacesTheBodyInPlace()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            Guid id = service.CreateProcess(Xml("replace"));
            int rows = ProcessRows(id);
            Guid oldApply = ActivityId(id, "Apply");

            service.UpdateProcess(id, Xml("replaced"));

            Assert.Equal("replaced", Db.Scalar("SELECT Name FROM Wf_Processes WHERE Id = ?", id));
            // The body is replaced in place: the same process id and the same total row count,
            // with no leftovers from the old body.
            Assert.Equal(rows, ProcessRows(id));
            Assert.Equal(1, Db.Count("SELECT count(*) FROM Wf_ProcessAttributes WHERE ProcessId = ?", id));
            // The rebuilt activities get new ids, so nothing can still point at the old Apply.
            Assert.NotEqual(oldApply, ActivityId(id, "Apply"));
            // Updating an unknown id throws a plain Exception with this exact message.
            Assert.Equal("Process not exist.", Assert.Throws<Exception>(() => service.UpdateProcess(Guid.NewGuid(), Xml("x"))).Message);
            service.DropProcess(id);
        }

        [Fact]
        public void HeaderFieldsAndAttributes()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            // Arguments are the package (Guid.Empty), owner, name, two settings, description,
            // version 1 and layout.
            Guid id = service.CreateProcess(Guid.Empty, Admin, "header", 0, false, "d", 1, "l");
            string name = "header" + Guid.NewGuid().ToString("N").Substring(0, 8);
            service.UpdateProcessInfo(id, Guid.Empty, Admin, name, 2, true, "d2", 5, "l2");
            service.ChangeProcessPulicationsStatus(id, 3);
            service.AddProcessAttribute(id, "k", "v", 0);
            // Updating an existing key replaces its value (v to w) instead of adding a second row.
            service.UpdateProcessAttribute(id, "k", "w", 1);
            Guid formId = new FormRuleService().CreateForm(Guid.Empty, "f", "d", "l");
            service.SetProcessForm(id, formId);

            Assert.Equal(Global, Db.Scalar("SELECT PackageId FROM Wf_Processes WHERE Id = ?", id));
            Assert.Equal(name, Db.Scalar("SELECT Name FROM Wf_Processes WHERE Id = ?", id));
            Assert.Equal(5, Db.Scalar("SELECT Version FROM Wf_Processes WHERE Id = ?", id));
            Assert.Equal(3, Db.Scalar("SELECT PublicationStatus FROM Wf_Processes WHERE Id = ?", id));
            Assert.Equal(1, Db.Count("SELECT count(*) FROM Wf_Processes WHERE Name = '" + name + "'"));
            Assert.Equal("w", Db.Scalar("SELECT AttributeValue FROM Wf_ProcessAttributes WHERE ProcessId = ?", id));
            Assert.Equal(formId, Db.Scalar("SELECT FormId FROM Wf_Processes WHERE Id = ?", id));
            // Only the link is removed: FormId becomes NULL (read back as DBNull.Value), and the
            // form itself is dropped separately at the end.
            service.RemoveProcessForm(id);
            service.RemoveProcessAttribute(id, "k");
            Assert.Equal(DBNull.Value, Db.Scalar("SELECT FormId FROM Wf_Processes WHERE Id = ?", id));
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_ProcessAttributes WHERE ProcessId = ?", id));
            service.DropProcess(id);
            new FormRuleService().DropForm(formId);
        }

        [Fact]
        public void CloneProcessMakesTheNextVersion()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            // The random suffix keeps this source's clones apart from those of earlier runs.
            Guid id = service.CreateProcess(Xml("clone" + Guid.NewGuid().ToString("N").Substring(0, 8)));
            Guid category = service.CreateProcessCategory("c", "d");
            service.AddProcessToCategory(category, id);

            Guid clone = service.CloneProcess(id);
            Guid second = service.CloneProcess(id);

            // The source has Version 1 from the XML. The test expects the second clone to get 3,
            // so each clone takes the version after the clones already made, not the source's
            // version plus one.
            Assert.Equal(3, Db.Scalar("SELECT Version FROM Wf_Processes WHERE Id = ?", second));
            Assert.Equal(2, Db.Count("SELECT count(*) FROM Wf_Activities WHERE ProcessId = ?", clone));
            // The cloned transition must point at the clone's own Approve activity, not the
            // source's.
            Assert.Equal(ActivityId(clone, "Approve"), Db.Scalar("SELECT ToActivityId FROM Wf_Transitions WHERE ProcessId = ? AND Name = 'submit'", clone));
            Assert.Equal(1, Db.Count("SELECT count(*) FROM Wf_ActivityVaraints WHERE ActivityId = ?", ActivityId(clone, "Apply")));
            // Category membership is copied with the process.
            Assert.Equal(1, Db.Count("SELECT count(*) FROM Wf_ProcessGagoryMembers WHERE ProcessId = ?", clone));
            Assert.Equal(ActivityId(clone, "Apply"), Db.Scalar("SELECT StartActivityId FROM Wf_Processes WHERE Id = ?", clone));
            Assert.Equal((short)1, Db.Scalar("SELECT IsBackTransition FROM Wf_Transitions WHERE ProcessId = ? AND Name = 'back'", clone));
            // The responsible and the participant links are the clone's own, and outlive the source.
            service.DropProcess(id);
            // The source has been dropped, so these checks show the clone's responsible and
            // participant rows are copies, not shared rows.
            Assert.Equal(Db.Scalar("SELECT Id FROM Wf_Participants WHERE ProcessId = ? AND Name = 'HR team'", clone), Db.Scalar("SELECT ResponsibleId FROM Wf_Processes WHERE Id = ?", clone));
            Assert.Equal(3, Db.Count("SELECT count(*) FROM Wf_ActivityParticipants p JOIN Wf_Participants r ON r.Id = p.ParticipantId AND r.ProcessId = ? JOIN Wf_Activities a ON a.Id = p.ActivityId", clone));
            // DropProcess also accepts a comma-separated id string, with a trailing comma here.
            service.DropProcess(clone + "," + second + ",");
            service.DropProcessCategory(category);
        }

        [Fact]
        public void RefusedCreatesLeaveNoRows()
        {
            Guid id = Guid.NewGuid();
            XmlDocument doc = new XmlDocument();
            // The header Id fixes the id so ProcessRows can check it afterwards. The second
            // Replace matches only Approve's last participant and renames it to "nobody", which
            // names no participant of the process.
            doc.LoadXml(ProcessXml.Replace("<Header>", "<Header><Id>" + id + "</Id>").Replace("HR team</Name></Participant></Activity>", "nobody</Name></Participant></Activity>"));
            // The import is refused, and the count on the next line expects none of the rows
            // written before the failure to remain.
            Assert.Throws<Exception>(() => new WorkflowEnactmentRuleService().CreateProcess(doc, false));
            Assert.Equal(0, ProcessRows(id));

            int formRows = Db.FormRows();
            // rows=x cannot be read as a number. The test expects a FormatException and no new
            // form rows, including rows of the items before the textarea.
            Assert.Throws<FormatException>(() => Db.StoreForm("<p>a</p><input type=text name=a><textarea rows=x>t</textarea>"));
            Assert.Equal(formRows, Db.FormRows());
        }

        [Fact]
        public void DropProcessRemovesBodyInstancesAndForm()
        {
            int orphans = OrphanRows();
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            WorkflowExecuteRuleService execute = new WorkflowExecuteRuleService();
            Guid id = service.CreateProcess(Xml("drop"));
            Guid formId = new FormRuleService().CreateForm(Guid.Empty, "f", "d", "l");
            // Linking a form makes DropProcess responsible for deleting it, unlike
            // RemoveProcessForm in the header test.
            service.SetProcessForm(id, formId);
            Guid instance = execute.CreateProcessInstance(id, "data", 1);
            Guid activityInstance = execute.CreateActivityInstance(ActivityId(id, "Apply"), instance, "data", 1);
            execute.CreateWorkItem(activityInstance, "s", "c", 0, DateTime.Now);
            // Service data tied to the instance, which the drop is expected to remove too (last
            // assertion).
            service.CreateServiceData(instance, Guid.NewGuid(), Admin, DateTime.Now, "here", 0, Guid.NewGuid());

            service.DropProcess(id);

            Assert.Equal(0, ProcessRows(id));
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_ProcessAttributes WHERE ProcessId = ?", id));
            // An unchanged orphan count shows the activity instance and work item went with the
            // process instance.
            Assert.Equal(orphans, OrphanRows());
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Frm_Forms WHERE Id = ?", formId));
            Assert.Equal(0, Db.Count("SELECT count(*) FROM HRMS_ServiceDatas_Main WHERE ProcInstId = ?", instance));
        }

        [Fact]
        public void ActivitiesAreCreatedClonedAndDroppedWithTheirParts()
        {
            int orphans = OrphanRows();
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            Guid process = service.CreateProcess(Guid.Empty, Admin, "activities", 0, false, "d", 1, "l");
            Guid activity = service.CreateActivity(process, 0, 0, 1, 0, "a", 4, 5, 6, "l", "d");
            service.CreateActivityVariant(activity, 1, "v", "x");
            service.AddActivityAttribute(activity, "k", "v", 0);
            service.CreateWorkItemTemplate(activity, "s", "c");
            Guid clone = service.CloneActivity(activity, process);

            Assert.Equal(6, Db.Scalar("SELECT Priority FROM Wf_Activities WHERE Id = ?", clone));
            Assert.Equal(1, Db.Count("SELECT count(*) FROM Wf_ActivityVaraints WHERE ActivityId = ?", clone));
            // Dropping both activities by a comma-separated string must also remove their
            // variants, attributes and templates, or OrphanRows would rise.
            service.DropActivity(activity + "," + clone);
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_Activities WHERE ProcessId = ?", process));
            Assert.Equal(orphans, OrphanRows());
            service.DropProcess(process);
        }

        [Fact]
        public void TransitionsAndConditions()
        {
            int orphans = OrphanRows();
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            Guid id = service.CreateProcess(Xml("transitions"));
            // A loop from Apply back to Apply, added beside the two imported transitions.
            Guid transition = service.CreateTransition(ActivityId(id, "Apply"), ActivityId(id, "Apply"), id, "loop", "l", "d", false);
            Guid condition = service.CreateTransitionCondition(transition, "c", "1 = 1");
            // Cloning a condition into the same transition gives two conditions on it.
            service.CloneTransitionCondition(condition, transition);

            Assert.Equal(2, Db.Count("SELECT count(*) FROM Wf_TransitionConditions WHERE TransitionId = ?", transition));
            service.DropTransitionCondition(condition);
            service.DropTransition(transition);
            // Only the loop is gone; the two imported transitions remain.
            Assert.Equal(2, Db.Count("SELECT count(*) FROM Wf_Transitions WHERE ProcessId = ?", id));
            Assert.Equal(orphans, OrphanRows());
            service.DropProcess(id);
        }

        [Fact]
        public void ParticipantsAreResolvedByName()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            Guid process = service.CreateProcess(Guid.Empty, Admin, "participants", 0, false, "d", 1, "l");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Participant><Name> Boss </Name><ParticipantType>2</ParticipantType><ParticipantName>admin</ParticipantName></Participant>");

            Guid participant = service.CreateParticipant(process, doc.DocumentElement);
            // Leading and trailing spaces are trimmed from the name.
            Assert.Equal("Boss", Db.Scalar("SELECT Name FROM Wf_Participants WHERE Id = ?", participant));
            Assert.Equal(Admin, Db.Scalar("SELECT ParticipantId FROM Wf_Participants WHERE Id = ?", participant));
            doc.DocumentElement["ParticipantName"].InnerText = "nobody";
            // An unknown ParticipantName throws instead of storing a participant with no resolved
            // id.
            Assert.Throws<Exception>(() => service.CreateParticipant(process, doc.DocumentElement));
            service.DropParticipant(participant.ToString());
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_Participants WHERE ProcessId = ?", process));
            service.DropProcess(process);
        }

        [Fact]
        public void WorkItemTemplates()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            Guid activity = Guid.NewGuid();
            // The activity id need not exist; templates are stored by id alone.
            Guid template = service.CreateWorkItemTemplate(activity, "s", "c");
            Assert.Equal("c", Db.Scalar("SELECT Content FROM Wf_WorkItemTemplates WHERE ActivityId = ?", activity));
            service.DropWorkItemTemplate(template.ToString());
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_WorkItemTemplates WHERE ActivityId = ?", activity));
        }

        [Fact]
        public void ProcessVariablesAreUniqueByName()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            Guid process = service.CreateProcess(Guid.Empty, Admin, "variables", 0, false, "d", 1, "l");
            Guid first = service.CreateProcessVariant(process, 0, "v", "1");

            // A variable with an existing name returns the id of the existing row. This holds for
            // both overloads, the one with localized names too.
            Assert.Equal(first, service.CreateProcessVariant(process, 0, "v", "2"));
            Assert.Equal(first, service.CreateProcessVariant(process, 0, "v", "v_cht", "v_en", "3"));
            Guid other = service.CreateProcessVariant(process, 0, "w", "w_cht", "w_en", "4");
            Assert.Equal("w_en", Db.Scalar("SELECT Name_EN FROM Wf_ProcesseVariants WHERE Id = ?", other));
            service.DropProcessVariant(first);
            // Only the variable "w" is left after the first one is dropped.
            Assert.Equal(1, Db.Count("SELECT count(*) FROM Wf_ProcesseVariants WHERE ProcessId = ?", process));
            service.DropProcess(process);
        }

        [Fact]
        public void PackagesAndCategories()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            string name = "pkg" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The package is dropped by name later, so the random suffix keeps earlier runs from
            // matching.
            Guid package = service.CreateProcessPackage(name, "d");
            Guid process = service.CreateProcess(package, Admin, "in package", 0, false, "d", 1, "l");
            Guid category = service.CreateProcessCategory("cat", "d");
            service.AddProcessToCategory(category, process);
            Assert.Equal(1, Db.Count("SELECT count(*) FROM Wf_ProcessGagoryMembers WHERE CategoryId = ?", category));
            service.RemoveProcessFromCategory(category, process);
            service.DropProcessCategory(category);
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_ProcessGagoryMembers WHERE CategoryId = ?", category));

            // Processes are dropped before their package is removed.
            service.DropPackageAllProcess(package);
            service.DropProcessPackage(name);
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_Processes WHERE Id = ?", process));
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_ProcessPackages WHERE Id = ?", package));
        }

        [Fact]
        public void ServicesAreDroppedUnlessInUseOrBuiltIn()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            Guid id = service.CreateService("leave", "d", 1);
            service.UpdateService(id, "leave2", "d2");
            service.CreateProcessServiceVariant(id, 0, "v", "a default value longer than sixteen");
            Guid copy = service.CreateService("copy", "d", 1);
            service.CloneProcessServiceVariant(id, copy);
            Assert.Equal("a default value longer than sixteen", Db.Scalar("SELECT DefaultValue FROM Wf_serviceVariants WHERE ServiceId = ?", copy));

            DbUtils.RunCommand("INSERT INTO t_Wf_DefProcess (FName, FServiceID) VALUES ('p', ?)", DbUtils.MakeGuidInParam("Id", id));
            // A t_Wf_DefProcess row refers to the service, so dropping it is refused. The test
            // expects the message to contain the count 1, set off by spaces.
            Assert.Contains(" 1 ", Assert.Throws<ApplicationException>(() => service.DropService(id)).Message);
            DbUtils.RunCommand("DELETE FROM t_Wf_DefProcess WHERE FServiceID = ?", DbUtils.MakeGuidInParam("Id", id));
            DbUtils.RunCommand("UPDATE HRMS_Services SET IsBuildIn = 1 WHERE Id = ?", DbUtils.MakeGuidInParam("Id", copy));
            // A service marked IsBuildIn is refused as well. The flag is reset afterwards so the
            // final drop can succeed.
            Assert.Throws<ApplicationException>(() => service.DropService(copy));
            DbUtils.RunCommand("UPDATE HRMS_Services SET IsBuildIn = 0 WHERE Id = ?", DbUtils.MakeGuidInParam("Id", copy));

            // Both services are dropped in one comma-separated call, and their variants go with
            // them.
            service.DropService(id + "," + copy);
            Assert.Equal(0, Db.Count("SELECT count(*) FROM HRMS_Services WHERE Id = ? OR Id = ?", id, copy));
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_serviceVariants WHERE ServiceId = ? OR ServiceId = ?", id, copy));
        }

        [Fact]
        public void ServiceProcessesPerOwner()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            // All ids are random. None of these calls needs the service, processes or owners to
            // exist.
            Guid serviceId = Guid.NewGuid(), owner = Guid.NewGuid(), p1 = Guid.NewGuid(), p2 = Guid.NewGuid(), p3 = Guid.NewGuid();
            service.CreateServiceProcess(serviceId, p1, owner, 1);
            service.CreateProcessOwner(serviceId, p2, Guid.NewGuid(), 2);
            // The owner's row is moved to p3 instead of a new row being added, so p3 has exactly
            // one row.
            service.UpdateServiceProcess(serviceId, p3, owner, 1);
            Assert.Equal(1, Db.Count("SELECT count(*) FROM HRMS_ServiceProcesses WHERE ProcessId = ?", p3));
            // Rows that point at p2 or p3 are pointed at p1, giving two.
            service.UpdateProcess(new[] { p2, p3 }, p1);
            Assert.Equal(2, Db.Count("SELECT count(*) FROM HRMS_ServiceProcesses WHERE ProcessId = ?", p1));
            service.DeleteProcessOwner(owner, serviceId);
            Assert.Equal(1, Db.Count("SELECT count(*) FROM HRMS_ServiceProcesses WHERE ServiceId = ?", serviceId));
            DbUtils.RunCommand("DELETE FROM HRMS_ServiceProcesses WHERE ServiceId = ?", DbUtils.MakeGuidInParam("Id", serviceId));
        }

        [Fact]
        public void ApplicationDataAndItsDetails()
        {
            WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
            Guid main = service.CreateServiceData(Guid.NewGuid(), Guid.NewGuid(), Admin, new DateTime(2024, 5, 6, 14, 30, 0), "here", 0, Guid.NewGuid());
            service.SetServiceDataStatus(main, 2);
            Guid detail = service.CreateServiceDataDetail(main, Guid.NewGuid(), Admin, 1, "ok", 0, "t", Guid.NewGuid());
            service.UpdateServiceDataDetail(detail, "fine", 1, "t", Guid.NewGuid());

            // The test expects the time of day (14:30) to be dropped from BeginTime.
            Assert.Equal(new DateTime(2024, 5, 6), Db.Scalar("SELECT BeginTime FROM HRMS_ServiceDatas_Main WHERE Id = ?", main));
            Assert.Equal(2, Db.Scalar("SELECT Status FROM HRMS_ServiceDatas_Main WHERE Id = ?", main));
            Assert.Equal("fine", Db.Scalar("SELECT Feedback FROM HRMS_ServiceDatas_Detail WHERE Id = ?", detail));
            // Dropping the main record by its id string also removes its detail rows.
            service.DropServiceData(main.ToString());
            Assert.Equal(0, Db.Count("SELECT count(*) FROM HRMS_ServiceDatas_Detail WHERE MainDataId = ?", main));
            Assert.Equal(0, Db.Count("SELECT count(*) FROM HRMS_ServiceDatas_Main WHERE Id = ?", main));
        }

        [Fact]
        public void ProcessInstancesAreCreatedChangedAndDropped()
        {
            WorkflowExecuteRuleService execute = new WorkflowExecuteRuleService();
            Guid definition = Guid.NewGuid();
            Guid instance = execute.CreateProcessInstance(definition, "data", 1);
            execute.SetProcessInstanceState(instance, 2);
            execute.SetProcessInstanceData(instance, "data2");
            execute.SetProcessInstanceFormData(instance, "<FORMDATA />");
            execute.SetProcessInstanceInitiator(instance, Admin);
            Guid variable = execute.CreateProcessVariantInstance(instance, Guid.NewGuid(), "v");
            execute.SetProcessVariantInstanceValue(variable, "w");

            Assert.Equal(2, Db.Scalar("SELECT State FROM Wf_ProcessInstances WHERE Id = ?", instance));
            Assert.Equal(Admin, Db.Scalar("SELECT InitiatorEmId FROM Wf_ProcessInstances WHERE Id = ?", instance));
            Assert.Equal("w", Db.Scalar("SELECT InstanceValue FROM Wf_ProcesseVariantInstances WHERE Id = ?", variable));
            // Instances are dropped by definition id, together with their variable instances.
            execute.DropProcesssAllInstance(definition);
            Assert.Equal(0, Db.Count("SELECT (SELECT count(*) FROM Wf_ProcessInstances WHERE Id = ?) + (SELECT count(*) FROM Wf_ProcesseVariantInstances WHERE ProcessInstId = ?)", instance, instance));
        }

        [Fact]
        public void ActivityInstancesWithActorsValuesAndWorkItems()
        {
            WorkflowExecuteRuleService execute = new WorkflowExecuteRuleService();
            Guid instance = execute.CreateProcessInstance(Guid.NewGuid(), "data", 1);
            Guid from = execute.CreateActivityInstance(Guid.NewGuid(), instance, "data", 1);
            Guid to = execute.CreateActivityInstance(Guid.NewGuid(), instance, "data", 1);
            execute.AddActorToActivityInstance(from, Admin);
            execute.SetActivityInstanceState(from, 3);
            execute.SetActivityInstanceOperationInfo(from, 1, DateTime.Now);
            execute.SetActivityInstanceFormData(from, "<FORMDATA />");
            execute.CreateActivityVariantInstance(from, Guid.NewGuid(), "v");
            execute.CreateTransitionInstance(Guid.NewGuid(), instance, from, to);
            Guid workItem = execute.CreateWorkItem(from, "s", "c", 0, DateTime.Now.AddDays(1));
            execute.SetWorkItemStatus(workItem, 1);
            execute.AssignWorkItemToUser(workItem, new[] { Admin, Guid.NewGuid() });
            // A form value is inserted directly for the activity instance so the drop can be shown
            // to remove form values too.
            DbUtils.RunCommand("INSERT INTO Frm_FormItemValues (FormItemId, ActivityInsId, InputValue) VALUES (?, ?, 'x')",
                DbUtils.MakeGuidInParam("FormItemId", Guid.NewGuid()), DbUtils.MakeGuidInParam("ActivityInsId", from));

            Assert.Equal(3, Db.Scalar("SELECT State FROM Wf_ActivityInstances WHERE Id = ?", from));
            // One WorkItemParticipants row is expected for each of the two assigned users.
            Assert.Equal(2, Db.Count("SELECT count(*) FROM Wf_WorkItemParticipants WHERE WorkItemId = ?", workItem));
            execute.ClearActorToActivityInstance(from);
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_ActivityInstanceActors WHERE ActivityInstId = ?", from));
            // Dropping the instance by id string must clear six kinds of dependent rows, which the
            // sum below checks in one query.
            execute.DropProcessInstance(instance.ToString());
            Assert.Equal(0, Db.Count(@"SELECT (SELECT count(*) FROM Wf_ActivityInstances WHERE ProcessInstId = ?) + (SELECT count(*) FROM Wf_WorkItems WHERE Id = ?)
                + (SELECT count(*) FROM Wf_WorkItemParticipants WHERE WorkItemId = ?) + (SELECT count(*) FROM Frm_FormItemValues WHERE ActivityInsId = ?)
                + (SELECT count(*) FROM Wf_ActivityVaraintInstances WHERE ActivityInstId = ?) + (SELECT count(*) FROM Wf_TransitionInstances WHERE ProcessInstId = ?)",
                instance, workItem, workItem, from, from, instance));
        }

        [Fact]
        public void OverReceiversAreRecordedOnce()
        {
            Guid process = Guid.NewGuid(), receiver = Guid.NewGuid();
            Guid id = ProcessOverReceiverDacc.CreateRecord(process, receiver, 1, "All");

            Assert.NotEqual(Guid.Empty, id);
            // A second record with the same process, receiver, type and scope is refused and
            // returns Guid.Empty.
            Assert.Equal(Guid.Empty, ProcessOverReceiverDacc.CreateRecord(process, receiver, 1, "All"));
            Assert.True(ProcessOverReceiverDacc.RecordIsExist(process, receiver, 1, "All"));
            // RecordIsExist matches all four values, so type 2 is not found.
            Assert.False(ProcessOverReceiverDacc.RecordIsExist(process, receiver, 2, "All"));
            // The instance method adds a different receiver to the same process, which survives
            // DeleteRecord on the next line.
            new ProcessOverReceiverDacc().CreateRecordX(process, Guid.NewGuid(), 2, "All", 1);
            ProcessOverReceiverDacc.DeleteRecord(id);
            // RecordIsExistX checks only process and receiver, so deleting this receiver's record
            // makes it false while the other record remains.
            Assert.False(ProcessOverReceiverDacc.RecordIsExistX(process, receiver));
            ProcessOverReceiverDacc.DeleteRecordOfProcess(process);
            Assert.Equal(0, Db.Count("SELECT count(*) FROM Wf_ProcessOverReceivers WHERE ProcessID = ?", process));
            // An empty process id is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => ProcessOverReceiverDacc.RecordIsExistX(Guid.Empty, receiver));
        }
    }
}
