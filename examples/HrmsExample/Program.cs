// Example of Kingdee.ERP.HRMS.dll against the database in App.config (hrms on 127.0.0.1:54329):
// stores a form parsed from an HTML file and prints its exported XML and one stored input value,
// then imports a process definition XML, clones it as the next version and drops the clone.
// Usage: mono HrmsExample.exe [form.html] [process.xml]
using System;
using System.Data;
using System.IO;
using System.Xml;
using Kingdee.ERP.HRMS.Base.Workflow;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Form;

class Program
{
    static void Main(string[] args)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // The two arguments are optional and default to files in the executable's directory. A
        // second argument needs a first.
        string htmlFile = args.Length > 0 ? args[0] : Path.Combine(dir, "leave-form.html");
        string processFile = args.Length > 1 ? args[1] : Path.Combine(dir, "leave-process.xml");

        XmlDocument formXml = new XmlDocument();
        // This is a skeleton form whose Name becomes the HTML file name without extension.
        // FormParser then fills the HTMLCODE element from the HTML text.
        formXml.LoadXml("<FORM><HEADER><Name></Name><Layout /><Description>parsed from HTML</Description></HEADER><HTMLCODE /></FORM>");
        formXml.SelectSingleNode("/FORM/HEADER/Name").InnerText = Path.GetFileNameWithoutExtension(htmlFile);
        new FormParser().Parse(File.ReadAllText(htmlFile), (XmlElement)formXml.SelectSingleNode("/FORM/HTMLCODE"));
        // The id returned here is the key the query below uses to read the stored form back.
        Guid formId = new FormRuleService().CreateForm(formXml);
        Console.WriteLine("Stored form " + formId + " from " + htmlFile);

        DataTable forms;
        DbUtils.RunSelectCommand("SELECT * FROM Frm_Forms WHERE Id = ?", out forms, DbUtils.MakeGuidInParam("Id", formId));
        // The Id filter selects one row, so [0] is that form. AllItems and Items give two separate
        // counts: every item, and those at the root.
        Form form = new FormCollection(forms)[0];
        Console.WriteLine("Loaded '" + form.Name + "': " + form.AllItems.Count + " items, " + form.Items.Count + " at the root. Exported:");
        Console.WriteLine(form.ToXml());

        HtmlControl applicant = (HtmlControl)FormItemFactory.Instance.GetFormItem(HtmlInputControlFactory.Instance.GetFormItemId(form, "applicant"));
        // A new activity instance id keys the stored value, so GetInputValue must be given the
        // same id to read it back.
        Guid activityInstanceId = Guid.NewGuid();
        HtmlInputControlFactory.Instance.SetInputValue(applicant, activityInstanceId, "Zhang San");
        Console.WriteLine("Input 'applicant' (" + applicant.Name + ") holds '" + applicant.GetInputValue(activityInstanceId) + "' for activity instance " + activityInstanceId);

        WorkflowEnactmentRuleService service = new WorkflowEnactmentRuleService();
        XmlDocument processXml = new XmlDocument();
        processXml.Load(processFile);
        Guid processId = service.CreateProcess(processXml);
        Console.WriteLine("Imported process " + Describe(processId) + " from " + processFile);
        // CloneProcess returns a new id, and Describe shows its version next to the original's.
        // After DropProcess, Describe finds no row and prints "(no longer stored)".
        Guid cloneId = service.CloneProcess(processId);
        Console.WriteLine("Cloned it as " + Describe(cloneId));
        service.DropProcess(cloneId);
        Console.WriteLine("Dropped the clone: " + Describe(cloneId));
    }

    static string Describe(Guid processId)
    {
        DataTable dt;
        // The two subqueries count activities and transitions per process, so one row carries
        // everything Describe prints.
        DbUtils.RunSelectCommand(@"SELECT p.Name, p.Version,
                (SELECT count(*) FROM Wf_Activities a WHERE a.ProcessId = p.Id) AS Activities,
                (SELECT count(*) FROM Wf_Transitions t WHERE t.ProcessId = p.Id) AS Transitions
            FROM Wf_Processes p WHERE p.Id = ?", out dt, DbUtils.MakeGuidInParam("Id", processId));
        if (dt.Rows.Count == 0)
            return processId + " (no longer stored)";
        DataRow r = dt.Rows[0];
        return processId + " '" + r["Name"] + "' version " + r["Version"] + ", " + r["Activities"] + " activities, " + r["Transitions"] + " transitions";
    }
}
