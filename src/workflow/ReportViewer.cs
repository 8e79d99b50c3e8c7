/*
 * Gathers the data tables for one workflow document's printed report, chosen by the document type
 * in rptType. The caller sets the rpt* properties first, then calls GetReportData. That method
 * copies the properties into request objects, runs the matching report queries, and returns the
 * results keyed by table name. Most types also add a division address or company table through
 * GetDivisionData, passing a type code of "COM", "MKT" or an empty string.
 */
using System;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using System.Collections.Generic;
using ERPApp.BE;
using ERPApp.BAL;


namespace WorkFlow
{
    public class ReportViewer
    {
        private DataTable dtResult1 = new DataTable();
        private ReportDocument rptDoc = new ReportDocument();

        public string rptEnqId { get; set; }

        public string rptId { get; set; }

        public string rptType { get; set; }

        public string rptNo { get; set; }

        public string rptDivisionId { get; set; }

        public string rptVersionNo { get; set; }

        /// <summary>
        /// Rebuilt by the invoice case as a comma-separated id list, so after that call it holds
        /// the computed value rather than the caller's.
        /// </summary>
        public string ITEMID { get; set; }

        /// <summary>
        /// A type matching no case returns an empty dictionary. Each case adds distinct keys, so
        /// Dictionary.Add never sees a duplicate within one call, and the same keys recur across
        /// cases, e.g. COMPANY_DIV_DTL or Mkt_Division_Address.
        /// </summary>
        public Dictionary<string, DataTable> GetReportData()
        {
            Dictionary<string, DataTable> pairs = new Dictionary<string, DataTable>();

            BE_DMS_REPORTS beRpt = new BE_DMS_REPORTS();
            BS_DMS_REPORTS bsRpt = new BS_DMS_REPORTS();

            //For INV_RA_Sheet -Getting Maximum Inward NO,Challan No,Division for DMS Report
            BE_INV_INDENT_HEADERS beMaxGrn = new BE_INV_INDENT_HEADERS();
            BS_INV_INDENT_HEADERS bsMaxGrn = new BS_INV_INDENT_HEADERS();
            BE_INV_REPORTS beINV = new BE_INV_REPORTS();
            BS_INV_REPORTS bsINV = new BS_INV_REPORTS();

            try
            {
                // The labels are matched exactly, so casing and spacing must agree with the
                // caller's value, e.g. "REPEAT OFS" versus "Repeat Order Finalization Sheet".
                switch (rptType)
                {
                    case "Department Indent":
                        DataSet dsIndent = new DataSet();
                        DataTable dtIndentRemark = new DataTable("INDENT_WF_REMARK");

                        beRpt.DOCUMENT_NO = rptNo;
                        beRpt.DIVISION_ID = rptDivisionId;
                        beRpt.VERSION_NO = rptVersionNo;

                        dsIndent = bsRpt.DMS_DepartmentIndentReport(beRpt);
                        dtIndentRemark = bsRpt.INV_INDENT_WF_REMARK(beRpt);

                        // The returned dataset must hold at least two tables, or indexing
                        // Tables[1] throws.
                        pairs.Add("INV_INDENT_NUMBER", dsIndent.Tables[0]);
                        pairs.Add("Inv_Pending_Qty", dsIndent.Tables[1]);
                        pairs.Add("INDENT_WF_REMARK", dtIndentRemark);
                        // The "COM" code selects company division details, while purchasing cases
                        // below pass "MKT".
                        pairs.Add("COMPANY_DIV_DTL", GetDivisionData(rptDivisionId, "COM"));

                        break;

                    case "Service Indent":
                        DataSet dsSer = new DataSet();
                        DataTable dtServiceRemark = new DataTable("INDENT_WF_REMARK");

                        beRpt.DOCUMENT_NO = rptNo;
                        beRpt.DIVISION_ID = rptDivisionId;
                        beRpt.VERSION_NO = rptVersionNo;

                        // The service indent result has no pending-quantity table, unlike the
                        // department indent, so only Tables[0] is used.
                        dsSer = bsRpt.DMS_ServiceIndentReport(beRpt);
                        dtServiceRemark = bsRpt.INV_INDENT_WF_REMARK(beRpt);

                        pairs.Add("INV_INDENT_NUMBER", dsSer.Tables[0]);
                        pairs.Add("INDENT_WF_REMARK", dtServiceRemark);
                        pairs.Add("COMPANY_DIV_DTL", GetDivisionData(rptDivisionId, "COM"));

                        break;

                    case "Auto Indent":
                        DataSet dsAutoIndent = new DataSet();

                        beRpt.DOCUMENT_NO = rptNo;
                        beRpt.DIVISION_ID = rptDivisionId;
                        beRpt.VERSION_NO = rptVersionNo;

                        // Shares the Inv_Pending_Qty key with the department indent but stores its
                        // header under INV_INDENT_AUTOTYPE.
                        dsAutoIndent = bsRpt.DMS_AutoIndentReport(beRpt);

                        pairs.Add("INV_INDENT_AUTOTYPE", dsAutoIndent.Tables[0]);
                        pairs.Add("Inv_Pending_Qty", dsAutoIndent.Tables[1]);
                        pairs.Add("COMPANY_DIV_DTL", GetDivisionData(rptDivisionId, "COM"));


                        break;


                    case "Enquiry":
                        DataTable dtpurEnq = new DataTable("PurEnqury");
                        string strSuplierCode = string.Empty;

                        // Only this case wraps the number in single quotes, e.g. E12 is sent as
                        // 'E12'; the supplier code is blanked so it does not narrow the query.
                        beRpt.DOCUMENT_NO = "'" + rptNo + "'";
                        beRpt.SUPPLIER_CODE = string.Empty;
                        beRpt.DIVISION_ID = rptDivisionId;
                        beRpt.VERSION_NO = rptVersionNo;

                        dtpurEnq = bsRpt.DMS_EnquiryReport(beRpt);

                        pairs.Add("PurEnqury", dtpurEnq);
                        pairs.Add("Mkt_Division_Address", GetDivisionData(rptDivisionId, "MKT"));
                        break;

                    case "Comparative Chart":
                        DataTable dtPur = new DataTable("Purchase_ComparativeReport");
                        DataTable dtCcRemark = new DataTable("CC_WF_REMARK");
                        DataTable dtTechnicalRemark = new DataTable("TECHNICAL_WF_REMARK");

                        beRpt.DOCUMENT_NO = rptNo;
                        // The comparative chart is the only case that also needs the enquiry id,
                        // taken from rptEnqId.
                        beRpt.ENQ_NO = rptEnqId;
                        beRpt.DIVISION_ID = rptDivisionId;
                        beRpt.VERSION_NO = rptVersionNo;

                        dtPur = bsRpt.DMS_ComparativeChartReport(beRpt);
                        dtCcRemark = bsRpt.CC_WF_REMARKS(beRpt);
                        dtTechnicalRemark = bsRpt.TECHNICAL_WF_REMARKS(beRpt);

                        pairs.Add("Purchase_ComparativeReport", dtPur);
                        pairs.Add("Mkt_Division_Address", GetDivisionData(rptDivisionId, "MKT"));
                        pairs.Add("CC_WF_REMARK", dtCcRemark);
                        pairs.Add("TECHNICAL_WF_REMARK", dtTechnicalRemark);
                        break;

                    // Three labels share one path, and the same request object is reused across
                    // the three calls.
                    case "Order Finalization Sheet":
                    case "REPEAT OFS":
                    case "Repeat Order Finalization Sheet":
                        beRpt.DIVISION_ID = rptDivisionId;

                        DataTable dtOfsIndent = new DataTable("PUR_OFS_IND_RPT");
                        DataTable dtOfsRemark = new DataTable("OFS_WF_REMARK");

                        beRpt.DOCUMENT_NO = rptNo;
                        beRpt.VERSION_NO = rptVersionNo;
                        // The second argument picks which part of the sheet is returned: INDENT,
                        // SUPPLIER or CC.
                        dtOfsIndent = bsRpt.DMS_OrderFinalizationSheetReport(beRpt, "INDENT");
                        pairs.Add("PUR_OFS_IND_RPT", dtOfsIndent);

                        DataTable dtOfsSupplier = new DataTable("PUR_OFS_ENQ_SUP");

                        beRpt.DOCUMENT_NO = rptNo;
                        beRpt.VERSION_NO = rptVersionNo;
                        dtOfsSupplier = bsRpt.DMS_OrderFinalizationSheetReport(beRpt, "SUPPLIER");
                        pairs.Add("PUR_OFS_ENQ_SUP", dtOfsSupplier);


                        DataTable dtOfsCc = new DataTable("PUR_OFS_CC_RPT");

                        beRpt.DOCUMENT_NO = rptNo;
                        beRpt.VERSION_NO = rptVersionNo;
                        dtOfsCc = bsRpt.DMS_OrderFinalizationSheetReport(beRpt, "CC");

                        // The remarks are read with the request as left by the CC call, which has
                        // the same number, division and version.
                        dtOfsRemark = bsRpt.OFS_WF_REMARKS(beRpt);


                        pairs.Add("PUR_OFS_CC_RPT", dtOfsCc);
                        pairs.Add("OFS_WF_REMARK", dtOfsRemark);
                        pairs.Add("Mkt_Division_Address", GetDivisionData(rptDivisionId, "MKT"));
                        break;

                    case "Purchase Order":
                        DataTable dtPuro = new DataTable("Purchase_receipt");

                        beRpt.DOCUMENT_NO = rptNo;
                        beRpt.DIVISION_ID = rptDivisionId;
                        beRpt.VERSION_NO = rptVersionNo;

                        dtPuro = bsRpt.DMS_PurchaseOrderReport(beRpt);
                        pairs.Add("Purchase_receipt", dtPuro);
                        pairs.Add("Mkt_Division_Address", GetDivisionData(rptDivisionId, "MKT"));
                        break;

                    case "Purchase Invoice/Debit Note/Credit Note":
                        // Reset first so the list never carries ids from an earlier call.
                        ITEMID = null;
                        DataTable dtFIN_PI_SCD = new DataTable("FIN_GRN_SCANNED_DOCUMENT");
                        DataSet dsPI = new DataSet();
                        DataTable dtInvRASheetRpt = new DataTable();

                        // No version number is set for invoices; the request keeps its default
                        // value.
                        beRpt.DIVISION_ID = rptDivisionId;
                        beRpt.DOCUMENT_NO = rptNo;


                        dtFIN_PI_SCD = bsRpt.DMS_PUR_GRN_SCANNED_DOCUMENT(beRpt);
                        // Joins the first column of each scanned-document row, e.g. rows 5, 9 and
                        // 12 give "5,9,12"; with no rows ITEMID stays null and null is passed on.
                        for (int i = 0; i < dtFIN_PI_SCD.Rows.Count; i++)
                        {
                            if (ITEMID == null)
                            {
                                ITEMID = dtFIN_PI_SCD.Rows[i][0].ToString();
                            }
                            else
                            {
                                ITEMID += "," + dtFIN_PI_SCD.Rows[i][0].ToString();
                            }
                        }
                        beINV.ITEM_ID = ITEMID;

                        dsPI = bsINV.INV_RA_RPT(beINV);

                        pairs.Add("FIN_GRN_SCANNED_DOCUMENT", dtFIN_PI_SCD);
                        // Only the first table of the returned dataset is used.
                        pairs.Add("INV_RA", dsPI.Tables[0]);

                        break;

                    case "INVENTORY TRANSACTIONS":

                        BE_INV_REQ_TRANSACTION_HEADERS beInvTrans = new BE_INV_REQ_TRANSACTION_HEADERS();
                        beInvTrans.DIVISION_ID = rptDivisionId;

                        string strTransId = string.Empty;
                        DataTable dtHeaderTransDetails = new DataTable();

                        // A null rptNo also passes this test. A number with no matching header
                        // makes Rows[0] throw. With an empty number, the header table stays empty
                        // and the lines are queried with an empty header id.
                        if (rptNo != string.Empty)
                        {
                            beInvTrans.DOC_NUMBER = rptNo;
                            dtHeaderTransDetails = bsINV.INV_TRAN_RPT_GEN_SELBY_DOCNUM(beInvTrans);

                            //Assinging Selected Doc. No. HeaderID
                            strTransId = dtHeaderTransDetails.Rows[0]["TRANS_HEADER_ID"].ToString();
                        }

                        DataTable dtLineTransDetails = new DataTable();
                        beInvTrans.TRANS_HEADER_ID = strTransId;
                        beInvTrans.DIVISION_ID = rptDivisionId;
                        dtLineTransDetails = bsINV.INV_TRAN_RPT_GEN_SELBY_HEADID(beInvTrans);
                        // An empty type code is passed here, unlike the "COM" and "MKT" codes used
                        // above.
                        pairs.Add("COMPANY_DIV_DTL", GetDivisionData(rptDivisionId,""));

                        pairs.Add("INV_REQ_TRANSACTION_HEADER", dtHeaderTransDetails);
                        pairs.Add("INV_REQ_TRANSACTION_LINES", dtLineTransDetails);

                        break;
                }
            }
            catch (Exception)
            {
                // A bare rethrow keeps the original stack trace; the catch adds no handling.
                throw;
            }





            return pairs;
        }

        /// <summary>
        /// The type code travels in the request's VERSION_NO field, and each call creates its own
        /// request objects.
        /// </summary>
        public DataTable GetDivisionData(string divisionId, string type)
        {
            BE_DMS_REPORTS beRptDiv = new BE_DMS_REPORTS();
            BS_DMS_REPORTS bsRptDiv = new BS_DMS_REPORTS();

            beRptDiv.DIVISION_ID = divisionId;
            beRptDiv.VERSION_NO = type;
            return bsRptDiv.DMS_DivisionAddressReport(beRptDiv);

        }
    }
}
