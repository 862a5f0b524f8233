/*
 * Reports gives pages one method per report, each a stored procedure call that returns a DataSet
 * or DataTable; several share the "[reports]" procedure and differ only by a numeric call type. A
 * few methods bind the first result table straight into Web Forms repeaters, labels or dropdown
 * lists, showing or hiding them by whether rows came back, and discard any exception.
 * Show_Deduction instead builds a SQL string, with every input passed first through the private
 * SqlText, SqlInt or SqlName helpers. Methods share only the DBAccess object built in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace BUSINESSLAYER
{
    public class Reports
    {
        DataAccess.DBAccess objDBAccess = null;
        DataValidation objDataValidation = null;
        Setup ObjSetUp;
        /// <summary>
        /// All three collaborators are built here; every public method dereferences objDBAccess, so
        /// it must be set before any call.
        /// </summary>
        public Reports()
        {
            objDBAccess = new DataAccess.DBAccess();
            objDataValidation = new DataValidation();
            ObjSetUp = new Setup();
        }
        public DataSet select_detail(int subContId, string sDate, string eDate, int comp_ID,int PageNo)
        {
            DataSet ds = null;
            ds = objDBAccess.RunSPReturnDataSet("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 1), new System.Data.SqlClient.SqlParameter("@subContID", subContId), new System.Data.SqlClient.SqlParameter("@sDate", sDate), new System.Data.SqlClient.SqlParameter("@eDate", eDate), new System.Data.SqlClient.SqlParameter("@Company_ID", comp_ID)
                , new System.Data.SqlClient.SqlParameter("@START_RECORD", PageNo));
            return ds;
        }

        /// <summary>
        /// Call type 2 keyed by invoice and sub-contractor; the overload below adds a reference
        /// type and switches to call type 25.
        /// </summary>
        public DataTable select_detail1(int invId, int subContId)
        {
            DataTable dt=null;
            dt = objDBAccess.RunSPReturnDataTable("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 2), new System.Data.SqlClient.SqlParameter("@invID", invId), new System.Data.SqlClient.SqlParameter("@subContID", subContId));
            return dt;
        }

        public DataTable select_detail1(int invId, int subContId,string strRefType)
        {
            DataTable dt=null;
            dt = objDBAccess.RunSPReturnDataTable("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 25), new System.Data.SqlClient.SqlParameter("@invID", invId), new System.Data.SqlClient.SqlParameter("@subContID", subContId), new System.Data.SqlClient.SqlParameter("@strRefType", strRefType));
            return dt;
        }
        /// <summary>
        /// Call type 28, keyed by a string reference id rather than an invoice id.
        /// </summary>
        public DataTable select_detail2(string referenceId, int subContId, string strRefType)
        {
            DataTable dt=null;
            dt = objDBAccess.RunSPReturnDataTable("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 28), new System.Data.SqlClient.SqlParameter("@referenceId", referenceId), new System.Data.SqlClient.SqlParameter("@subContID", subContId), new System.Data.SqlClient.SqlParameter("@strRefType", strRefType));
            return dt;
        }

        /// <summary>
        /// Reads only the first column of the first row, as a string; with no rows the result stays
        /// string.Empty.
        /// </summary>
        public string getReferenceId(int invDetailId)
        {
            System.Data.SqlClient.SqlDataReader dr = null;
            string refId = string.Empty;
            dr = objDBAccess.RunSPReturnDR("getReferenceIds", new System.Data.SqlClient.SqlParameter("@InvDetailId", invDetailId));
            if (dr.Read())
            {
                refId = dr.GetString(0);
            }
            // The reader is closed once the value is copied into refId, so the returned string no
            // longer depends on it.
            dr.Close();
            dr = null;
            return refId;
        }

        /// <summary>
        /// Call type 3 by master id and date range; select_Reverese_Commission_detail uses call
        /// type 4 with the master id alone.
        /// </summary>
        public DataTable select_Reverese_Commission(int ID, string sDate, string eDate, int comp_ID)
        {
            DataTable dt=null;
            dt = objDBAccess.RunSPReturnDataTable("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 3), new System.Data.SqlClient.SqlParameter("@masterID", ID), new System.Data.SqlClient.SqlParameter("@sDate", sDate), new System.Data.SqlClient.SqlParameter("@eDate", eDate), new System.Data.SqlClient.SqlParameter("@Company_ID", comp_ID));
            return dt;
        }

        public DataTable select_Reverese_Commission_detail(int ID)
        {
            DataTable dt = null;
            dt = objDBAccess.RunSPReturnDataTable("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 4), new System.Data.SqlClient.SqlParameter("@masterID", ID));
            return dt;
        }

        /// <summary>
        /// The call type is passed through as a string, so the caller chooses which result set the
        /// procedure returns.
        /// </summary>
        public DataSet Show_ContractorOutstandings(string strContractorId, string strStartDate, string strEndDate, string strCallType, int comp_ID)
        {
            DataSet ds = null;
            ds = objDBAccess.RunSPReturnDataSet("teltatix_spContractor_outstandings"
                                , new System.Data.SqlClient.SqlParameter("@Contractor_Id", strContractorId)
                                 , new System.Data.SqlClient.SqlParameter("@StartDate", strStartDate)
                                 , new System.Data.SqlClient.SqlParameter("@EndDate", strEndDate)
                                 , new System.Data.SqlClient.SqlParameter("@CallType", strCallType), new System.Data.SqlClient.SqlParameter("@Company_ID", comp_ID)
                                 );
            return ds;
        }

        public DataSet Show_DormentReports(string strFromDate, string strToDate, int CallType, int comp_ID)
        {
            DataSet ds = null;
            ds = objDBAccess.RunSPReturnDataSet("teltatix_spDorment_Report"
                                , new System.Data.SqlClient.SqlParameter("@FromDate", strFromDate)
                                 , new System.Data.SqlClient.SqlParameter("@ToDate", strToDate)
                                 , new System.Data.SqlClient.SqlParameter("@CallType", CallType), new System.Data.SqlClient.SqlParameter("@Company_ID", comp_ID)
                                 );
            return ds;
        }

        public DataSet Show_NewJoinings(string strFromDate, string strToDate, int CallType, int comp_ID,int PageNo)
        {
            DataSet ds = null;
            ds = objDBAccess.RunSPReturnDataSet("teltatix_spNewJoining_Report"
                                , new System.Data.SqlClient.SqlParameter("@FromDate", strFromDate)
                                 , new System.Data.SqlClient.SqlParameter("@ToDate", strToDate)
                                 , new System.Data.SqlClient.SqlParameter("@CallType", CallType), new System.Data.SqlClient.SqlParameter("@Company_ID", comp_ID)
                                 , new System.Data.SqlClient.SqlParameter("@PageNo", PageNo)
                                 );
            return ds;
        }

        /// <summary>
        /// Call type 24 overload that needs only the sub-contractor id, with no dates, company or
        /// page.
        /// </summary>
        public DataSet select_detail(int subContId)
        {
            DataSet ds = null;
            ds = objDBAccess.RunSPReturnDataSet("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 24), new System.Data.SqlClient.SqlParameter("@subContID", subContId));
            return ds;
        }



        //invoice payment report
        public DataSet select_InvoiceDetail(int INVOICE_ID)
        {
            DataSet ds = null;
            // Mode 1 of the invoice payment procedure, keyed by invoice id;
            // select_InvoiceDetailSuby uses mode 2 of the same procedure.
            ds = objDBAccess.RunSPReturnDataSet("rpt_getInvoicePayment", new System.Data.SqlClient.SqlParameter("@callType", 1), new System.Data.SqlClient.SqlParameter("@INVOICE_ID", INVOICE_ID));
            return ds;
        }

        public DataTable select_InvoiceDetailSuby(string referenceId, int subContId, string strRefType)
        {
            DataTable dt = null;
            dt = objDBAccess.RunSPReturnDataTable("rpt_getInvoicePayment", new System.Data.SqlClient.SqlParameter("@callType", 2), new System.Data.SqlClient.SqlParameter("@referenceId", referenceId), new System.Data.SqlClient.SqlParameter("@subContID", subContId), new System.Data.SqlClient.SqlParameter("@strRefType", strRefType));
            return dt;
        }
       

        //Advance Reports
        public DataSet GetInvoiceReports(Repeater rptTAmt, HtmlTableRow objTable, Label objRec, string calltype, int sid,String Edt,int createdBy,int advanceType)
        {
            // Starts as an empty DataSet, so if the procedure call throws and the catch below
            // discards the exception, the caller still gets a non-null DataSet with no tables.
            DataSet dsSub = new DataSet();
            try
            {
                //Call Store procedure For Get Invoice Advances
                dsSub = objDBAccess.RunSPReturnDataSet("teltatix_sprptsubInvoiceAdvance", new System.Data.SqlClient.SqlParameter("@CallType", calltype)
                                                            , new System.Data.SqlClient.SqlParameter("@SUB_CONTRACTOR_ID", sid)
                                                            , new System.Data.SqlClient.SqlParameter("@Advance", Edt)
                                                            , new System.Data.SqlClient.SqlParameter("@createdBy", createdBy)
                                                            , new System.Data.SqlClient.SqlParameter("@AdvanceType", advanceType));
                //If The Dataset is Having Records
                if (dsSub.Tables[0].Rows.Count > 0)
                {
                    //Display Grid	
                    objTable.Visible = true;
                    //Display Repeater
                    rptTAmt.Visible = true;

                    //Condition for If Sub Contractor Drop downlist is other than 'Select'
                    if (sid != 0)
                    {
                        //Display the Number of Records.
                        objRec.Visible = true;
                        // The count is shown only for a specific sub-contractor; for sid 0 the
                        // label keeps its earlier text and visibility. Five rows give "5 Record
                        // found..".
                        objRec.Text = dsSub.Tables[0].Rows.Count + " Record found..";

                    }
                    // The repeater is bound to the table's default view, so any sort or filter set
                    // on that view applies.
                    System.Data.DataView mDataView = dsSub.Tables[0].DefaultView;
                    rptTAmt.DataSource = mDataView;
                    rptTAmt.DataBind();
                }
                else
                {
                    // With no rows the label shows the message and both the table row and the
                    // repeater are hidden; the returned DataSet still holds its empty table.
                    objRec.Visible = true;
                    objRec.Text = "No record found..";
                    objTable.Visible = false;
                    rptTAmt.Visible = false;
                }
            }
            catch
            {
            }
            return dsSub;
        }
        //Ageing  R.Reports
        public DataSet aging_Report(int call_Type, int name, int compID, String sDate, String eDate){
            DataSet dsSub = null;

            dsSub = objDBAccess.RunSPReturnDataSet("[teltatix_spAgeingReport]"
                , new System.Data.SqlClient.SqlParameter("@call_Type", call_Type)
                , new System.Data.SqlClient.SqlParameter("@name", name)
                , new System.Data.SqlClient.SqlParameter("@Comany_Id", compID)
                , new System.Data.SqlClient.SqlParameter("@StartDate", sDate)
                , new System.Data.SqlClient.SqlParameter("@EndDate", eDate));
            return dsSub;
        }
        //Incomming Aging Reports
        public DataSet Incomingaging_Report(int call_Type, int name, int compID, String sDate, String eDate)
        {
            DataSet dsSub = null;

            // Sends the same procedure and parameter set as aging_Report, so only the call_Type
            // and other arguments make the two reports differ.
            dsSub = objDBAccess.RunSPReturnDataSet("[teltatix_spAgeingReport]"
                , new System.Data.SqlClient.SqlParameter("@call_Type", call_Type)
                , new System.Data.SqlClient.SqlParameter("@name", name)
                , new System.Data.SqlClient.SqlParameter("@Comany_Id", compID)
                , new System.Data.SqlClient.SqlParameter("@StartDate", sDate)
                , new System.Data.SqlClient.SqlParameter("@EndDate", eDate));
            return dsSub;
        }
        /// <summary>
        /// Returns nothing: results reach the page only through the repeater. Unlike
        /// GetInvoiceReports, it sends no creator or advance type, and on no rows it hides the
        /// repeater but leaves objRow as it was.
        /// </summary>
        public void SplitAdvanceAmount(Repeater rptSubAmt, HtmlTableRow objRow, String calltype, int SID, String advance)
        {
            DataSet dsSub = null;
            try
            {
                //Call Store procedure For Get Invoice Advances
                dsSub = objDBAccess.RunSPReturnDataSet("teltatix_sprptsubInvoiceAdvance", new System.Data.SqlClient.SqlParameter("@CallType", calltype)
                                                        , new System.Data.SqlClient.SqlParameter("@SUB_CONTRACTOR_ID", SID)
                                                        , new System.Data.SqlClient.SqlParameter("@Advance", advance));
                //If any Records Exits
                if (dsSub.Tables[0].Rows.Count > 0)
                {
                    rptSubAmt.Visible = true;
                    objRow.Visible = true;
                    System.Data.DataView mDataView = dsSub.Tables[0].DefaultView;
                    rptSubAmt.DataSource = mDataView;
                    rptSubAmt.DataBind();
                }
                else
                {
                    rptSubAmt.Visible = false;
                }
                // DataBind has already built the repeater items from the view, so disposing the
                // DataSet here does not empty the repeater.
                dsSub.Dispose();
            }
            catch
            {
            }
            finally
            {
                dsSub = null;
            }
        }

        public DataSet Show_ServiceCharges(string strContractorId, string strStartDate, string strEndDate, string strCallType, int comp_ID)
        {
            DataSet ds = null;
            ds = objDBAccess.RunSPReturnDataSet("reports"
                                , new System.Data.SqlClient.SqlParameter("@masterID", strContractorId)
                                 , new System.Data.SqlClient.SqlParameter("@sDate", strStartDate)
                                 , new System.Data.SqlClient.SqlParameter("@eDate", strEndDate)
                                 , new System.Data.SqlClient.SqlParameter("@CallType", strCallType), new System.Data.SqlClient.SqlParameter("@Company_ID", comp_ID)
                                 );
            return ds;
        }


        /// <summary>
        /// Call type 29 is sent as the string "29", together with the user id and date range.
        /// </summary>
        public DataTable Show_User_Registration(string strUser_Info_Id, string strStartDate, string strEndDate)
        {
            DataTable dt = null;
            dt = objDBAccess.RunSPReturnDataTable("reports"
                                , new System.Data.SqlClient.SqlParameter("@User_Info_Id", strUser_Info_Id),

                                 new System.Data.SqlClient.SqlParameter("@sDate", strStartDate)
                                 , new System.Data.SqlClient.SqlParameter("@eDate", strEndDate)
                                 , new System.Data.SqlClient.SqlParameter("@CallType", "29")
                                 );
            return dt;
        }

        public DataSet Show_User_Registration_Detail(string strUser_Info_Id, string strSubcontractor_Name,int StartIndex)
        {
            DataSet ds = null;
            ds = objDBAccess.RunSPReturnDataSet("reports"
                                , new System.Data.SqlClient.SqlParameter("@User_Info_Id", strUser_Info_Id),

                                 new System.Data.SqlClient.SqlParameter("@SubContractor_Name", strSubcontractor_Name),
                                 new System.Data.SqlClient.SqlParameter("@START_RECORD", StartIndex)
                                 , new System.Data.SqlClient.SqlParameter("@CallType", "30")
                                 );
            return ds;
        }

        /// <summary>
        /// Builds a crosstab of deduction totals per sub-contractor, one column per requested
        /// deduction type, and runs it as plain SQL text. Only rows with at least one positive
        /// total come back.
        /// </summary>
        public DataTable Show_Deduction(string strDeduction, string strSubContID,string strStrat_Date,string strEnd_Date,int intCompany_Id)
        {
            DataTable dt = null;
            string deductionId = "";
            string name = "";
            // strDeduction must be comma-separated "id^name" entries, e.g. "3^Tax,7^Fuel". An
            // entry without '^', including an empty string, makes Split('^')[1] throw
            // IndexOutOfRangeException. Names must stay distinct after cleaning, because each
            // becomes both a table alias and a column name.
            string[] deduction = strDeduction.Split(','); //breaking deduction types
            // Non-numeric input becomes "0", and 0 means every sub-contractor in the filter below,
            // so "abc" selects them all.
            string subContId = SqlInt(strSubContID);
            // Dates are quote-escaped for use inside string literals; an empty date means no bound
            // on that side.
            string startDate = SqlText(strStrat_Date);
            string endDate = SqlText(strEnd_Date);

            string strquery = "SELECT dbo.udf_Name(isnull(sub.LAST_NAME,''),isnull(sub.FIRST_NAME,''),isnull(sub.MIDDLE_NAME,'')) AS name ";//retrieving name of the subcontrator

            // For "Tax" this adds ", ISNULL(Tax_DED.Tax_DEDUCTION_AMOUNT,0) Tax_DEDUCTION",
            // turning a missing join into a 0 column.
            for (Int32 i = 0; i < deduction.Length; i++)
            {
                name = SqlName(deduction[i].Split('^')[1]);
                strquery = strquery + ", ISNULL(" + name + "_DED." + name + "_DEDUCTION_AMOUNT,0) " + name + "_DEDUCTION";
            }

            // The base set is the distinct sub-contractors that have deduction lines; the CASE
            // gives 1 for every row when the id is 0, and otherwise only for the matching id.
            strquery = strquery + "  FROM (\tSELECT DISTINCT SUBCONTRACTOR_ID FROM SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION WHERE  1 = 1   AND CASE  WHEN " + subContId +
                " = 0 THEN 1 WHEN  " + subContId + "  <> 0 AND SUBCONTRACTOR_ID = " + subContId + " then 1 end = 1) SUBY ";

            name = "";
            // One LEFT JOIN per deduction, summing its amounts per sub-contractor. Each date goes
            // through CONVERT style 103, so a non-empty date must be day/month/year, e.g.
            // "31/01/2020".
            for (Int32 k = 0; k < deduction.Length; k++)
            {
                deductionId = SqlInt(deduction[k].Split('^')[0]);
                name = SqlName(deduction[k].Split('^')[1]);
                strquery = strquery + " LEFT JOIN ( SELECT SUM(SD.DEDUCTION_AMOUNT)" + name +
                    "_DEDUCTION_AMOUNT,SD.SUBCONTRACTOR_ID   FROM SUB_CONTRACTOR_PAYMENT_LINE_DEDUCTION SD  WHERE SD.DEDUCTIONS_ID =" + deductionId +
                    "   AND  CASE WHEN '" + startDate + "' = '' THEN 1 WHEN '" + startDate + "'  <> '' AND CREATION_DATE > = CONVERT(datetime,'" + startDate +
                    "',103) THEN 1 END = 1  AND  CASE WHEN '" + endDate + "' = '' THEN 1 WHEN '" + endDate + "' <> '' AND CREATION_DATE <= CONVERT(datetime,'" + endDate +
                    "',103) THEN 1 END = 1   GROUP BY SD.SUBCONTRACTOR_ID)" + name + "_DED  ON SUBY.SUBCONTRACTOR_ID =" + name + "_DED.SUBCONTRACTOR_ID ";
            }

            name = "";
            // Each loop pass appends "name_DED.name_DEDUCTION_AMOUNT > 0 OR ", so for
            // "3^Tax,7^Fuel" the condition ends "...Fuel_DEDUCTION_AMOUNT > 0 OR ".
            strquery = strquery + "  LEFT JOIN SUB_CONTRACTOR sub ON sub.SUB_CONTRACTOR_ID = SUBY.SUBCONTRACTOR_ID WHERE ";
            for (Int32 j = 0; j < deduction.Length; j++)
            {
                name = SqlName(deduction[j].Split('^')[1]);
                strquery = strquery + " " + name + "_DED." + name + "_DEDUCTION_AMOUNT > 0 OR ";
            }

            
            // Cuts the last four characters, the trailing " OR ". Split always yields at least one
            // entry, so the loop above has added at least one condition before this.
            strquery = strquery.Remove(strquery.Length - 4);

            dt = objDBAccess.RunSQLReturnDataTable(strquery);
            return dt;
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a '...' literal, e.g. O'Neil becomes
        /// O''Neil; null becomes an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// TryParse leaves 0 on failure, so "12x", null or a value outside the Int64 range all give
        /// "0"; surrounding whitespace is allowed, so " 42 " gives "42".
        /// </summary>
        private static string SqlInt(string value)
        {
            Int64 number;
            Int64.TryParse(value, out number);
            return number.ToString();
        }

        /// <summary>
        /// Keeps only ASCII letters, digits and underscore, so "Fuel Levy" becomes "FuelLevy" and
        /// null becomes an empty string.
        /// </summary>
        private static string SqlName(string value)
        {
            return System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, "[^A-Za-z0-9_]", "");
        }

        /// <summary>
        /// Fills the list from call type "6" of the advance procedure; the rows need
        /// SUB_CONTRACTOR_ID and SUB_CONTRACTOR_NAME columns for the field bindings to resolve.
        /// </summary>
        public void Populate_SubContractor(DropDownList genericDropDown)
        {
            DataTable dt = new DataTable();
            //Call Store Procedure For Get Sub-Contracotors Details
            dt = objDBAccess.RunSPReturnDataTable("teltatix_sprptsubInvoiceAdvance", new System.Data.SqlClient.SqlParameter("@CALLTYPE", "6"));
            //Bind To Drop down list
            genericDropDown.DataValueField = "SUB_CONTRACTOR_ID";
            genericDropDown.DataTextField = "SUB_CONTRACTOR_NAME";
            genericDropDown.DataSource = dt;
            // The placeholder is inserted after DataBind because binding replaces the item list;
            // its value "0" is the value GetInvoiceReports treats as no specific sub-contractor.
            genericDropDown.DataBind();
            //Insert Blank Value To Staring of the Drop down list
            genericDropDown.Items.Insert(0,new System.Web.UI.WebControls.ListItem("-- Select Sub-contractor --", "0"));
        }
        //added for sales report
        public DataTable select_Commission(string sDate, string eDate,int masterId,int compID)
        {
            DataTable dt = null;
            // Call type 5 with master id, date range and company; select_Invocies sends the same
            // parameters under call type 6.
            dt = objDBAccess.RunSPReturnDataTable("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 5), new System.Data.SqlClient.SqlParameter("@masterID", masterId), new System.Data.SqlClient.SqlParameter("@sDate", sDate), new System.Data.SqlClient.SqlParameter("@eDate", eDate), new System.Data.SqlClient.SqlParameter("@Company_ID", compID));
            return dt;
        }

        public DataTable select_Invocies(string sDate, string eDate, int masterId, int compID)
        {
            DataTable dt = null;
            dt = objDBAccess.RunSPReturnDataTable("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 6), new System.Data.SqlClient.SqlParameter("@masterID", masterId), new System.Data.SqlClient.SqlParameter("@sDate", sDate), new System.Data.SqlClient.SqlParameter("@eDate", eDate), new System.Data.SqlClient.SqlParameter("@Company_ID", compID));
            return dt;

        }

        //Added For get Advance Detail
        public void select_Advance_Detail(Repeater rptSubAmt, int SID, string strStratDate, string strEndDate, int createdBy,int advanceType)
        {
            // Call type 7 of the advance procedure, filtered by sub-contractor, dates, creator and
            // advance type. Any exception is discarded, leaving the repeater as it was before the
            // call.
            DataSet ds = null;
            try
            {
                //Call Store Procedure for Get Advance
                ds = objDBAccess.RunSPReturnDataSet("teltatix_sprptsubInvoiceAdvance", new System.Data.SqlClient.SqlParameter("@CallType", 7)
                                                    , new System.Data.SqlClient.SqlParameter("@SUB_CONTRACTOR_ID", SID)
                                                    , new System.Data.SqlClient.SqlParameter("@startDate", strStratDate)
                                                    , new System.Data.SqlClient.SqlParameter("@endDate", strEndDate)
                                                    ,new System.Data.SqlClient.SqlParameter("@createdBy", createdBy)
                                                    , new System.Data.SqlClient.SqlParameter("@AdvanceType", advanceType));
                //If Dataset is Having Records
                if (ds.Tables[0].Rows.Count > 0)
                {
                    //Make Repeater Visible
                    rptSubAmt.Visible = true;

                    // Binds the default view of the first table; with no rows the repeater is only
                    // hidden, not re-bound.
                    System.Data.DataView mDataView = ds.Tables[0].DefaultView;
                    //Bind to Repeter
                    rptSubAmt.DataSource = mDataView;
                    rptSubAmt.DataBind();
                }
                else
                {
                    rptSubAmt.Visible = false;
                }

                //Clear Dataset
                ds.Dispose();
            }
            catch (Exception ex1)
            {
            }
            finally
            {
                //Set Object As Null
                ds = null;
            }
        }

        //added for vat rate
        public DataSet getVat_Rate_Detail(string Date1, string Date2, int flag, int pageNo)
        {
            // The dates and flag go to the VAT rate procedure, and pageNo is sent as
            // @START_RECORD.
            DataSet dsSub = null;

            //Call Store Procedure For Get Vat Rate Detail
            dsSub = objDBAccess.RunSPReturnDataSet("teltatix_spReport_Vat_Rate", new System.Data.SqlClient.SqlParameter("@Date1", Date1)
                                                        , new System.Data.SqlClient.SqlParameter("@Date2", Date2)
                                                        , new System.Data.SqlClient.SqlParameter("@Flag", flag)
                                                         , new System.Data.SqlClient.SqlParameter("@START_RECORD", pageNo));
            return dsSub;
        }

        public DataSet spplier_Invoice_Detail(int suppID)
        {
            DataSet ds = null;
            // Call type 26 returns a DataSet for one supplier; the overload below adds an invoice
            // id and uses call type 27.
            ds = objDBAccess.RunSPReturnDataSet("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 26), new System.Data.SqlClient.SqlParameter("@supplierID", suppID));
            return ds;
        }

        public DataTable spplier_Invoice_Detail(int suppID, int invID)
        {
            DataTable dt = null;
            dt = objDBAccess.RunSPReturnDataTable("[reports]", new System.Data.SqlClient.SqlParameter("@callType", 27), new System.Data.SqlClient.SqlParameter("@supplierID", suppID), new System.Data.SqlClient.SqlParameter("@invID", invID));
            return dt;
        }

       

        /// <summary>
        /// Call type 8 fetches one advance by its id into the repeater, with the same show, hide
        /// and discard behaviour as select_Advance_Detail.
        /// </summary>
        public void select_Advance(Repeater rptSubAmt, int AID)
        {
            DataSet ds = null;
            try
            {
                //Call Store Procedure for Get Advance
                ds = objDBAccess.RunSPReturnDataSet("teltatix_sprptsubInvoiceAdvance", new System.Data.SqlClient.SqlParameter("@CallType", 8)
                                                    , new System.Data.SqlClient.SqlParameter("@AdvanceId", AID));
                //If Dataset is Having Records
                if (ds.Tables[0].Rows.Count > 0)
                {
                    //Make Repeater Visible
                    rptSubAmt.Visible = true;
                    System.Data.DataView mDataView = ds.Tables[0].DefaultView;
                    //Bind to Repeter
                    rptSubAmt.DataSource = mDataView;
                    rptSubAmt.DataBind();
                }
                else
                {
                    rptSubAmt.Visible = false;
                }

                //Clear Dataset
                ds.Dispose();
            }
            catch (Exception ex1)
            {
            }
            finally
            {
                //Set Object As Null
                ds = null;
            }
        }

    }
}
