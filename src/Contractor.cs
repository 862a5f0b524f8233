/*
 * Provides contractor data access: each method passes parameters to a stored procedure or an
 * inline SQL query through the one DBAccess instance made in the constructor. Several procedures
 * are shared by many methods, and a CallType value picks the action. Results come back as a
 * DataSet, a DataTable, an open SqlDataReader, an int read from the first row, or an int from
 * RunSPReturnInteger turned into a string. The search methods pass user text through the
 * DataValidation instance. A few methods also write straight to web controls (DataGrid, Label)
 * passed in by the caller.
 */
using System;
using System.Text;
using System.Web;

using DataAccess;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI.WebControls;

namespace BUSINESSLAYER
{
    public class Contractor
    {
        DBAccess objDBAccess;
        public Contractor()
        {
            this.objDBAccess = new DBAccess();
            this.objDataValidation = new DataValidation();
        }

        /// <summary>
        /// Used only by the Get_Contractor_List overloads to filter search text.
        /// </summary>
        private DataValidation objDataValidation;

        /// <summary>
        /// Each StringBuilder is turned into a string with ToString, so a null builder throws
        /// NullReferenceException before the procedure runs. CallType goes as the string "1", and
        /// the four flags go as bool values.
        /// </summary>
        public int saveContractorDetail(int MasterId, string ContractorName, StringBuilder strbFinalResultString1, StringBuilder strbFinalResultString2, StringBuilder strbFinalResultString3, StringBuilder strbFinalResultString4, bool bCSV, bool bPDF, bool bPHONE, bool bFAX, string loginId, string password)
        {
            int iAffectedRows = 0;

            SqlDataReader objSDR = objDBAccess.RunSPReturnDR("teltatix_spContractorInsert",
                        new SqlParameter("@CallType", "1"),
                        new SqlParameter("@MasterId", MasterId),
                        new SqlParameter("@strContractorName", ContractorName),
                        new SqlParameter("@strFinalString1", strbFinalResultString1.ToString()),
                        new SqlParameter("@strFinalString2", strbFinalResultString2.ToString()),
                        new SqlParameter("@strFinalString3", strbFinalResultString3.ToString()),
                        new SqlParameter("@strFinalString4", strbFinalResultString4.ToString()),
                        new SqlParameter("@strCSV", bCSV),
                        new SqlParameter("@strPDF", bPDF),
                        new SqlParameter("@strPHONE", bPHONE),
                        new SqlParameter("@strFAX", bFAX),
                        new SqlParameter("@LoginId", loginId),
                        new SqlParameter("@Password", password)
                        );
            // Returns 0 when there are no rows. Otherwise it returns the first column of the first
            // row, unboxed with (int). That cast throws if the column is not a SQL int or is NULL.
            if (objSDR.HasRows)
            {
                objSDR.Read();
                iAffectedRows = (int)objSDR.GetValue(0);
            }
            // The reader is closed on both paths, so the connection it holds is released before
            // the method returns.
            objSDR.Close();


            return iAffectedRows;
        }

