/*
 * Handles deduction batches and CIS deduction reports. Seven of the nine methods fill an array of
 * SqlParameter objects and send it to the single stored procedure [reports] through the DBAccess
 * object created in the constructor, with @callType choosing what the procedure does. Some methods
 * take the call type from the caller and others fix it themselves. The other two run inline SQL:
 * one binds active deduction types to a drop-down list, and the other reads a batch's start and
 * end dates. No state is kept beyond the DBAccess object, so the methods can be called in any
 * order.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace BUSINESSLAYER
{
    public class CIS_Deduction
    {
        /// <summary>
        /// Every method uses this field; each CIS_Deduction instance owns its own DBAccess, created
        /// once in the constructor.
        /// </summary>
        private DataAccess.DBAccess objDBAccess;
        
        public CIS_Deduction()
        {
            objDBAccess = new DataAccess.DBAccess();
        }

        //----------------------------------------------
        public DataSet Show_CISBatch(string strBatchId,string strCallType,int Comp_Id,string strStart_Date,string strEnd_Date)
        {
            DataSet dsReport;
            // The caller supplies the call type, so the same method can ask [reports] for
            // different results; the dates travel as strings, which leaves their parsing to the
            // database.
            System.Data.SqlClient.SqlParameter[] objSqlParam = new System.Data.SqlClient.SqlParameter[5];
            objSqlParam[0] = new System.Data.SqlClient.SqlParameter("@Batch_Id", strBatchId);
            objSqlParam[1] = new System.Data.SqlClient.SqlParameter("@callType", strCallType);
            objSqlParam[2] = new System.Data.SqlClient.SqlParameter("@Company_ID", Comp_Id);
            objSqlParam[3] = new System.Data.SqlClient.SqlParameter("@sDate", strStart_Date);
            objSqlParam[4] = new System.Data.SqlClient.SqlParameter("@eDate", strEnd_Date);
            // The whole DataSet is returned, so callers pick the table they need from it.
            dsReport = objDBAccess.RunSPReturnDataSet("[reports]", objSqlParam);
            return dsReport;
        }

        //----------------------------------------------

        public DataTable Show_CISDeduction(string strCallType, string strStart_Date, string strEnd_Date,string strSubCont_Id,int intCompany_Id)
        {
            DataTable dtReport;
            // This uses the same procedure as Show_CISBatch but passes a subcontractor id instead
            // of a batch id. The subcontractor id is a string and the company id an int, so
            // SqlParameter infers NVarChar and Int for them.
            System.Data.SqlClient.SqlParameter[] objSqlParam = new System.Data.SqlClient.SqlParameter[5];
            objSqlParam[0] = new System.Data.SqlClient.SqlParameter("@callType", strCallType);
            objSqlParam[1] = new System.Data.SqlClient.SqlParameter("@sDate", strStart_Date);
            objSqlParam[2] = new System.Data.SqlClient.SqlParameter("@eDate", strEnd_Date);
            objSqlParam[3] = new System.Data.SqlClient.SqlParameter("@subContractorID", strSubCont_Id);
            objSqlParam[4] = new System.Data.SqlClient.SqlParameter("@Company_ID", intCompany_Id);
            // Only a single table comes back here, unlike Show_CISBatch.
            dtReport = objDBAccess.RunSPReturnDataTable("[reports]", objSqlParam);
            return dtReport;
        }

        //----------------------------------------------
        public int saveBatch(string strPaidAmount,string strSubID,
            string strBatchId,string strBatchName,string strCallType,
            string strStrat_Date,string strEnd_Date
            )
        {
            int intStatus=0;
            // The seven values include the paid amount as a string; SqlParameter infers NVarChar
            // from a string value, so any numeric conversion of the amount happens at the
            // database.
            System.Data.SqlClient.SqlParameter[] objSqlParam = new System.Data.SqlClient.SqlParameter[7];
            objSqlParam[0] = new System.Data.SqlClient.SqlParameter("@PAID_AMOUNT", strPaidAmount);
            objSqlParam[1] = new System.Data.SqlClient.SqlParameter("@subContractorID", strSubID);
            objSqlParam[2] = new System.Data.SqlClient.SqlParameter("@Batch_Id", strBatchId);
            objSqlParam[3] = new System.Data.SqlClient.SqlParameter("@BATCH_NAME", strBatchName);
            objSqlParam[4] = new System.Data.SqlClient.SqlParameter("@callType", strCallType);
            objSqlParam[5] = new System.Data.SqlClient.SqlParameter("@sDate", strStrat_Date);
            objSqlParam[6] = new System.Data.SqlClient.SqlParameter("@eDate", strEnd_Date);
            // The integer from the procedure is returned unchanged; the 0 set above is only the
            // value before the call.
            intStatus = objDBAccess.RunSPReturnInteger("[reports]", objSqlParam);
            return intStatus;
        }

        //----------------------------------------------
        public int Pay_Batch(string strPaidAmount, string strSubID,
           string strBatchId, string strBatchName, string strCallType
           )
        {
            int intStatus = 0;
            // The values are the same as in saveBatch minus the start and end dates, so the
            // procedure receives no @sDate or @eDate for this call.
            System.Data.SqlClient.SqlParameter[] objSqlParam = new System.Data.SqlClient.SqlParameter[5];
            objSqlParam[0] = new System.Data.SqlClient.SqlParameter("@PAID_AMOUNT", strPaidAmount);
            objSqlParam[1] = new System.Data.SqlClient.SqlParameter("@subContractorID", strSubID);
            objSqlParam[2] = new System.Data.SqlClient.SqlParameter("@Batch_Id", strBatchId); 
            objSqlParam[3] = new System.Data.SqlClient.SqlParameter("@BATCH_NAME", strBatchName);
            objSqlParam[4] = new System.Data.SqlClient.SqlParameter("@callType", strCallType);
           
            intStatus = objDBAccess.RunSPReturnInteger("[reports]", objSqlParam);
            return intStatus;
        }

        //----------------------------------------------

        public int Delete_Batch( string strBatchId)
        {
            int intStatus = 0;
            // Only the batch id and a fixed call type are sent, so the caller cannot choose the
            // operation here.
            System.Data.SqlClient.SqlParameter[] objSqlParam = new System.Data.SqlClient.SqlParameter[2];
            objSqlParam[0] = new System.Data.SqlClient.SqlParameter("@Batch_Id", strBatchId);
            // The call type is passed as the text "14", not as an int.
            objSqlParam[1] = new System.Data.SqlClient.SqlParameter("@callType", "14");
            intStatus = objDBAccess.RunSPReturnInteger("[reports]", objSqlParam);
            return intStatus;
        }

        //----------------------------------------------

        public DataTable Show_BatchList( string strStart_Date, string strEnd_Date)
        {
            DataTable dtList;
            System.Data.SqlClient.SqlParameter[] objSqlParam = new System.Data.SqlClient.SqlParameter[3];
            // The call type is fixed as "12"; only the date strings vary between calls.
            objSqlParam[0] = new System.Data.SqlClient.SqlParameter("@callType", "12");
            objSqlParam[1] = new System.Data.SqlClient.SqlParameter("@sDate", strStart_Date);
            objSqlParam[2] = new System.Data.SqlClient.SqlParameter("@eDate", strEnd_Date);
            dtList = objDBAccess.RunSPReturnDataTable("[reports]", objSqlParam);
            return dtList;
        }

        //-------------------------------------------------------------------
        //Fetch the Batch Infomation
        public DataTable Show_BatchList_exceptCIS(string strStart_Date,string strEnd_Date)
        {
            DataTable dtList;
            System.Data.SqlClient.SqlParameter[] objSqlParam = new System.Data.SqlClient.SqlParameter[3];
            // This is identical to Show_BatchList except for the fixed call type "18", so any
            // difference in the rows comes from the procedure.
            objSqlParam[0] = new System.Data.SqlClient.SqlParameter("@callType", "18");
            objSqlParam[1] = new System.Data.SqlClient.SqlParameter("@sDate", strStart_Date);
            objSqlParam[2] = new System.Data.SqlClient.SqlParameter("@eDate", strEnd_Date);
            dtList = objDBAccess.RunSPReturnDataTable("[reports]", objSqlParam);
            return dtList;
        }
        //--------------------------------------------------------------

        //Fetch the Dedection Types
        public void Populate_Deduction_exceptCIS(System.Web.UI.WebControls.DropDownList genericdropdown)
        {
            DataTable dt = new DataTable();
            // Reads active deductions (STATUS = 1) other than DEDUCTIONS_ID 1, sorted by NAME; the
            // empty DataTable created above is simply replaced by this result.
            dt = objDBAccess.RunSQLReturnDataTable("SELECT DEDUCTIONS_ID, NAME FROM MST_DEDUCTIONS WHERE DEDUCTIONS_ID <> 1 AND STATUS = 1 ORDER BY NAME ASC");
            genericdropdown.DataValueField = "DEDUCTIONS_ID";
            genericdropdown.DataTextField = "NAME";
            genericdropdown.DataSource = dt;
            genericdropdown.DataBind();
            // The placeholder is inserted after DataBind because binding replaces the item list
            // unless AppendDataBoundItems is set, so an earlier insert would be lost. Its value
            // "0" lets callers test for no selection.
            genericdropdown.Items.Insert(0, new System.Web.UI.WebControls.ListItem("-- Select Deduction --", "0"));
        }
        //--------------------------------------------------------------
        // to fetch start and end dates from batch table

        public System.Data.DataTable Get_Dates(string strBatchId)
        {
            System.Data.DataTable dtDate = new System.Data.DataTable();
            // A null batch id becomes an empty string, and each single quote is doubled before the
            // id goes inside the quoted literal. Both dates come back as day/month/year text of at
            // most 10 characters (SQL Server style 103), and an id with no matching batch yields
            // no rows.
            dtDate = objDBAccess.RunSQLReturnDataTable("SELECT CONVERT(VARCHAR(10),START_DATE,103) START_DATE,CONVERT(VARCHAR(10),END_DATE,103) END_DATE FROM DEDUCTION_BATCH WHERE BATCH_ID ='" + (strBatchId ?? "").Replace("'", "''") + "'");
            return dtDate;

        }
    }
}
