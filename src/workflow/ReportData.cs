/*
 * Carries one document's identifying fields together with its report tables; ReportDataTable has
 * the same name-to-table shape as the dictionary that ReportViewer.GetReportData returns.
 */
using System.Collections.Generic;
using System.Data;

namespace WorkFlow
{
    public class ReportData
    {
        public string ReportPath { get; set; }

        public string DocumentId { get; set; }

        public string DocumentNo { get; set; }

        public string DocumentDate { get; set; }

        public string DivisionId { get; set; }

        public string DivisionName { get; set; }

        public string FunctionId { get; set; }

        public string FunctionName { get; set; }

        public string DocumentType { get; set; }

        public string EnquiryId { get; set; }

        public Dictionary<string, DataTable> ReportDataTable { get; set; }
    }
}