        /// <summary>
        /// Passes every rule field as a string except stpPayment (int) and RECEIPT_COMING_MODE
        /// (bool). Calling ToString on strReverseCommission and strPaymentType throws
        /// NullReferenceException if either is null.
        /// </summary>
        public int SaveContractorRuleData(int iMasterId, string strMgmtFeeType, string MgmtFee,
            string strIsEmail, string strIsFax, string strIsPost, string strInvPrefix, string strInvNumSetup,
            string strIsContractorName, string strIsSubContractorRefId, string strIsVatApply, string strVatNumber, string strIsReverseCommission,
            string strReverseCommission, string strBank, string strPaymentType, string strReceiptString, string strMgmtCompany,
            string strBankAccId, string strVatRate, string strIsVatApply_NO_Status, int stpPayment, bool RECEIPT_COMING_MODE)
        {
            int iAffectedRows = 0;


            SqlDataReader objSDR = objDBAccess.RunSPReturnDR("teltatix_spContractorRulesInsert",
                        new SqlParameter("@CallType", "1"),
                        new SqlParameter("@MasterId", iMasterId),
                        new SqlParameter("@strMgmtFeeType", strMgmtFeeType),
                        new SqlParameter("@RECEIPT_COMING_MODE", RECEIPT_COMING_MODE),
                        new SqlParameter("@strMgmtFee", MgmtFee),
                        new SqlParameter("@strIsEmail", strIsEmail),
                        new SqlParameter("@strIsFax", strIsFax),
                        new SqlParameter("@strIsPost", strIsPost),
                        new SqlParameter("@strInvPrefix", strInvPrefix),
                        new SqlParameter("@strInvNumSetup", strInvNumSetup),
                        new SqlParameter("@strIsContractorName", strIsContractorName),
                        new SqlParameter("@strIsSubContractorRefId", strIsSubContractorRefId),
                        new SqlParameter("@strIsVatApply", strIsVatApply),
                        new SqlParameter("@strVatNumber", strVatNumber),
                        new SqlParameter("@strVatRate", strVatRate),
                        new SqlParameter("@strIsReverseCommission", strIsReverseCommission),
                        new SqlParameter("@strReverseCommission", strReverseCommission.ToString()),
                        new SqlParameter("@strReverseCommBank", strBank),
                        new SqlParameter("@strPaymentType", strPaymentType.ToString()),
                        new SqlParameter("@strReceiptString", strReceiptString),
                        new SqlParameter("@strMgmtCompany", strMgmtCompany),
                        new SqlParameter("@strBankAccId", strBankAccId),
                        new SqlParameter("@strIsVatApply_No_Status", strIsVatApply_NO_Status),
                        new SqlParameter("@StopPayment", stpPayment)
                        );

            // Reads the result the same way as saveContractorDetail: 0 when there are no rows,
            // else the first column unboxed as int.
            if (objSDR.HasRows)
            {
                objSDR.Read();
                iAffectedRows = (int)objSDR.GetValue(0);
            }
            objSDR.Close();

            return iAffectedRows;
        }

        /// <summary>
        /// Fetches one contractor by MasterId through the view procedure with CallType 1.
        /// </summary>
        public DataSet GetContractorData(int MasterId)
        {
            DataSet ds = objDBAccess.RunSPReturnDataSet("teltatix_spContractorView",
          new SqlParameter("@CallType", 1),
          new SqlParameter("@MasterId", MasterId)
            );

            return ds;


        }
        /// <summary>
        /// Does the same as GetContractorData, but against the rules view procedure, returning what
        /// SaveContractorRuleData stores.
        /// </summary>
        public DataSet GetContractorRuleData(int MasterId)
        {
            DataSet ds = objDBAccess.RunSPReturnDataSet("teltatix_spContractorRulesView",
          new SqlParameter("@CallType", 1),
          new SqlParameter("@MasterId", MasterId)
            );

            return ds;


        }

        /// <summary>
        /// Returns the reader still open, so the caller owns it and must close it. The int MasterId
        /// is concatenated inside quotes, for example 42 becomes CONTRACTOR_ID = '42'.
        /// </summary>
        public SqlDataReader GetContractorName(int MasterId)
        {
            SqlDataReader objSDR = objDBAccess.RunSQLReturnDR("SELECT NAME FROM CONTRACTOR WHERE CONTRACTOR_ID = '" + MasterId + "'");

            return objSDR;


        }


        public DataSet Populate_Company()
        {
            DataSet dsCompany = null;

            // Keeps only companies with STATUS = 1 and ISDELETED = 0.
            dsCompany = objDBAccess.RunSQLReturnDS("SELECT COMPANY_ID, NAME FROM MST_COMPANY "
                + " WHERE STATUS = 1 AND ISDELETED = 0");

            return dsCompany;
        }

        public DataSet Populate_Account(int CompanyId)
        {
            DataSet dsAccount = new DataSet();

            // Builds one display column from account number and bank name, for example
            // "12345678-NAME". It keeps rows whose company has IS_DISPLAY_BANK_DETAILS = '1' and
            // whose bank row has the given MASTER_ID and MASTER_TYPE = 3.
            dsAccount = objDBAccess.RunSQLReturnDS("SELECT ACC_NUMBER + '-' +  BANK_NAME  AS ACC_NUMBER, BANK_ID FROM MST_BANK MB " 
                                       + " INNER JOIN MST_COMPANY MC ON MC.COMPANY_ID = MB.MASTER_ID " 
                                       + " WHERE MC.IS_DISPLAY_BANK_DETAILS = '1' "
                                       + " AND MB.MASTER_ID = '" + CompanyId + "' AND MB.MASTER_TYPE = 3");
            return dsAccount;
        }

