using System;
using System.Data;
using System.Linq;
using System.Xml;
using Kingdee.ERP.HRMS.Data;
using Kingdee.ERP.HRMS.Form;
using Xunit;

// The tests count rows across whole tables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HrmsTests
{
    /// <summary>Queries of the test database (hrms on 127.0.0.1:54329, see App.config).</summary>
    static class Db
    {
        public static int Count(string sql, params Guid[] ids)
        {
            return DbUtils.GetInt32Value(DbUtils.RunScalarCommand(sql, ids.Select(id => DbUtils.MakeGuidInParam("Id", id)).ToArray()));
        }

        public static object Scalar(string sql, params Guid[] ids)
        {
            return DbUtils.RunScalarCommand(sql, ids.Select(id => DbUtils.MakeGuidInParam("Id", id)).ToArray());
        }

        /// <summary>Rows in every table of the form definitions.</summary>
        public static int FormRows()
        {
            return Count(@"SELECT (SELECT count(*) FROM Frm_Forms) + (SELECT count(*) FROM Frm_FormItems) + (SELECT count(*) FROM Frm_FormItemAttributes)
                + (SELECT count(*) FROM Frm_FormItemActivities) + (SELECT count(*) FROM Frm_Literals) + (SELECT count(*) FROM Frm_HtmlControls)
                + (SELECT count(*) FROM Frm_HtmlContainerControls) + (SELECT count(*) FROM Frm_HtmlGenericControls) + (SELECT count(*) FROM Frm_HtmlImages)
                + (SELECT count(*) FROM Frm_HtmlInputControls) + (SELECT count(*) FROM Frm_HtmlInputCheckBoxes) + (SELECT count(*) FROM Frm_HtmlInputRadioButtons)
                + (SELECT count(*) FROM Frm_HtmlInputTexts) + (SELECT count(*) FROM Frm_HtmlInputFiles) + (SELECT count(*) FROM Frm_HtmlSelects)
                + (SELECT count(*) FROM Frm_HtmlTextAreas)");
        }

        /// <summary>Parses the HTML into form XML and stores it, as a caller of the library does.</summary>
        public static Guid StoreForm(string html)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<FORM><HEADER><Name>test</Name><Layout>l</Layout><Description>d</Description></HEADER><HTMLCODE /></FORM>");
            new FormParser().Parse(html, (XmlElement)doc.SelectSingleNode("/FORM/HTMLCODE"));
            return new FormRuleService().CreateForm(doc);
        }

        public static Form LoadForm(Guid formId)
        {
            DataTable dt;
            DbUtils.RunSelectCommand("SELECT * FROM Frm_Forms WHERE Id = ?", out dt, DbUtils.MakeGuidInParam("Id", formId));
            return new FormCollection(dt)[0];
        }
    }
}