        public DataSet Populate_Bank_Id()
        {
            DataSet dsBank_Id = new DataSet();

            // Returns every bank row with no filter.
            dsBank_Id = objDBAccess.RunSQLReturnDS("SELECT  BANK_NAME, BANK_ID  FROM MST_BANK ");
            return dsBank_Id;
        }

        /// <summary>
        /// Always uses CallType 1. Single quotes are doubled before FilterInput, so O'Neil is sent
        /// as O''Neil. A null strSearch throws NullReferenceException.
        /// </summary>
        public DataSet Get_Contractor_List(string strSearch, int isActive)
        {
            DataSet ds = new DataSet();

            ds = objDBAccess.RunSPReturnDataSet("teltatix_spContractorList",
                 new SqlParameter("@CallType", 1),
                 new SqlParameter("@strSearch", objDataValidation.FilterInput(strSearch.Replace("'", "''"))),
                 new SqlParameter("@isActive", isActive)
                 );

            return ds;
        }

        /// <summary>
        /// Paged overload of the same procedure: the caller picks CallType and passes the
        /// StartRecord to EndRecord range and the ORDER_BY text. The search text is escaped the
        /// same way as in the other overload.
        /// </summary>
        public DataSet Get_Contractor_List(string strSearch, int isActive, string CallType
     , string OrderBy, int StartRecord, int EndRecord)
        {
            DataSet ds = new DataSet();

            ds = objDBAccess.RunSPReturnDataSet("teltatix_spContractorList",
                 new SqlParameter("@CallType", CallType),
                 new SqlParameter("@strSearch", objDataValidation.FilterInput(strSearch.Replace("'", "''"))),
                new SqlParameter("@isActive", isActive),
                 new SqlParameter("@START_RECORD", StartRecord),
                 new SqlParameter("@END_RECORD", EndRecord),
                 new SqlParameter("@ORDER_BY", OrderBy)
                 );

            return ds;
        }

        /// <summary>
        /// Passes the id as a string, and no result is read back.
        /// </summary>
        public void Contractor_Status_Update(string strMasterId)
        {
            objDBAccess.RunSP("teltatix_spContractorStatusUpdate", new SqlParameter("@MasterId", strMasterId));
        }

        public DataSet Populate_Contractor()
        {
            DataSet dsContractor = null;

            // ISNULL turns a NULL name into an empty string, and rows with STATUS = 0 are left
            // out.
            dsContractor = objDBAccess.RunSQLReturnDS("SELECT ISNULL(NAME,'') NAME, CONTRACTOR_ID FROM CONTRACTOR WHERE STATUS <> 0");

            return dsContractor;
        }

        /// <summary>
        /// Looks up templates with CallType 1 by sub-contractor id, sub-contractor name and
        /// contractor id.
        /// </summary>
        public DataSet GetSubContractor_Template(int iContractorId, string SubId, string strSub_ContName)
        {
            DataSet ds = objDBAccess.RunSPReturnDataSet("teltatix_spSubContractorTemplate",
          new SqlParameter("@CallType", 1),
          new SqlParameter("@SubId", SubId),
          new SqlParameter("@SubName", strSub_ContName),
          new SqlParameter("@ContractorId", iContractorId)
            );

            return ds;
        }

        /// <summary>
        /// Calls the same template procedure as GetSubContractor_Template, but with a CallType
        /// chosen by the caller, and reads no result.
        /// </summary>
        public void Update_Agency_Template_Status(int CallType, string Agency_Template_ID)
        {
            objDBAccess.RunSP("teltatix_spSubContractorTemplate",
          new SqlParameter("@CallType", CallType),
          new SqlParameter("@AGENCY_TEMPLATE_ID", Agency_Template_ID));
        }

        public string Contractor_Notes_Insert_Update(string strCallType, string strMasterId, string strNotesSubjectId, string strInstruction, string strSender, string strNotesId)
        {
            string strResult = "0";

            // The starting "0" is always overwritten by the procedure's integer, which is turned
            // into a string.
            strResult = objDBAccess.RunSPReturnInteger("teltatix_spNotes_Insert_View",
          new SqlParameter("@CallType", strCallType),
          new SqlParameter("@MASTER_ID", strMasterId),
          new SqlParameter("@NOTES_SUBJECT_ID", strNotesSubjectId),
          new SqlParameter("@INSTRUCTION", strInstruction),
          new SqlParameter("@SENDER", strSender),
          new SqlParameter("@NOTES_ID", strNotesId)
          ).ToString();

            return strResult;
        }

        public DataSet Contractor_NotesList_View(string strCallType, string strIsContractor, int iContractorId)
        {
            // Uses the same notes procedure as the insert/update method. The caller's CallType
            // selects the list, and IS_CONTRACTOR is passed as a string.
            DataSet dsResult = objDBAccess.RunSPReturnDataSet("teltatix_spNotes_Insert_View",
          new SqlParameter("@CallType", strCallType),
          new SqlParameter("@IS_CONTRACTOR", strIsContractor),
          new SqlParameter("@MASTER_ID", iContractorId));

            return dsResult;
        }

        public string Contractor_Notes_Status_Update(string strNotesId)
        {
            string strResult = "0";

            // Uses the notes procedure with a fixed CallType 4, and the integer result is returned
            // as a string.
            strResult = objDBAccess.RunSPReturnInteger("teltatix_spNotes_Insert_View",
          new SqlParameter("@CallType", 4),
          new SqlParameter("@NOTES_ID", strNotesId)
          ).ToString();

            return strResult;
        }

        public DataTable Contractor_Notes_View(string strNotesId)
        {
            DataTable dtResult = new DataTable();

            // Uses the notes procedure with a fixed CallType 5 to read one note by id.
            dtResult = objDBAccess.RunSPReturnDataTable("teltatix_spNotes_Insert_View",
          new SqlParameter("@CallType", 5),
          new SqlParameter("@NOTES_ID", strNotesId));

            return dtResult;
        }

        /// <summary>
        /// Runs the invoice procedure with the filter values, then binds the first result table to
        /// the grid passed in. OrderBy is not sent to the procedure and only sorts the DataView
        /// here. The DataSet is returned whether or not anything was bound.
        /// </summary>
        public DataSet SelectContractorSubcontractorInvoiceDetail(DataGrid objGenricDataGrid, int calltype, Label objlblwarning,
        int contractorId, string PriceRangeFrom, string pricerangeTO, string dateFrom, string DateTo, int invoiceid,
        int RS_Unmatched, int RS_Partly_matched, int RS_Fully_matched, int PS_Unpaid, int PS_Partly_paid, int PS_Fully_paid, string OrderBy)
        {
            DataSet dsInvoiceDetail = new DataSet();

            dsInvoiceDetail = objDBAccess.RunSPReturnDataSet("teltatix_spContractorInvoice",
                new SqlParameter("@Call_Type", calltype),
                new SqlParameter("@cONTRACTORiD", contractorId),
                new SqlParameter("@Invoice_Range_from", PriceRangeFrom),
                new SqlParameter("@Invoice_Range_To", pricerangeTO),
                new SqlParameter("@INVOICE_DATE_From", dateFrom),
                new SqlParameter("@INVOICE_DATE_To", DateTo),
                new SqlParameter("@INVOICE_ID", invoiceid),
                new SqlParameter("@RS_Unmatched", RS_Unmatched),
                new SqlParameter("@RS_Partly_matched", RS_Partly_matched),
                new SqlParameter("@RS_Fully_matched", RS_Fully_matched),
                new SqlParameter("@PS_Unpaid", PS_Unpaid),
                new SqlParameter("@PS_Partly_paid", PS_Partly_paid),
                new SqlParameter("@PS_Fully_paid", PS_Fully_paid));


            // Reads Tables[0] directly, which throws if the procedure returns no result set. When
            // there are no rows, the else branch shows "No Record Found" and hides the grid.
            if (dsInvoiceDetail.Tables[0].Rows.Count > 0)
            {

                DataView dv = dsInvoiceDetail.Tables[0].DefaultView;
                // An empty OrderBy keeps the procedure's own row order. Any other value must be
                // valid DataView.Sort text, such as "COLUMN DESC".
                if (OrderBy != "")
                {
                    dv.Sort = OrderBy;
                }

                if (dv.Count > 0)
                {
                    
                    objGenricDataGrid.DataSource = dv;
                    objGenricDataGrid.DataBind();
                    // Hides the warning label, so a message from an earlier empty search does not
                    // stay on screen.
                    objlblwarning.Visible = false;
                    objGenricDataGrid.Visible = true;
                }

            }
            else
            {
                objlblwarning.Text = "No Record Found";
                objlblwarning.Visible = true;
                objGenricDataGrid.Visible = false;
            }

            return dsInvoiceDetail;

        }

        //Show Contractor Template
        public DataSet show_sub_Contractor_template(String SubcontractorId, string SubcontractorCode, string Contractor_Name)
        {
            // Sends the two sub-contractor values and the contractor name, with no CallType.
            DataSet ds = new DataSet();

            ds = objDBAccess.RunSPReturnDataSet("teltatix_spContractorTemplate",
          new SqlParameter("@Sub_Contractor_Id", SubcontractorId),
          new SqlParameter("@Sub_Contractor_Code", SubcontractorCode),
          new SqlParameter("@Contractor_Name", Contractor_Name)
            );

            return ds;

        }

        #region PaymentDetails

        public DataSet load_ContPayment(string user_Id)
        {
            // Loads the payment list for one user with call_Type 1.
            DataSet Contractor_List = objDBAccess.RunSPReturnDataSet("teltatix_spViewContPayment",
                new SqlParameter("@user_Id", user_Id),
                new SqlParameter("@call_Type", 1));

            return Contractor_List;
        }

        /// <summary>
        /// Sends the payment data as one string. The label text is set only when the procedure
        /// returns 1, and on any other result the label keeps its previous text.
        /// </summary>
        public void save_Payment_Details(int mater_Id, int irule, Label lblMessage, string strb_Payment, int iOneTime, int countRecords, string strIsCheque)
        {

            int iResult = objDBAccess.RunSPReturnInteger("teltatix_spContPayment",
             new SqlParameter("@mater_Id", mater_Id),
             new SqlParameter("@pi_Rule", irule),
             new SqlParameter("@arr_Str_Payment", strb_Payment),
             new SqlParameter("@ONETIME", iOneTime),
             new SqlParameter("@count_Record", countRecords),
             new SqlParameter("@IsChequePayment", strIsCheque));

            if (iResult == 1)
            {
                lblMessage.Text = "Data Saved Successfully";
            }
        }

        #endregion

        #region Partially Reciept
        public DataTable Get_Partially_Reciept(int strContractor_Id)
        {
            DataTable dtReceipts = new DataTable();

            // Fetches receipts with CallType 6. The parameter is named strContractor_Id but is an
            // int.
            dtReceipts = objDBAccess.RunSPReturnDataTable("spReceiptsForInvoice",
                     new SqlParameter("@Contractor_Id", strContractor_Id),
                      new SqlParameter("@CallType", 6)
                     );

            return dtReceipts;

        }
        #endregion
        /// <summary>
        /// Reuses the contractor list procedure, with a caller-chosen CallType, to reset the fee.
        /// It reads the SUCCESS column by name and returns 0 when there is no row. Convert.ToInt32
        /// throws if SUCCESS is not numeric.
        /// </summary>
        public int Reset_Management_Fee(int mater_Id,string FeeType, string FeeValue, int CallType)
        {
            int iResult = 0;
            
            SqlDataReader sqldr = objDBAccess.RunSPReturnDR("teltatix_spContractorList",
                        new SqlParameter("@contractor_id", mater_Id),
                        new SqlParameter("@MGMT_FEE_TYPE", FeeType),
                        new SqlParameter("@MGMT_FEE_VALUE", FeeValue),
                        new SqlParameter("@CallType", CallType));
            if (sqldr.Read())
            {
                iResult = Convert.ToInt32(sqldr["SUCCESS"]);
            }
            // The reader is closed only if it is still open.
            if (!sqldr.IsClosed)
                sqldr.Close();
            return iResult;
        }

    }
}
